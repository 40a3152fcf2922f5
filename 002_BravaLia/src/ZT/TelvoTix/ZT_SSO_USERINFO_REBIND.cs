/*
 * Two plain classes: one carries phone, userId and foreignCode; the other carries userId,
 * loginName, phone and userType.
 */
namespace BravaLia.ZT.TelvoTix
{
    public class  ZT_SSO_USERINFO_REBIND_P
    {
        public string phone;
        public string userId;
        public string foreignCode;
    }
    public class  ZT_SSO_USERINFO_REBIND_R
    {
        public string userId;
        public string loginName;
        public string phone;
        public string userType;
    }
}
