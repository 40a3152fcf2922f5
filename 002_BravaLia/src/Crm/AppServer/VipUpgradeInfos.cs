/*
 * Plain data holders: a list of membership-type entries plus a note, where each entry carries a
 * name, integer fields and two money amounts.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class CrmVipUpgradeInfos
    {
        public List<CrmVipUpgradeInfoitem> vipTypeList;
        public string note;
    }

    public class CrmVipUpgradeInfoitem
    {
        public string vipTypeName;
        public int vipType;
        public int bj_now;
        public int bj_next;

        /// <summary>
        /// Both money amounts start at zero, while the name stays null until assigned.
        /// </summary>
        public double upgradeMoney = 0;
        public double relegationMoney = 0;
    }
}
