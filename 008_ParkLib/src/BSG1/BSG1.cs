/*
 * Plain data shapes for a payment-notification exchange. PayNoteReq carries the signed request,
 * with access, company and parking identifiers plus order and amount fields; PayNoteReqBody
 * carries the same order and amount fields with a target Url instead of credentials; PayNoteRes
 * holds the reply's integer Status and Message.
 */
namespace ParkLib.BSG1
{
    #region "支付通知接口"
    /// <summary>
    /// 立丰设备支付通知接口请求类型
    /// </summary>
    public class PayNoteReq
    {
        public string AccessCode;
        public string Sign;
        public string CompanyID;
        public string ParkingID;

        /// <summary>
        /// BusinessCode and SignType start with fixed values, so every new request carries them
        /// unless the caller overwrites them.
        /// </summary>
        public string BusinessCode = "DeductionAndPayTemp_001";
        public string SignType = "SHA1";

        public string OrderID;

        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string PayTime;
    }
    /// <summary>
    /// 立丰设备支付通知接口请求类型
    /// </summary>
    public class PayNoteReqBody
    {
      public string OrderID;

        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string Url;
        public string PayTime;
    }
    /// <summary>
    /// 立丰设备支付通知接口返回类型
    /// </summary>
    public class PayNoteRes
    {
        public int Status;
        public string Message;
    }
    #endregion
}
