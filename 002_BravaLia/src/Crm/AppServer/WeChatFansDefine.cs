/*
 * Two data holders whose constructors set every property, so none reads as null.
 */
namespace BravaLia.Crm.AppServer
{
    public class WeChatGetFansInfoamtionCon
    {
        public string fansCode { get; set; }

        public WeChatGetFansInfoamtionCon()
        {
            // Starts empty rather than null, so string calls on it are safe before assignment.
            fansCode = string.Empty;
        }
    }

    public class WeChatFansInfoamtion
    {
        public int couponCount { get; set; }
        public double cent { get; set; }
        public int cardCount { get; set; }

        public WeChatFansInfoamtion()
        {
            couponCount = 0;
            cent = 0.0;
            cardCount = 0;
        }
    }
}
