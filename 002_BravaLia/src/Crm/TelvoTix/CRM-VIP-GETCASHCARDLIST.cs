/*
 * One VIP id item, and a response whose cardList carries cash card entries.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.TelvoTix
{
    public class CRM_VIP_GETCASHCARDLIST_PItem
    {
        public int vipID;
    }
    public class CRM_VIP_GETCASHCARDLIST_R
    {
        public List<CRM_VIP_CASHCARDInfo> cardList;
    }
}
