/*
 * Request and response shapes for card sale records. A request carries a list of VIP id items plus
 * begin and end dates held as strings. A response lists bill entries, each with card, bill,
 * amount, note and time.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.TelvoTix
{
    public class CRM_VIP_GETCARDSELLRECORD_P
    {
        public List<CRM_VIP_GETCARDSELLRECORD_PItem> vipIdList;
        public string beginDate;
        public string endDate;

        /// <summary>
        /// Only the dates start as empty strings; vipIdList stays null until the caller assigns a
        /// list.
        /// </summary>
        public CRM_VIP_GETCARDSELLRECORD_P()
        {
            beginDate = string.Empty;
            endDate = string.Empty;
        }
    }
    public class CRM_VIP_GETCARDSELLRECORD_PItem
    {
        public int vipID;
    }

    /// <summary>
    /// GETCARDSELLRECORD接口响应
    /// </summary>
    public class CRM_VIP_GETCARDSELLRECORD_R
    {
        public List<CRM_VIP_GETCARDSELLInfo> cardBillList;
    }

    public class CRM_VIP_GETCARDSELLInfo
    {
        public int cardId;
        public string cardCode;
        public int billId;
        public double totalMoney;
        public string note;
        public string billTime;
    }
}
