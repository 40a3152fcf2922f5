/*
 * Reply holding a cash balance as a string, starting at "0.00".
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/GetVipCashBalance
    /// </summary>
    public class AppVipCashBalance
    {
        public string balance { get; set; } //现金余额

        public AppVipCashBalance()
        {
            this.balance = "0.00";
        }
    }
}
