/*
 * Plain data holders for a member's card summary, coupons and personal details, plus a small
 * counter whose increments and decrements are serialized by a lock.
 */
using System;
using System.Collections.Generic;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer {
    public class VipInformation {
        public string picture = string.Empty;
        public int VipId = 0;
        public string VipNumber=string.Empty;
        public string VipName=string.Empty;
        public int VipType = 0;
        public string VipTypeName = string.Empty;
        public int status = 0;
        /// <summary>
        /// DateTime.MinValue is the default until a real validity time is assigned.
        /// </summary>
        public DateTime VaildTime = DateTime.MinValue;
        
        public string TrackContent =string.Empty;

        /// <summary>
        /// Set when the object is constructed, not when it is serialized or sent.
        /// </summary>
        public DateTime TimeNow = DateTime.Now;
        public string openid = string.Empty;
        public double ye = 0.00;        //余额
        public double bnljjf = 0.00;       //本年累计积分
        public double wcljf = 0.00;        //未存累计积分
        public double ljxfje = 0.00;    //消费金额
        public double cjje = 0.00;        //储值金额
        /// <summary>
        /// Null by default rather than empty, so callers must check it before iterating.
        /// </summary>
        public List<CouponList> CouponItem=null;

    }
    public class CouponList {
        public int CouponId=0;
        public string CouponName=string.Empty;
        public DateTime CouponVaildDate=DateTime.MinValue;
        public double CouponMoney = 0;
    }

    public class VipPersonInformation {
        public string VipNumber = string.Empty;
        public string VipName = string.Empty;
        /// <summary>
        /// Defaults to -1, so 0 is not the unset value.
        /// </summary>
        public int sex = -1;
        public string phone = string.Empty;
        public string idno = string.Empty;
        public string address = string.Empty;
        public string email = string.Empty;
    }

    /// <summary>
    /// Inc and Dec change the count under a lock and return the new value. For example, a count of
    /// 5 followed by Inc(3) returns 8. GetCount reads without the lock.
    /// </summary>
    public class SynchronizedCounter {
        private int count = 0;
        private Object obj = new Object();
        public int GetCount() { return count; }
        public int Inc(int num = 1) { lock (obj) { count += num; return count; } }
        public int Dec(int num = 1) { lock (obj) { count -= num; return count; } }
    }
}
