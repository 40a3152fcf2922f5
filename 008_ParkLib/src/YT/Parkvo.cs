/*
 * Reply shapes for the YUNTUO connector. YUNTUO.GetBillInfo copies ParkBaseInfo.Data into
 * BillInfo, and YUNTUO.BillPay reads ParkBasePayInfo.Code as its success test.
 */
using System;

namespace ParkLib.YT
{
    public class ParkBaseInfo
    {
        public int Code;
        public string Message;
        public PayInfooutitem Data;
        public class PayInfooutitem
        {
            public string ParkCode;
            public string ParkName;
            /// <summary>
            /// 临停0固定1储值卡2长期,30月卡,16半年卡
            /// </summary>
            public string OwnerId;
            public string PlateNo;
            public string RecordId;
            public string InTime;
            public double Amount;
            public double PaidAmount;
            public double Discount;
            public double PayAmount;
            /// <summary>
            /// GetBillInfo multiplies this by 60 into BillInfo.ParkingTime; for example, 90 becomes
            /// 5400.
            /// </summary>
            public int TimeSpan;

        }
    }
    public class ParkBasePayInfo
    {
        public int Code;
        public string Message;
        public string Data;

    }


}
