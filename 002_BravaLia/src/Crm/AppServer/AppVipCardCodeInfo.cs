/*
 * Pairs a member's card number with the name of its card type. Both strings start empty.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/CrmGetVipCards
    /// </summary>
    public class AppVipCardCodeInfo
    {
        public string vipTypeName { get; set; } //会员卡类目名称
        public string cardCode { get; set; } //会员卡号

        public AppVipCardCodeInfo()
        {
            this.vipTypeName = String.Empty;
            this.cardCode = String.Empty;
        }
    }
}
