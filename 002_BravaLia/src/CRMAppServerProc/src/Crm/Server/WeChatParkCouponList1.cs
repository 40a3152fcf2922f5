/*
 * Holds one record's values as settable properties, and its parameterless constructor gives each a
 * starting value, so a new instance begins with zeros, false, empty strings and DateTime.MinValue.
 */
using System;


namespace CRMAppServerProc.src.Crm.Server 
{
    public class WeChatParkCouponList1
    {
        public int billId { get; set; }
        public int ruleId { get; set; }
        public double exchangeCent { get; set; }
        public string fixTime { get; set; }
        public int type { get; set; }
        public int giftId { get; set; }
        public string giftName { get; set; }
        public int giftAmount { get; set; }
        public DateTime prizeValidDate { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public bool choose { get; set; }
        public double lpdj { get; set; }
        public string code { get; set; }

        /// <summary>
        /// Strings start as empty rather than null, so code reading them on a fresh instance needs
        /// no null check.
        /// </summary>
        public WeChatParkCouponList1()
        {
            billId = 0;
            ruleId = 0;
            exchangeCent = 0;
            fixTime = string.Empty;
            type = 0;
            giftId = 0;
            giftName = string.Empty;
            giftAmount = 0;
            // DateTime is a value type and cannot be null, so MinValue is its starting value here.
            prizeValidDate =  DateTime.MinValue;
            status = 0;
            note = string.Empty;
            choose = false;
            lpdj = 0;
            code = string.Empty;
        }

    }
}
