/*
 * Plain holders for WeChat access-token, refresh-token and official-account settings. Their string
 * members start as empty strings and publicId as 0, so fields read before assignment are not null.
 */
namespace BravaLia.Crm.AppServer
{
    public class AccessToken
    {
        public string access_token = string.Empty;
        public string publicId = string.Empty;
        public string ticket = string.Empty;
        public string tokenVaildTime = string.Empty;
        public string ticket_wxcard = string.Empty;
    }

    public class Refesh_Token
    {
        public string publicid = string.Empty;
        public string appid = string.Empty;
        public string tokenVaildTime = string.Empty;
        public string refesh_token = string.Empty;
        public string access_token = string.Empty;
    }

    public class Param_WeChatAPPID
    {
        //公众号的唯一ID
        public string appId { get; set; }

        //公众号唯一标示，在公众后台或授权页中可查看。
        public string appsecret { get; set; }

        //公众平台TOKEN
        public string token { get; set; }

        //公众平台EncodingAESKey
        public string EncodingAESKey { get; set; }

        //微信公众号对应的公众号ID
        public int publicId { get; set; }

        /// <summary>
        /// Sets every property, so a new instance carries empty strings and a zero publicId instead
        /// of nulls.
        /// </summary>
        public Param_WeChatAPPID()
        {
            publicId = 0;
            appId = string.Empty;
            appsecret = string.Empty;
            token = string.Empty;
            EncodingAESKey = string.Empty;
        }
    }


    /// <summary>
    /// Carries only a publicId, which defaults to 0.
    /// </summary>
    public class getAccessToken
    {
        /// <summary>
        /// 公众号id
        /// </summary>
        public int publicId = 0;
    }
}
