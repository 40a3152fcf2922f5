/*
 * Holds five field-only carriers for sell and coupon message data, with no methods and no shared
 * state. Each string field starts as an empty string and each int as 0, so a new instance has no
 * null fields until a caller assigns one.
 */
namespace BravaLia.Crm.AppServer
{
    public   class SendSellMessageCRMItem
    {
        public string touser = string.Empty;
        public string template_id = string.Empty;
        /// <summary>
        /// Default colour string, kept unless a caller sets another value.
        /// </summary>
        public string topcolor = "#000";
        public string url = "";
        public string first = string.Empty;
        public string keyword1 = string.Empty;
        public string keyword2 = string.Empty;
        public string keyword3 = string.Empty;
        public string keyword4 = string.Empty;
        public string keyword5 = string.Empty;
        public string remark = string.Empty;
        public string poststr = string.Empty;
    }

    /// <summary>
    /// Has the same fields as SendSellMessageCRMItem in the same order, plus an int jlbh placed
    /// before poststr.
    /// </summary>
    public   class SendSellMessageCRMItem2
    {
        public string touser = string.Empty;
        public string template_id = string.Empty;
        public string topcolor = "#000";
        public string url = "";
        public string first = string.Empty;
        public string keyword1 = string.Empty;
        public string keyword2 = string.Empty;
        public string keyword3 = string.Empty;
        public string keyword4 = string.Empty;
        public string keyword5 = string.Empty;
        public string remark = string.Empty;
        public int jlbh = 0;
        public string poststr = string.Empty;
    }


    public   class SendCouponMessageCRMItem
    {
        public string openid = string.Empty;
        public int activityid = 0 ;
        public int mdid = 0;
        public int jlbh = 0;
        public string form_id = string.Empty;
    }

    /// <summary>
    /// Field-for-field identical to SendCouponMessageCRMItem, but the two types are unrelated by
    /// inheritance, so neither can be passed where the other is expected.
    /// </summary>
    public   class SendCouponMessageCRMItemAPP
    {
        public string openid = string.Empty;
        public int activityid = 0;
        public int mdid = 0;
        public int jlbh = 0;
        public string form_id = string.Empty;
    }

    /// <summary>
    /// Keeps only the header fields of the sell item types and adds an int activityid in place of
    /// any keyword content.
    /// </summary>
    public   class SendSellMessageFromCRM
    {
        public string touser = string.Empty;
        public string template_id = string.Empty;
        public string topcolor = "#000";
        public string url = "";
        public int activityid = 0;
    }

}
