/*
 * Runs the WeChat web-page authorization flow for an ASP.NET request. The browser is sent to the
 * authorize page and comes back with a code on the query string. That code is exchanged for a
 * per-user token carrying the openid, which can later be refreshed. The isbase overload of
 * WeiXinOAuthGetUserOpenId drives the whole loop from HttpContext.Current, calling
 * WeiXinOAuthWebPage to redirect when no code is present or the exchange yields no openid; the
 * code overload does only the exchange. WeiXinOAuthWebPage counts its redirects in an
 * authorize_rdcount query parameter and stops once the count would pass three.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
namespace WeiXinApi
{
    /// <summary>
    /// 微信公众平台关于获取网页授权类
    /// <remarks>
    /// 注意事项：
    /// 一个网页授权的access_token只能获取一个用户的信息，不可共用！
    /// 网页授权access_token只有“应用入口文件”才能使用，不是“应用入口文件”，比如微信jsapi支持的网页，不能使用网页授权的access_token
    /// 最好保留网页授权access_token至少30天，重复获得会导致下次获取的token失效 ！！！
    /// </remarks>
    /// </summary>
    public class WeiXinOAuthUserManager
    {

        /// <summary>
        /// 微信获取网页授权封装类，获取OPenid
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="secret"></param>
        /// <param name="isbase"></param>
        /// <param name="openId"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool WeiXinOAuthGetUserOpenId(string appid, string secret,  bool isbase, out string openId, out string rMsg)
        {
            bool flag = false;
            WeiXinOAuthGetUserTokenInfo UserTokenInfo = null;
            // A code is only present after WeChat redirects back from authorization; a first visit
            // has none.
            string code = HttpContext.Current.Request.QueryString["code"] == null ? "" : HttpContext.Current.Request.QueryString["code"].ToString();

            rMsg ="";
            openId = "";
            if (string.IsNullOrEmpty(code))
            {
                // Starts the authorization round trip. false here means a redirect was issued, not
                // an error, and rMsg stays empty.
                WeiXinOAuthWebPage(appid, isbase);
                return false;
            }
            flag = GetWeiXinOAuthUserTokenInfo(appid, secret, code, out UserTokenInfo, out rMsg);
            if (flag)
            {
                // An error reply from the service still deserializes into a token object with
                // errcode and errmsg set. An empty openid is therefore the failure signal, and the
                // whole object is serialized into rMsg.
                if (!string.IsNullOrEmpty(UserTokenInfo.openid))
                {
                    openId = UserTokenInfo.openid;
                }
                else
                {
                    rMsg = JsonConvert.SerializeObject(UserTokenInfo);
                    flag = false;
                }
            }
            // Any failure triggers another authorization redirect. WeiXinOAuthWebPage skips it
            // once authorize_rdcount would exceed 3, after which the caller simply gets false.
            if (!flag)
            {
                //重定向一次
                WeiXinOAuthWebPage(appid, isbase);
            }
            return flag;
        }

        /// <summary>
        /// 微信获取网页授权封装类，获取OPenid
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="secret"></param>
        /// <param name="code"></param>
        /// <param name="openId"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool WeiXinOAuthGetUserOpenId(string appid, string secret,string code, out string openId, out string rMsg)
        {
            bool flag = false;
            WeiXinOAuthGetUserTokenInfo UserTokenInfo = null;
            rMsg = "";
            openId = "";
            // Same checks as the redirecting overload, but it never touches HttpContext, so it
            // works wherever a code is already in hand.
            flag = GetWeiXinOAuthUserTokenInfo(appid, secret, code, out UserTokenInfo, out rMsg);
            if (flag)
            {
                if (!string.IsNullOrEmpty(UserTokenInfo.openid))
                {
                    openId = UserTokenInfo.openid;
                }
                else
                {
                    rMsg = JsonConvert.SerializeObject(UserTokenInfo);
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// 通过code换取网页授权access_token
        /// </summary>
        /// <param name="appid">应用ID</param>
        /// <param name="secret">appSecret</param>
        /// <param name="code">code 后面参数</param>
        /// <param name="info"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetWeiXinOAuthUserTokenInfo(string appid, string secret, string code, out WeiXinOAuthGetUserTokenInfo info, out string rMsg)
        {
            bool flag = false;
            string url = "https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code";
            string turl = string.Format(url,appid,secret,code);
            string res ="";
            info = null;
            rMsg = "";
            try
            {
                WxWebUtils wxUtils = new WxWebUtils();
                // The exchange is sent as a POST with no body; all parameters travel in the query
                // string.
                res = wxUtils.PostRequestData(turl, null, out rMsg);
                // Parsing is attempted when the transport reported no error, or when a body came
                // back anyway. A service error body parses into info with errcode set, so flag
                // becomes true and the caller must inspect openid or errcode.
                if (rMsg == "" || !string.IsNullOrEmpty(res))
                {
                    info = JsonConvert.DeserializeObject(res, typeof(WeiXinOAuthGetUserTokenInfo)) as WeiXinOAuthGetUserTokenInfo;
                    if (info != null)
                    {
                        flag = true;
                    }
                    else
                    {
                        // Reached when deserialization produces nothing, as for an empty body; the
                        // raw text becomes the message.
                        rMsg = res;
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
                // The raw response is kept alongside the exception so a malformed body can be
                // seen.
                rMsg = "GetWeiXinOAuthUserTokenInfo:"+res+"; Exception:" + ex.ToString();
            }
            return flag;
        }

        /// <summary>
        /// 刷新access_token（如果需要）
        /// </summary>
        /// <param name="appid">应用ID</param>
        /// <param name="refresh_token">参数填写 secret 的值 refresh_token,该参数对应于上一次获取WeiXinOAuthGetUserTokenInfo（）函数 WeiXinOAuthGetUserTokenInfo 返回值 refresh_token</param>
        /// <param name="info"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool RefreshWeiXinOAuthUserTokenInfo(string appid, string refresh_token, out WeiXinOAuthGetUserTokenInfo info, out string rMsg)
        {
            bool flag = false;
            // Same request shape as the code exchange, but it takes the refresh_token from an
            // earlier GetWeiXinOAuthUserTokenInfo result and sends no secret.
            string url = "https://api.weixin.qq.com/sns/oauth2/refresh_token?appid={0}&grant_type=refresh_token&refresh_token={1}";
            string turl = string.Format(url, appid, refresh_token);
            string res = "";
            info = null;
            rMsg = "";
            try
            {
                WxWebUtils wxUtils = new WxWebUtils();
                res = wxUtils.PostRequestData(turl, null, out rMsg);
                // Success rules match GetWeiXinOAuthUserTokenInfo: a parsed error reply still
                // returns true with errcode filled.
                if (rMsg == "" || !string.IsNullOrEmpty(res))
                {
                    info = JsonConvert.DeserializeObject(res, typeof(WeiXinOAuthGetUserTokenInfo)) as WeiXinOAuthGetUserTokenInfo;
                    if (info != null)
                    {
                        flag = true;
                    }
                    else
                    {
                        rMsg = res;
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
                rMsg = "RefreshWeiXinOAuthUserTokenInfo:" + res + "; Exception:" + ex.ToString();
            }
            return flag;
        }
 

        /// <summary>
        /// 微信获取网页授权
        /// 第一步：用户同意授权，获取code
        /// </summary>
        public void WeiXinOAuthWebPage(string appid, bool isbase)
        {
            // The redirect count rides in the page's own query string, because each authorize
            // round trip returns to this URL.
            string rdcount = HttpContext.Current.Request.QueryString["authorize_rdcount"] == null ? "0" : HttpContext.Current.Request.QueryString["authorize_rdcount"].ToString();
            int trdcount = 0;
            rdcount = rdcount.IndexOf('#') < 0 ? rdcount : rdcount.Split('#')[0];
            // Any fragment is cut before parsing. A missing parameter reads as "0" and becomes 1,
            // and "2" becomes 3. At "3" the count would reach 4, so no redirect happens. A
            // non-numeric value makes int.Parse throw.
            trdcount = string.IsNullOrEmpty(rdcount) ? 1 : int.Parse(rdcount) + 1;
            if (trdcount > 3)
            {
                return;
            }

            //取当前链接的地址
            string strUrl = HttpUtility.UrlDecode(HttpContext.Current.Request.Url.AbsoluteUri);
            //code截掉
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("&code=[^&]+&", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Drops a previous &code=...& so the stale code is not sent back through the next
            // round trip.
            strUrl = reg.Replace(strUrl, "&");

            reg = new System.Text.RegularExpressions.Regex("&state=[^&]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The state parameter is removed both at the end of the URL and in the middle, where
            // the joining & is kept.
            strUrl = reg.Replace(strUrl, "");
            reg = new System.Text.RegularExpressions.Regex("&state=[^&]+&", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            strUrl = reg.Replace(strUrl, "&");

            //插入一个参数，用于重定向的次数  ；  可以起到保护作用   ；  保护重定向次数
            if (trdcount == 1)
            {
                // The first redirect appends the counter, joined with ? or & depending on whether
                // the URL already has a query.
                strUrl = strUrl.IndexOf('?') < 0 ? strUrl + "?authorize_rdcount=" + trdcount.ToString() : strUrl + "&authorize_rdcount=" + trdcount;
            }
            else
            {
                // Later redirects overwrite the existing counter in place; \d{0,2} covers the one-
                // or two-digit value written before.
                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex("authorize_rdcount=\\d{0,2}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                strUrl = rg.Replace(strUrl, "authorize_rdcount="+ trdcount);
            }
            // The whole decoded address is re-encoded so it fits inside redirect_uri as a single
            // parameter value.
            strUrl = HttpUtility.UrlEncode(strUrl, Encoding.UTF8);

            //获取code码
            string tUrl = string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?" +
                                        "appid={0}&redirect_uri=" + strUrl + "&response_type=code&scope={1}&state=weixin#wechat_redirect ", appid, isbase ? "snsapi_base" : "snsapi_userinfo");

            // isbase picks snsapi_base, which only yields the openid, over snsapi_userinfo. The
            // single-argument Response.Redirect ends the current response after setting the
            // redirect.
            HttpContext.Current.Response.Redirect(tUrl);
        }

    }


}
