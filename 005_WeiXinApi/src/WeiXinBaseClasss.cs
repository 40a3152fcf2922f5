using System;
using System.Collections.Generic;

namespace WeiXinApi
{
    /// <summary>
    /// 微信公众平台通用接口凭据
    /// </summary>
    public class Access_tokenInfo
    {
        /// <summary>
        /// 获取到的凭证
        /// </summary>
        public string access_token;
        /// <summary>
        /// 凭证有效时间，单位：秒
        /// </summary>
        public string expires_in;

        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime expires_at;
    }

    /// <summary>
    /// 微信JS-SDK封装对象
    /// </summary>
    public class WeiXinJSAPIConfigInfo
    {
        /// <summary>
        /// 开启调试模式,调用的所有api的返回值会在客户端alert出来，若要查看传入的参数，可以在pc端打开，参数信息会通过log打出，仅在pc端时才会打印。
        /// </summary>
        public bool debug;
        /// <summary>
        /// 必填，公众号的唯一标识
        /// </summary>
        public string appId;
        /// <summary>
        /// 必填，生成签名的时间戳
        /// </summary>
        public string timestamp;
        /// <summary>
        /// 必填，生成签名的随机串
        /// </summary>
        public string nonceStr;
        /// <summary>
        /// 必填，签名，见附录1
        /// </summary>
        public string signature;
        /// <summary>
        ///  必填，需要使用的JS接口列表，所有JS接口列表见附录2
        /// </summary>
        public List<string> jsApiList;
    }

    /// <summary>
    /// 微信网页授权凭据
    /// </summary>
    [Serializable]
    public class WeiXinOAuthGetUserTokenInfo
    {
        /// <summary>
        /// 网页授权接口调用凭证
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 凭证有效时间，单位：秒
        /// </summary>
        public string expires_in { get; set; }
        /// <summary>
        /// 用于刷新access_token
        /// </summary>
        public string refresh_token { get; set; }
        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 用户授权的作用域
        /// </summary>
        public string scope { get; set; }
        /// <summary>
        /// 用户在开放平台的唯一标识符
        /// </summary>
        public string unionid { get; set; }
        /// <summary>
        /// 错误代码
        /// </summary>
        public string errcode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errmsg { get; set; }
    }
}
