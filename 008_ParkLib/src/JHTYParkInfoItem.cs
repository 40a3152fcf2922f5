/*
 * One record in a JHTY reply, whose attributes hold the order and fee fields that BillPay copies
 * out.
 */
namespace ParkLib
{
    public class JHTYParkInfoItem
    {
        public string objectId = string.Empty;
        public string operateType = string.Empty;
        public JHTYParkInfoRes attributes = new JHTYParkInfoRes();
    }
}
