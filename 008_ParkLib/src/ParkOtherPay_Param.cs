/*
 * Holder for an order number, a free-minute count and a backpath, defaulting to empty or zero.
 */
namespace ParkLib
{
    public class ParkOtherPay_Param
    {
        public string orderNo = string.Empty;
        public int freeMinute = 0;
        public string backpath = string.Empty;
    }
}
