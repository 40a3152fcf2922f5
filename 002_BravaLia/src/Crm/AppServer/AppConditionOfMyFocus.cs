/*
 * Request for a member's followed items, identified by token and filtered by one category code.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    public class AppConditionOfMyFocus
    {
        public string token { get; set; }  //令牌  
        public string categoryCode { get; set; } //指定主题分类

        public AppConditionOfMyFocus()
        {
            this.token = String.Empty;
            this.categoryCode = String.Empty;
        }
    }
}
