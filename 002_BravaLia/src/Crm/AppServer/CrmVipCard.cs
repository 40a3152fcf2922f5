using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// VIP会员卡实体类
    /// </summary>
    public class CrmVipCard
    {
        /// <summary>
        /// VIP的系统ID
        /// </summary>
        public int vipId { get; set; }

        /// <summary>
        /// VIP会员卡号
        /// </summary>
        public string vipCode { get; set; }

        /// <summary>
        /// VIP卡类型的ID
        /// </summary>
        public int vipCardTypeId { get; set; }

        /// <summary>
        /// vipId 0 and an empty vipCode mean no card is loaded. vipCardTypeId also uses 0 as unset.
        /// </summary>
        public CrmVipCard()
        {
            this.vipId = 0;
            this.vipCode = String.Empty;
            this.vipCardTypeId = 0;
        }
    }
}
