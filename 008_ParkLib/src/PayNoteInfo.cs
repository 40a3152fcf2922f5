/*
 * Request and reply for a payment notice. JHTY.PayNote reads OrderID, apiurl, token and signKey
 * from the request, then fills Status and Message.
 */
namespace ParkLib
{
    public class PayNoteReqBody
    {
        public string OrderID;
        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string Url;
        public string PayTime;
        public string apiurl;
        public string token;
        public string signKey;
    }

    public class PayNoteRes
    {
        public int Status;
        public string Message;
    }
}
