/*
 * Flat shape that serves both as the LoginToken reply (token, resultCode, message) and as a data
 * item's attributes (order and fee fields). In any one use, most fields stay at their defaults.
 */
namespace ParkLib
{
    public class JHTYParkInfoRes
    {
        public string token;
        public string serviceId;
        public int resultCode;
        public string message;
        public string objectId;
        public string operateType;
        public string parkCode;
        public int retCode;
        public string businesserCode;
        public string businesserName;
        public string parkName;
        public string orderNo;
        public string goodName;
        public string cardNo;
        public string carNo;
        public string startTime;
        public string serviceTime;
        public string createTime;
        public string endTime;
        /// <summary>
        /// BillPay copies these fee values unchanged, with no division by 100.
        /// </summary>
        public double serviceFee;
        public double deductFee;
        public double discountFee;
        public double transportFee;
        public double otherFee;
        public double totalFee;
        public int tradeStatus;
        public int validTimeLen;
        public int freeMinute;
        public int surplusMinute;
        public string retmsg;
        public string chargeType;
    }
}
