/*
 * Request body with a token and a year-month string. The format of that string is not checked
 * here, and both values start empty.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/GetVipCouponNumber
    /// </summary>
    public class ConditionOfTokenAndYearMonth
    {
        public string token { get; set; } //令牌
        public string yearmonth { get; set; } //年月份

        public ConditionOfTokenAndYearMonth()
        {
            this.token = String.Empty;
            this.yearmonth = String.Empty;
        }
    }
}
