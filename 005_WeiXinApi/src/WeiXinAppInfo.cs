/*
 * Serializable holder pairing an app id with its secret through two plain get/set properties.
 */
using System;

namespace WeiXinApi
{
    [Serializable]
    public class WeiXinAppInfo
    {
        private string _appid;
        private string _appsecret;

        public string AppId { get { return _appid; } set { _appid = value; } }
        public string AppSecret { get { return _appsecret; } set { _appsecret = value; } }
    }
}
