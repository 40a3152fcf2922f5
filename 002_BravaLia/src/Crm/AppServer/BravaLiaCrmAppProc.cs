/*
 * Defines plain data holders with public defaults: a fan record, and a WeChat share rule bill that
 * carries a list of per-rule items.
 */
using System;
using System.Web;
using System.Collections.Generic;

using Newtonsoft.Json;

using LitJson;


using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer {
    public class FansInfo {
        public string fansCode { get; set; }
        public FansInfo() {
            // Starting as an empty string means a new instance's fansCode is never null.
            this.fansCode = string.Empty;
        }
    }

    public class WeChatShareRuleBill {
        public int billId = 0;
        public DateTime beginTime = DateTime.MinValue;
        public DateTime endTime = DateTime.MinValue;
        public string m_authId = "0";
        public int couponId = 0;
        public int stroreId = 0;
        public string ruleDetail = string.Empty;
        /// <summary>
        /// Defaulting to DateTime.MaxValue means an unset limit compares later than any real date.
        /// </summary>
        public DateTime prizeValidDate = DateTime.MaxValue;//  '奖励有效期限
        /// <summary>
        /// This stays null until a list is assigned, so readers must check it before iterating.
        /// </summary>
        public List<WeChatShareRuleBillItem> item = null;
    }

    public class WeChatShareRuleBillItem {
        public int ruleId = 0;
        public int inx = 0;
        public int standardNumber = 0;
        public double couponMoney = 0;
        public int limitPeople = 0;
        public int reMainGift = 0;
        public string giftName = string.Empty;
        public int giftGroupId = 0;
        public int hylxxzrs = 0;
    }

    public class CrmAppProc {
        public CrmAppProc() {
        }

    }
}
