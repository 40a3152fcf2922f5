/*
 * Wraps the WeChat official-account server APIs for the access token, the JS-SDK ticket and
 * signature, follower openid paging and batch user info. The token and ticket are cached through
 * WxWebUtils under the two keys held in the fields. The fetch methods reuse an unexpired entry;
 * otherwise they call the service, stamp an expiry and write the entry back. SetTokenToCache,
 * GetTokenFromCache and their ticket counterparts store or read those same entries directly. The
 * first JS-SDK config overload chains token, then ticket, then signature; the second takes token
 * and ticket as arguments instead of fetching them. Results come back through out parameters, with
 * false and a message in rMsg on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
namespace WeiXinApi
{
    /// <summary>
    /// 微信公众平台关于用户的基类  认证类型
    /// </summary>
    public class WeiXinCommUserManager
    {
        /// <summary>
        /// Cache key shared by GetWeiXinAccessTokenInfo, SetTokenToCache and GetTokenFromCache, so
        /// a token stored by one is what the others read. The key is fixed, so the entry is shared
        /// whatever appId is passed.
        /// </summary>
        private string cacheStr_wx_access_token = "wx_access_token_info";
        /// <summary>
        /// Cache key shared by GetWeiXinJsapiTicketInfo, SetJsapiTicketToCache and
        /// GetJsapiTicketFromCache.
        /// </summary>
        private string cacheStr_wx_jsapi_ticket = "wx_Jsapi_ticketInfo";

        /// <summary>
        /// 获取微信AccessToken信息
        /// </summary>
        /// <param name="appId">微信AppId</param>
        /// <param name="appSecret">微信AppSecret</param>
        /// <param name="access_token">返回AccessToken</param>
        /// <param name="rMsg">返回错误信息</param>
        /// <returns>操作成功或失败</returns>
        public bool GetWeiXinAccessTokenInfo(string appId, string appSecret,out string access_token,out string rMsg)
        {
            rMsg = "";
            access_token = "";
            WxWebUtils wxUtils = new WxWebUtils();
            Access_tokenInfo access_tokenInfo = wxUtils.GetCacheObject<Access_tokenInfo>(cacheStr_wx_access_token);
            // A cached entry is reused until its stamped expires_at passes; only then is the
            // service called again.
            if (access_tokenInfo == null || access_tokenInfo.expires_at < DateTime.Now)
            {
                access_tokenInfo = null;
                string url = "https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid=" + appId + "&secret=" + appSecret + "";
                string res = wxUtils.GetRequestData(url, out rMsg);
                // GetRequestData reports transport failures through rMsg; a service-level error
                // arrives as a body containing errcode, which the next branch catches and returns
                // raw.
                if (rMsg != "")
                {
                    rMsg = "获取wx_access_token 失败:" + rMsg;
                    return false;
                }
                else if (res.Contains("errcode"))
                {
                    rMsg = "获取wx_access_token 失败:" + res;
                    return false;
                }
                access_tokenInfo = JsonConvert.DeserializeObject<Access_tokenInfo>(res);
                // The stored expiry is now plus expires_in minus 1800 seconds, so a 7200-second
                // token is refetched after 5400 seconds. An expires_in of 1800 or less gives an
                // expiry already past, so every later call fetches again. A missing or non-numeric
                // expires_in makes double.Parse throw, and nothing in this method catches it.
                access_tokenInfo.expires_at = DateTime.Now.AddSeconds(double.Parse(access_tokenInfo.expires_in) - 1800);

                // Stored as JSON so GetCacheObject can rebuild the Access_tokenInfo, expires_at
                // included, on the next call.
                wxUtils.SetCacheString(cacheStr_wx_access_token, JsonConvert.SerializeObject(access_tokenInfo));
            }
            if (access_tokenInfo != null)
            {
                access_token = access_tokenInfo.access_token;
            }
            // true covers both a fresh fetch and a cache hit.
            return true;
        }

        /// <summary>
        /// 获取微信 Jsapi_ticket
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="jsapi_ticket"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>

        public bool GetWeiXinJsapiTicketInfo(string access_token,out string jsapi_ticket,out string rMsg)
        {
            jsapi_ticket = "";
            rMsg = "";
            WxWebUtils wxUtils = new WxWebUtils();
            Jsapi_ticketInfo jsapi_ticketInfo = wxUtils.GetCacheObject<Jsapi_ticketInfo>(cacheStr_wx_jsapi_ticket);
            // Same reuse rule as the token: a cached ticket is returned until expires_at passes,
            // whatever access_token is passed in.
            if (jsapi_ticketInfo == null || jsapi_ticketInfo.expires_at < DateTime.Now)
            {
                // access_token is only used here, on a cache miss.
                string url = "https://api.weixin.qq.com/cgi-bin/ticket/getticket?access_token=" + access_token + "&type=jsapi";
                string res = wxUtils.GetRequestData(url, out rMsg);
                if (rMsg != "")
                {
                    rMsg = "获取wx_Jsapi_ticketInfo失败:" + rMsg;
                    return false;
                }
                jsapi_ticketInfo = JsonConvert.DeserializeObject<Jsapi_ticketInfo>(res);

                // Unlike the token fetch, success is judged after deserializing, by errcode being
                // exactly "0".
                if (jsapi_ticketInfo.errcode != "0")
                {
                    rMsg = "获取wx_Jsapi_ticketInfo失败:" + res;
                    return false;
                }
                // Same 1800-second early expiry as the token.
                jsapi_ticketInfo.expires_at = DateTime.Now.AddSeconds(double.Parse(jsapi_ticketInfo.expires_in) - 1800);
                wxUtils.SetCacheString(cacheStr_wx_jsapi_ticket, JsonConvert.SerializeObject(jsapi_ticketInfo));
            }
            if (jsapi_ticketInfo != null)
            {
                jsapi_ticket = jsapi_ticketInfo.ticket;
            }
            return true;

        }

        /// <summary>
        /// 获取微信用户JS-SDK封装对象
        /// </summary>
        /// <param name="appId">appID</param>
        /// <param name="appSecret">appSecret</param>
        /// <param name="Url">请求对象http://www.baidu.com?a=b#ccc</param>
        /// <param name="wx_configInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetWeiXinUserJSAPIConfig(string appId, string appSecret,string Url,out WeiXinJSAPIConfigInfo wx_configInfo,out string rMsg)
        {
            bool flag = false;             //操作是否成功
            string access_token = "";       //获取接口令牌 service account
            string jsapi_ticket = "";       //获取接口引用的中间票据
            string timestamp = "";
            string nonceStr = "";
            string signature = "";
            wx_configInfo = null;
            rMsg = "";
            try
            {
                // The token comes first because the ticket request needs it. A false from either
                // step is returned as is, with that step's rMsg.
                flag = GetWeiXinAccessTokenInfo(appId, appSecret, out access_token, out rMsg);
                if (!flag)
                {
                    return false;
                }

                rMsg = "";
                flag = GetWeiXinJsapiTicketInfo(access_token, out jsapi_ticket, out rMsg);
                if (!flag)
                {
                    return false;
                }
                // The nonce is 16 alphanumeric characters and the timestamp is whole seconds since
                // the epoch. Both are also returned so the page's config can repeat the signed
                // values.
                nonceStr = WxBaseUtils.CreateNonceStr(16);
                timestamp = WxBaseUtils.GetTimeSpanStr(DateTime.Now);
                Url = string.IsNullOrEmpty(Url) ? "" : Url.Split('#')[0];
                // Keys are sorted and joined without URL encoding, giving
                // "jsapi_ticket=...&noncestr=...&timestamp=...&url=...". That string is then
                // hashed with SHA1.
                signature = WxBaseUtils.SHA1(WxBaseUtils.FormatBizQueryParaMap(new Dictionary<string, string>
                {
                    { "jsapi_ticket", jsapi_ticket},
                    { "noncestr", nonceStr},
                    { "timestamp", timestamp},
                    { "url", Url }
                }, false, out rMsg));
                if (rMsg != "")
                {
                    return false;
                }
                // WxBaseUtils.SHA1 yields uppercase hex; the lowercase form is what gets returned.
                signature = signature.ToLower();
                // debug and jsApiList are not set here and keep their defaults of false and null.
                wx_configInfo = new WeiXinJSAPIConfigInfo
                {
                    appId = appId,
                    timestamp = timestamp,
                    nonceStr = nonceStr,
                    signature = signature
                };
                flag = true;
            }
            catch (Exception ex)
            {
                // Exceptions from the token and ticket fetches, such as a failed parse of
                // expires_in, end up here with their full text in rMsg.
                flag = false;
                rMsg = "GetWeiXinJSAPIConfig--Exception:" + ex.ToString();
            }
            return flag;
        }

        /// <summary>
        /// 获取微信用户JS-SDK封装对象
        /// </summary>
        /// <param name="appId">appID</param>
        /// <param name="appSecret">appSecret</param>
        /// <param name="Url">请求对象http://www.baidu.com?a=b#ccc</param>
        /// <param name="wx_configInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetWeiXinUserJSAPIConfig(string appId,string access_token,string jsapi_ticket , string Url, out WeiXinJSAPIConfigInfo wx_configInfo, out string rMsg)
        {
            bool flag = false;             //操作是否成功
            string access_tokenStr = access_token;       //获取接口令牌 service account
            string jsapi_ticketStr = jsapi_ticket;       //获取接口引用的中间票据
            string timestamp = "";
            string nonceStr = "";
            string signature = "";
            wx_configInfo = null;
            rMsg = "";
            try
            {
                // Neither value is fetched or checked with the service here. access_token is only
                // tested for emptiness and plays no part in the signature.
                if (string.IsNullOrEmpty(access_tokenStr) || string.IsNullOrEmpty(jsapi_ticketStr))
                {
                    rMsg = "appId、access_token、jsapi_ticket不许为空";
                    return false;
                }
                // From here the steps match the first overload: the same nonce and timestamp,
                // fragment cutting, sorted SHA1 input and lowercasing.
                nonceStr = WxBaseUtils.CreateNonceStr(16);
                timestamp = WxBaseUtils.GetTimeSpanStr(DateTime.Now);
                Url = string.IsNullOrEmpty(Url) ? "" : Url.Split('#')[0];
                signature = WxBaseUtils.SHA1(WxBaseUtils.FormatBizQueryParaMap(new Dictionary<string, string>
                {
                    { "jsapi_ticket", jsapi_ticket},
                    { "noncestr", nonceStr},
                    { "timestamp", timestamp},
                    { "url", Url }
                }, false, out rMsg));
                if (rMsg != "")
                {
                    return false;
                }
                signature = signature.ToLower();
                wx_configInfo = new WeiXinJSAPIConfigInfo
                {
                    appId = appId,
                    timestamp = timestamp,
                    nonceStr = nonceStr,
                    signature = signature
                };
                flag = true;
            }
            catch (Exception ex)
            {
                flag = false;
                rMsg = "GetWeiXinJSAPIConfig--Exception:" + ex.ToString();
            }
            return flag;
        }


        /// <summary>
        /// 获取微信用户OpenId列表
        /// </summary>
        /// <param name="access_token">获取微信接口访问令牌 service account</param>
        /// <param name="next_openid">第一个拉取的openid，不填默认从头开始拉取</param>
        /// <param name="listinfo">用户信息列表</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>操作成功或失败</returns>
        public bool GetWeiXinUserOpenIdList(string access_token, string next_openid, out UserOpenIdListInfo listinfo, out string rMsg)
        {
            rMsg = "";
            listinfo = null;
            WxWebUtils webUtils = new WxWebUtils();
            next_openid = string.IsNullOrEmpty(next_openid) ? "" : next_openid;
            // For paging, pass the previous result's next_openid back in; an empty value starts
            // from the first follower.
            string result = webUtils.GetRequestData("https://api.weixin.qq.com/cgi-bin/user/get?access_token=" + access_token + "&next_openid=" + next_openid + "", out rMsg);
            if (rMsg != "")
            {
                rMsg = " 获取用户列表失败:" + rMsg;
                return false;
            }
            // Any body containing the text errcode is treated as a failure and returned raw in
            // rMsg.
            if (result.Contains("errcode"))
            {
                rMsg = "获取用户列表:" + result;
                return false;
            }
            listinfo = new UserOpenIdListInfo();

            JObject json = JsonConvert.DeserializeObject<JObject>(result);
            var tstr = WxBaseUtils.GetJObjectValue(json, "total");
            var cstr = WxBaseUtils.GetJObjectValue(json, "count");
            // A missing total or count becomes 0. A non-numeric value makes int.Parse throw, and
            // nothing here catches it.
            listinfo.total = string.IsNullOrEmpty(tstr) ? 0 : int.Parse(tstr);
            listinfo.count = string.IsNullOrEmpty(cstr) ? 0 : int.Parse(cstr);
            listinfo.next_openid = WxBaseUtils.GetJObjectValue(json, "next_openid");
            // openIds stays null when count is 0, so callers must check it before iterating.
            // data.openid is only read when count is positive.
            if (listinfo.count > 0)
            {
                listinfo.openIds = JsonConvert.DeserializeObject<List<string>>(json["data"]["openid"].ToString());
            }
            return true;
        }

        /// <summary>
        /// 获取微信用户信息列表
        /// </summary>
        /// <param name="access_token">获取微信接口访问令牌 service account</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>操作成功或失败</returns>
        public bool GetWeiXinUserInfoList(string access_token, List<string> openIds, out string result, out string rMsg)
        {
            rMsg = "";
            result = "";
            if (openIds == null || openIds.Count == 0)
            {
                rMsg = "用户openI列表不能为空";
                return false;
            }
            List<object> userList = new List<object>();
            for (int i = 0; i < openIds.Count; i++)
            {
                // Each entry becomes {"openid": id, "lang": "zh-CN"}, and the list is wrapped as
                // {"user_list": [...]} when serialized.
                userList.Add(new
                {
                    openid = openIds[i],
                    lang = "zh-CN"
                }
                );
            }
            string jsondata = JsonConvert.SerializeObject(new { user_list = userList });
            WxWebUtils webUtils = new WxWebUtils();
            string res = webUtils.PostRequestData("https://api.weixin.qq.com/cgi-bin/user/info/batchget?access_token=" + access_token + "", jsondata, out rMsg);
            if (rMsg != "")
            {
                rMsg = " 批量获取用户列表失败:" + rMsg;
                return false;
            }
            if (res.Contains("errcode"))
            {
                rMsg = "批量获取用户列表:" + res;
                return false;
            }
            // result is the raw response JSON; nothing here parses it.
            result = res;
            return true;
        }

        /// <summary>
        /// 设置token到redis缓存
        /// </summary>
        /// <param name="tokenstr">token</param>
        /// <param name="ValidDate">有效期</param>
        /// <param name="difSeconds">离有效期时间偏移量秒数</param>
        /// <returns></returns>
        public bool SetTokenToCache(string tokenstr,DateTime ValidDate, int difSeconds)
        {
            // Refuses a token whose ValidDate is not beyond now plus difSeconds. With difSeconds
            // 300, a ValidDate only 200 seconds ahead returns false and writes nothing.
            if (string.IsNullOrEmpty(tokenstr) || ValidDate <= DateTime.Now.AddSeconds(difSeconds))
            {
                return false;
            }
            // Only access_token and expires_at are filled. expires_in stays null, and readers of
            // this key compare only expires_at.
            Access_tokenInfo info = new Access_tokenInfo();
            info.access_token = tokenstr;
            info.expires_at = ValidDate;
            WxWebUtils wxUtils = new WxWebUtils();
            string res = JsonConvert.SerializeObject(info);
            // Overwrites the entry GetWeiXinAccessTokenInfo reads, so that method serves this
            // token until expires_at passes.
            wxUtils.SetCacheString(cacheStr_wx_access_token, res);
            return true;
        }
        /// <summary>
        /// 从redis缓存中获取token
        /// </summary>
        /// <param name="difSeconds">离有效期时间偏移量秒数 </param>
        /// <param name="tokenstr">返回token</param>
        /// <returns></returns>
        public bool GetTokenFromCache( int difSeconds,out string tokenstr)
        {
            tokenstr = "";
            bool flag = false;
            WxWebUtils wxUtils = new WxWebUtils();
            Access_tokenInfo info = wxUtils.GetCacheObject<Access_tokenInfo>(cacheStr_wx_access_token);
            if (info != null)
            {
                // Stricter than GetWeiXinAccessTokenInfo: the entry must stay valid for difSeconds
                // more. For example, difSeconds 60 rejects a token expiring in 30 seconds; a
                // negative difSeconds accepts entries that have already expired.
                if (info.expires_at >= DateTime.Now.AddSeconds(difSeconds))
                {
                    tokenstr = info.access_token;
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// 设置jsapi_ticket到redis缓存
        /// </summary>
        /// <param name="jsapi_ticket"> jsapi_ticket</param>
        /// <param name="ValidDate">有效期</param>
        /// <param name="difSeconds">离有效期时间偏移量秒数</param>
        /// <returns></returns>
        public bool SetJsapiTicketToCache(string jsapi_ticket, DateTime ValidDate, int difSeconds)
        {
            if (string.IsNullOrEmpty(jsapi_ticket) || ValidDate <= DateTime.Now.AddSeconds(difSeconds))
            {
                return false;
            }
            // Only ticket and expires_at are set, mirroring SetTokenToCache.
            Jsapi_ticketInfo info = new Jsapi_ticketInfo();
            info.ticket = jsapi_ticket;
            info.expires_at = ValidDate;
            WxWebUtils wxUtils = new WxWebUtils();
            string res = JsonConvert.SerializeObject(info);
            // Overwrites the entry GetWeiXinJsapiTicketInfo reuses until its expires_at.
            wxUtils.SetCacheString(cacheStr_wx_jsapi_ticket, res);
            return true;
        }
        /// <summary>
        /// 从redis缓存中获取jsapi_ticket
        /// </summary>
        /// <param name="difSeconds">离有效期时间偏移量秒数 </param>
        /// <param name="jsapi_ticket">返回jsapi_ticket</param>
        /// <returns></returns>
        public bool GetJsapiTicketFromCache(int difSeconds, out string jsapi_ticket)
        {
            jsapi_ticket = "";
            bool flag = false;
            WxWebUtils wxUtils = new WxWebUtils();
            Jsapi_ticketInfo info = wxUtils.GetCacheObject<Jsapi_ticketInfo>(cacheStr_wx_jsapi_ticket);
            if (info != null)
            {
                // Same margin rule as GetTokenFromCache.
                if (info.expires_at >= DateTime.Now.AddSeconds(difSeconds))
                {
                    jsapi_ticket = info.ticket;
                    flag = true;
                }
            }
            return flag;
        }
    }
}
