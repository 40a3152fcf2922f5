/*
 * Plain data holder for an order number, paid minutes and return path, defaulting to empty or
 * zero.
 */
namespace ParkLib.ketuo
{
    public class KETUOParkOtherPay_Param
    {
        public string orderNo = string.Empty;/*停车缴费订单号**/
        public int freeMinute = 0;/*已缴费时长分钟数**/

        public string backpath = string.Empty; /*backpath为出停车场跳转页面路径**/
    }
}
