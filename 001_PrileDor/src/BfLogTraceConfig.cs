/*
 * Holds the process-wide settings for request logging and health reporting, built once through
 * GetInterceptorConfig and shared by every caller. The constructor reads appSettings for the
 * Telvotix app key, server URL and secret. When no server URL is set, it asks a configuration
 * service for them: it signs the request with MD5, posts it through
 * TelvotixUtils.ProcessTELVOTIXFun, DES-decrypts the returned data and picks the bfplatservice
 * entry. Intervals and the storage limit start at fixed defaults and have public setters, and two
 * static log writers serve general and health logging.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace PrileDor
{
    internal class BfLogTraceConfig
    {
        #region 单例对象
        /// <summary>
        /// Guards the inner null check in GetInterceptorConfig so that concurrent first calls build
        /// only one instance.
        /// </summary>
        private static object lockObj = new object();
        private static BfLogTraceConfig _bfLogTraceConfig = null;
        #endregion
        #region 属性参数

        private static BFLogFactory.LogWriter _logger = new BFLogFactory.LogWriter("PrileDor");
        private static BFLogFactory.LogWriter _loggerHealth = new BFLogFactory.LogWriter("TelvotixHealthLog");
        /// <summary>
        /// 执行时间为0的请求内容如存在下列定义的，不要记录(过滤类型集合)
        /// </summary>
        private List<String> _contentTypeList;
        /// <summary>
        /// The first read of a null list creates and returns an empty list without defaults. A
        /// later read that finds it empty adds application/json and x-www-form-urlencoded, so
        /// clearing the list brings the two defaults back on the next read.
        /// </summary>
        public List<String> contentTypeList
        {
            get
            {
                if (_contentTypeList == null)
                    return _contentTypeList = new List<string>();
                else
                {
                    if (_contentTypeList.Count == 0)
                    {
                        _contentTypeList.Add("application/json");
                        _contentTypeList.Add("x-www-form-urlencoded");
                    }
                    return _contentTypeList;
                }
            }
        }

        #region 配置参数
        /// <summary>
        /// 公司账套(默认：000000)
        /// </summary>
        private string _company;
        public string company
        {
            get
            {
                // The getter overwrites the field on every read, so it always returns 000000.
                _company = "000000";
                return _company;
            }
        }

        private string _telvotixServerUrl;
        public string telvotixServerUrl
        {
            get => _telvotixServerUrl;
        }

        /// <summary>
        /// As a field initializer this runs before the constructor body; a missing key gives a
        /// fixed message text instead of null, and a present value is trimmed.
        /// </summary>
        private string _bfServiceName = ConfigurationManager.AppSettings["bfServiceName"] == null ? "未配置bfServiceName参数" : ConfigurationManager.AppSettings["bfServiceName"].Trim();
        public string bfServiceName
        {
            get => _bfServiceName;
        }

        private int _healthInterval = 60;
        /// <summary>
        /// 检查间隔(秒)
        /// </summary>
        public int healthInterval
        {
            get
            {
                return _healthInterval;
            }
            set
            {
                _healthInterval = value;
            }
        }
        private int _pullConfigInterval = 100;
        /// <summary>
        ///获取数据的最小间隔(毫秒)
        /// </summary>
        public int pullConfigInterval
        {
            get
            {
                return _pullConfigInterval;
            }

            set
            {
                _pullConfigInterval = value;
            }
        }
        

        private string _telvotixAppKey = "TELVOTIX";
        public string telvotixAppKey
        {
            get => _telvotixAppKey;
        }
        
        private string _telvotixAppSecret;
        public string telvotixAppSecret
        {
            get => _telvotixAppSecret;
        }
        
        private string _configKey;
        public string configKey
        {
            get => _configKey;
        }
        
        private string _configSysid;
        public string configSysid
        {
            get => _configSysid;
        }
        /// <summary>
        ///存储内容最大大小（单位：字符串长度）
        /// </summary>
        private long _storageContentLength = 1024;
        public long storageContentLength { get=> _storageContentLength; set => _storageContentLength = value;}


        #region 静态处理方法

        /// <summary>
        /// The outer check skips locking once the instance exists; the inner one stops a thread
        /// that waited on the lock from building a second one. The constructor catches its own
        /// exceptions, so a failed remote lookup still leaves a cached instance, and the lookup is
        /// not retried on later calls.
        /// </summary>
        public static BfLogTraceConfig GetInterceptorConfig()
        {
            if (_bfLogTraceConfig == null)
            {
                lock (lockObj)
                {
                    if (_bfLogTraceConfig == null)
                        _bfLogTraceConfig = new BfLogTraceConfig();
                }
            }
            return _bfLogTraceConfig;
        }
        #endregion
        #endregion
        #region 输出日志
        #region 输出日志(依赖三个参数)

        public static BFLogFactory.LogWriter logger
        {
            get => _logger;
        }
        public static BFLogFactory.LogWriter loggerHealth
        {
            get => _loggerHealth;
        }
        #endregion

        #endregion
        #endregion
        #region 构造函数
        public BfLogTraceConfig()
        {
            try
            {
                // Fixed values; the sysid is sent in the lookup request below.
                _configSysid = "421";
                _configKey = "bfLogTraceConfig";
                // Each setting falls back when absent and is trimmed when present; the server URL
                // falls back to an empty string, which triggers the remote lookup.
                _telvotixAppKey = ConfigurationManager.AppSettings["telvotixAppKey"] == null ? "TELVOTIX" : ConfigurationManager.AppSettings["telvotixAppKey"].Trim();
                _telvotixServerUrl = ConfigurationManager.AppSettings["telvotixServerUrl"] == null ? "" : ConfigurationManager.AppSettings["telvotixServerUrl"].Trim();
                _telvotixAppSecret = ConfigurationManager.AppSettings["telvotixAppSecret"] == null ? "YOUR_APP_SECRET" : ConfigurationManager.AppSettings["telvotixAppSecret"].Trim();

                // A configured server URL skips the remote lookup and keeps the app key and secret
                // read above.
                if (!string.IsNullOrEmpty(_telvotixServerUrl))
                {
                    return;
                }

                string configServerUrl = ConfigurationManager.AppSettings["configServerUrl"] == null ? "" : ConfigurationManager.AppSettings["configServerUrl"].Trim();
                string configAppSecret = ConfigurationManager.AppSettings["configAppSecret"] == null ? "" : ConfigurationManager.AppSettings["configAppSecret"].Trim();
                string configAppKey = ConfigurationManager.AppSettings["configAppKey"] == null ? "" : ConfigurationManager.AppSettings["configAppKey"].Trim();

                List<Object> dataList = new List<object>();
                dataList.Add(new { sysid = _configSysid });

                // This exact envelope is serialized once, and the same text is both signed and
                // posted, so the signature matches the body sent.
                var rDict = new
                {
                    format = "json",
                    timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    v = "1.0",
                    data = new
                    {
                        dataList = dataList
                    }
                };

                string jsonResult = string.Empty;
                string appMethod = "TELVOTIX.BFLIB.SERVICE.GETLIST";
                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(rDict);
                // The signature is the MD5 hex of secret + body + secret; with no configAppSecret
                // only the body is hashed.
                string verifycode = TelvotixUtils.SignMd5(System.Text.Encoding.UTF8, configAppSecret + jsonString + configAppSecret);
                string reqUrl = $"{configServerUrl + "/api.ashx"}?source={configAppKey}&dest=TELVOTIX&op={appMethod}&verifycode=" + verifycode.ToUpper();
                // Returns the Data field as text, or null when RetCode or SubRetCode report an
                // error; a transport failure throws into the catch below.
                string response = TelvotixUtils.ProcessTELVOTIXFun<string>(reqUrl, appMethod, jsonString,out jsonResult);
                // DesDecrypt returns an empty string on any failure, including a null response,
                // and JArray.Parse then throws into the catch.
                response = DES.DesDecrypt(response, configAppKey);

                //从中台配置库获取值
                JArray arrayConfigServiceInfo = JArray.Parse(response);
                // appName is matched case-insensitively; if no entry matches, First throws and the
                // URL stays empty while the key and secret keep their settings values.
                JToken configServiceInfo = arrayConfigServiceInfo.First(o => o["appName"]?.ToString().ToLower() == "bfplatservice");
                _telvotixServerUrl = configServiceInfo["appUrl"]?.ToString();
                _telvotixAppKey = configServiceInfo["appKey"]?.ToString();
                _telvotixAppSecret = configServiceInfo["appSecret"]?.ToString();
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so it does not escape the constructor.
                _logger.Error("拉取中台配置失败", ex);
            }
        }

        #endregion
    }
}
