/*
 * Data holders: a coupon record combining member, WeChat identity and coupon fields; a condition
 * carrying one billId; and a wrapper whose list holds entries of one vipId each.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class WeChatUnValidCouponRecords
    {
        public int billId { get; set; }
        public int vipId { get; set; }
        public string unionId { get; set; }
        public int publicId { get; set; }
        public string openId { get; set; }
        public int couponId { get; set; }
        public string couponName { get; set; }
        public double couponMoney { get; set; }
        public DateTime validDate { get; set; }
        public DateTime sendTime { get; set; }
        public string vipNo { get; set; }
        public string vipName { get; set; }
        public string viptypeName { get; set; }

        public WeChatUnValidCouponRecords()
        {
            billId = 0;
            vipId = 0;
            unionId = string.Empty;
            publicId = 0;
            openId = string.Empty;
            couponId = 0;
            couponName = string.Empty;
            couponMoney = 0.0;
            // Both dates start at DateTime.MinValue because DateTime is a value type with no null,
            // while the other fields start at zero or empty.
            validDate = DateTime.MinValue;
            sendTime = DateTime.MinValue;
            vipNo = string.Empty;
            vipName = string.Empty;
            viptypeName = string.Empty;
        }
    }

    public class WeChatSubUnValidCouponCon
    {
        public int billId { get; set; }

        public WeChatSubUnValidCouponCon()
        {
            billId = 0;
        }
    }

    public class WeChatUpdateMemList
    {
        public List<UpdateMemList> memList { get; set; }

        public  WeChatUpdateMemList()
        {
            // memList starts null, so code adding vipId entries must create the list first, and
            // readers must check for null.
            memList = null;
        }
    }

    public class UpdateMemList
    {
        public int vipId { get; set; }

        public UpdateMemList()
        {
            vipId = 0;
        }
    }
}
