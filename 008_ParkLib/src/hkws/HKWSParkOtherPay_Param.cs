/*
 * Plain data holder for an order number, paid minutes and return path, each starting empty or
 * zero.
 */
namespace ParkLib.hkws
{
    public class HKWSParkOtherPay_Param
        {
            public string orderNo = string.Empty;/*停车缴费订单号**/
            public int freeMinute = 0;/*已缴费时长分钟数**/

            public string backpath = string.Empty; /*backpath为出停车场跳转页面路径**/
        }
}
