/*
 * Exchanges a mini-program login code for its session. It first checks that appId, appSecret and
 * code are non-empty, then calls the jscode2session endpoint. openid, session_key and unionid are
 * read from the JSON reply and returned in a WeiXinXcxSessionInfo. A reply without openid is
 * reported through its errcode and errmsg, and transport errors and exceptions also yield false
 * with rMsg set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
namespace WeiXinApi
{
    /// <summary>
    /// 微信小程序相关操作类
    /// https://developers.weixin.qq.com/miniprogram/dev/api/api-login.html#wxloginobject
    /// </summary>
    public class WeiXinXcxManager
    {
        /// <summary>
        /// 获取微信小程序登录凭证校验
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appSecret"></param>
        /// <param name="code">通过wx.login接口获得临时登录凭证code </param>
        /// <param name="sessionInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetWeiXinXcxSessionInfo(string appId, string appSecret,string code, out WeiXinXcxSessionInfo sessionInfo, out string rMsg)
        {
            rMsg = string.Empty;
            sessionInfo = null;
            bool flag = false;
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(appSecret))
            {
                rMsg = "参数appId、appSecret、code都不能为空";
                return flag;
            }
            WxWebUtils wxUtils = new WxWebUtils();
            try
            {
                // All values go in the query string of a GET. A transport failure arrives in rMsg
                // and is returned with a prefix.
                string res = wxUtils.GetRequestData("https://api.weixin.qq.com/sns/jscode2session?appid=" + appId + "&secret=" + appSecret + "&js_code=" + code + "&grant_type=authorization_code",out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    rMsg = "获取微信小程序登录会话信息:" + rMsg;
                    return flag;
                }
                JObject json = JsonConvert.DeserializeObject<JObject>(res);
                var openid = WxBaseUtils.GetJObjectValue(json, "openid");
                var session_key = WxBaseUtils.GetJObjectValue(json, "session_key");
                // GetJObjectValue yields an empty string for any absent field, so unionid is empty
                // when the reply has none.
                var unionid = WxBaseUtils.GetJObjectValue(json, "unionid");
                if (string.IsNullOrEmpty(openid) || string.IsNullOrEmpty(openid))
                {
                    // With openid missing, the reply is taken as an error and its errcode and
                    // errmsg, possibly empty, are copied into rMsg.
                    var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                    var errmsg = WxBaseUtils.GetJObjectValue(json, "errmsg");
                    rMsg = "获取微信小程序登录会话信息失败:errcode" + errcode + ";" + errmsg;
                    return flag;
                }
                sessionInfo = new WeiXinXcxSessionInfo
                {
                    openid = openid,
                    session_key = session_key,
                    unionid = unionid
                };
                flag = true;
            }
            catch (Exception e)
            {

                // Only the exception message is kept; this also covers a non-JSON body that fails
                // to parse.
                rMsg = "获取微信小程序登录会话信息异常:" + e.Message;
            }
            return flag;
        }
    }

    /// <summary>
    /// 微信小程序登录会话类
    /// </summary>
    [Serializable]
    public class WeiXinXcxSessionInfo
    {
        /// <summary>
        /// 返回的用户唯一标识
        /// </summary>
        public string openid { get; set; }

        /// <summary>
        /// 会话密钥
        /// </summary>
        public string session_key { get; set; }

        /// <summary>
        /// 用户在开放平台的唯一标识符，若当前小程序已绑定到微信开放平台帐号下会返回
        /// </summary>
        public string unionid { get; set; }
    }
}
