/*
 * Holds the payment parameters for one parking-fee order as a plain property bag that callers fill
 * and read directly. The constructor sets every numeric field to zero and most string fields to an
 * empty string.
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 描述：记录支付停车费用条件支付参数(无人值守支付)
    /// </summary>
    public class WeChatPayConditionPark_New
    {

        #region 属性

        /// <summary>
        /// Integer, unlike the double-valued money fields below.
        /// </summary>
        public int payAmount { get; set; }
        public double parkMoney { get; set; }
        public string plateNo { get; set; }
        public double freeMoney { get; set; }
        /// <summary>
        /// Times are kept as strings, and nothing here checks their format.
        /// </summary>
        public string freeTime { get; set; }
        public string entryTime { get; set; }
        public string parking_hour { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// The constructor does not set this field, so it stays null until a caller assigns it.
        /// </summary>
        public string freedetail { get; set; }
        public double payPoint { get; set; }
        public double payCoupon { get; set; }


        #endregion


        #region 方法

        public WeChatPayConditionPark_New()
        {
            this.payAmount = 0;
            this.parkMoney = 0;
            this.plateNo = string.Empty;
            this.freeMoney = 0;
            this.freeTime = string.Empty;
            this.entryTime = string.Empty;
            this.parking_hour = string.Empty;
            this.orderNo = string.Empty;
            this.freeTime = string.Empty;
            this.payPoint = 0;
            this.payCoupon = 0;
        }

        #endregion
    }
}
