/*
 * Holds one sign-in rule: bill id, auth id, date range, texts and two point tables, with item1
 * keyed by vipType and item2 keyed by vipType and Count. Each Find method scans its list in order
 * and returns the first match, or null when the list is null or nothing matches.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppRule
{
    public class AppSignRule
    {
        public int billId = 0;
        /// <summary>
        /// Defaults to the string "0", not empty; the pool matches cached rules on this field by
        /// string equality.
        /// </summary>
        public string m_authId = "0";
        public DateTime beginDate = DateTime.MinValue;
        public DateTime endDate = DateTime.MinValue;
        public string content = string.Empty;
        public string ruleBreif = string.Empty;
        public int counts = 0;
        public List<AppSinRuleItem1> item1 = null;
        public List<AppSinRuleItem2> item2 = null;

        public AppSinRuleItem1 FindRulItem1(int vipType)
        {
            if (item1 != null)
            {
                foreach (AppSinRuleItem1 it in item1)
                {
                    if (it.vipType == vipType)
                    {
                        return it;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Both keys must match: for vipType 2 and Count 7, only an entry holding exactly those two
        /// values is returned.
        /// </summary>
        public AppSinRuleItem2 FindRulItem2(int vipType, int Count)
        {
            if (item2 != null)
            {
                foreach (AppSinRuleItem2 it in item2)
                {
                    if ((it.vipType == vipType) && (it.Count == Count))
                    {
                        return it;
                    }
                }
            }

            return null;
        }
    }

    public class AppSinRuleItem1
    {
        public int vipType = 0;
        public double Point = 0;
        public int jflxid = 0;
    }

    public class AppSinRuleItem2
    {
        public int vipType = 0;
        public int Count = 0;
        public double Point = 0;
    }
}
