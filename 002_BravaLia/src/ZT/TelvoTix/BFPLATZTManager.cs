/*
 * Calls a remote middle-platform HTTP API and maps its replies onto typed results. Every public
 * wrapper goes through apiBaseRequest, which wraps the caller's parameters in an envelope with
 * version, format and timestamp. It serializes the envelope, signs the JSON with the app secret,
 * sends it, logs timing and payloads, and deserializes the reply into TelvotixZtApiResult<R>. Each
 * wrapper checks its inputs first, replaces any transport message with a generic busy notice, and
 * treats RetCode "0" as success with Data as its output. The base URL and secret are read lazily
 * from app settings into static fields shared by all calls, and DB-link replies carry
 * DES-encrypted hex data that DesDecrypt restores before deserialization.
 */
using BravaLia.Crm.AppServer;
using BravaLia.Log;
using BravaLia.Log.TelvoTix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// Every method and property is static, so callers use it without an instance; the only shared
    /// state is the two cached settings below.
    /// </summary>
    public class BFPLATZTManager
    {
        /// <summary>
        /// 中台API地址
        /// </summary>
        private static string api_BaseUrl = string.Empty;

        /// <summary>
        /// Sent unchanged as the envelope's format and version on every request built by
        /// apiBaseRequest.
        /// </summary>
        private static string api_format = "json";
        private static string api_version = "1.0";
        /// <summary>
        /// Holds the signing secret once ApiZtAppSecret has found the app setting; empty until
        /// then.
        /// </summary>
        private static string api_appSecret = string.Empty;

        public static string TelvotixZtApiBaseUrl
        {
            get
            {
                // The field is filled only when the setting exists, so a missing setting leaves it
                // empty and every later access checks configuration again.
                if (string.IsNullOrEmpty(BFPLATZTManager.api_BaseUrl) &&
                  ConfigurationManager.AppSettings["BfplatzZTApiBaseUrl"] != null
                )
                {
                    // Cached after the first successful read; later changes to the setting are not
                    // picked up while the process runs.
                    BFPLATZTManager.api_BaseUrl = ConfigurationManager.AppSettings["BfplatzZTApiBaseUrl"].ToString();
                }
                // An empty return makes apiBaseRequest refuse the call with its
                // address-and-parameters message before any request is built.
                return BFPLATZTManager.api_BaseUrl;
            }
        }

        /// <summary>
        /// 中台API的SecreKey
        /// </summary>
        public static string ApiZtAppSecret
        {
            get
            {
                // Same lazy caching as the base URL; if the setting is absent the empty secret is
                // still passed to signing rather than stopping the call.
                if (string.IsNullOrEmpty(BFPLATZTManager.api_appSecret) &&
                    ConfigurationManager.AppSettings["TelvotixZTApiAppSecret"] != null)
                {
                    BFPLATZTManager.api_appSecret = ConfigurationManager.AppSettings["TelvotixZTApiAppSecret"].ToString();
                }
                return BFPLATZTManager.api_appSecret;
            }
        }
        /// <summary>
        /// 调用中台API(统一接口)
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static TelvotixZtApiResult<R> apiBaseRequest<P, R>(string functionName, string token, P paramInfo, out string rMsg, bool isPostmethod = true)
        {
            // Returns null with rMsg set when the call cannot finish: missing address or
            // parameters, a message from the HTTP helper, or any exception. If the response body
            // is empty, it returns null with only the helper's message, if any.
            rMsg = string.Empty;
            TelvotixZtApiResult<R> result = null;

            try
            {
                // paramInfo of any type P is only null-checked here, so an empty list passes
                // through to the server.
                if (string.IsNullOrEmpty(TelvotixZtApiBaseUrl) || paramInfo == null)
                {
                    rMsg = "服务地址和参数不可以为空";
                    return result;
                }

                // Local clock time with a 24-hour hour and second precision, taken fresh on each
                // call.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // The whole envelope, not paramInfo alone, is what gets signed and sent, so the
                // timestamp makes the signature differ on each call.
                TelvotixZtApiParam<P> apiParam = new TelvotixZtApiParam<P> {
                    version = api_version,
                    timestamp = timestamp,
                    format = api_format,
                    data = paramInfo
                };

                // This exact string is both signed and used as the request body, so the signature
                // covers the same bytes the server receives; the signature is uppercased before
                // use.
                var paramData = JsonConvert.SerializeObject(apiParam);

                // 根据参数生成签名信息
                string verifycode = BaseUtil.MakeSign(paramData, ApiZtAppSecret).ToUpper();

                // The signature and auth id travel in the query string, not the body. The
                // separator follows the base URL: a URL with no '?' gets
                // "?op=NAME&verifycode=SIG&m_AuthId=ID", while one already holding a query such as
                // "...?x=1" gets "&op=NAME...".
                string mAuthId = BaseUtil.getMAuthid();

                // 生成请求地址
                string requestUrl = TelvotixZtApiBaseUrl + (TelvotixZtApiBaseUrl.IndexOf("?") > 0 ? "&" : "?") + "op=" + functionName + "&verifycode=" + verifycode + "&m_AuthId=" + mAuthId;

                // 设置ContentType
                string contentType = "application/json";

                // Stays empty if the helper returns nothing, which skips deserialization and
                // leaves result null.
                string op_result = string.Empty;
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

                // The timing covers only the HTTP exchange, not serialization, signing or parsing.
                sw.Start();

                // Every wrapper in this class omits isPostmethod and so uses POST; the GET branch
                // still passes the JSON envelope to its helper.
                if (isPostmethod)
                {
                    op_result = BaseUtil.RequestPostData(requestUrl, paramData, out rMsg, contentType);
                }
                else
                {
                    op_result = BaseUtil.RequestGetData(requestUrl, paramData, out rMsg);
                }

                sw.Stop();

                // One info entry per call records elapsed milliseconds, the URL, the request body,
                // the raw response and the helper message. It is written before decryption, so
                // DB-link data appears here still encrypted.
                Log_Interface.Info("中台调用", functionName, "ExecTime=" + sw.ElapsedMilliseconds.ToString() + "ms",requestUrl, "Request", paramData, "Respone", op_result, rMsg);
                sw = null;

                if (!string.IsNullOrEmpty(op_result))
                {
                    // Only the DB-link list reply is rewritten. Its Data string is hex ciphertext,
                    // which is decrypted with the configDesKey app setting and parsed as a JSON
                    // array so it can bind to List<ZT_CACHE_appDb>. If Data is absent or does not
                    // decrypt to a JSON array, the exception lands in the catch below.
                    if ("TELVOTIX.BFLIB.DBLINKINFO.GETLIST".Equals(functionName))
                    {
                        JObject jSonObj = JObject.Parse(op_result);
                        jSonObj["Data"] = JArray.Parse(DesDecrypt(jSonObj["Data"].ToString(), ConfigurationManager.AppSettings["configDesKey"]));

                        // Serialized back to text so that this reply follows the same typed
                        // deserialization as every other operation.
                        op_result = JsonConvert.SerializeObject(jSonObj);
                    }

                    result = JsonConvert.DeserializeObject<TelvotixZtApiResult<R>>(op_result);
                }
            }
            catch (Exception errMsg)
            {
                // Any exception, including malformed JSON in the reply, yields null plus the
                // exception text in rMsg, which every wrapper treats as failure.
                result = null;
                rMsg = errMsg.Message;

                // The full exception, with the function name and the original parameters, is
                // logged here, so wrappers only report a generic message.
                Log_Error.Error("中台接口异常", functionName, paramInfo, errMsg.ToString());
            }

            return result;
        }

        /// <summary>  
        /// Des解密  
        /// </summary>  
        /// <param name="strDecryptString">需要解密的字符串</param>  
        /// <param name="key">密钥，长度必须为8位</param>  
        /// <returns></returns>  
        public static string DesDecrypt(string strDecryptString, string key)
        {
            // Returns the plaintext on success. On any exception, such as a null input or key, a
            // non-hex digit pair or an unusable key, it returns the exception message instead,
            // which the caller's JSON parse then rejects.
            string res = "";
            // Worked keys: "abc" becomes "abc00000" and "abcdefghij" becomes "abcdefgh". A
            // non-ASCII character makes the UTF-8 key longer than the 8 bytes DES accepts, which
            // ends in the catch.
            try
            {
                //构建8位密码，不足8位右补0，大于8位取前8位

                string strKey = key.Length > 8 ? key.Substring(0, 8) : key.PadRight(8, '0');

                byte[] keyBytes = Encoding.UTF8.GetBytes(strKey);
                // CreateDecryptor takes an IV argument, but the ECB mode set below does not chain
                // blocks.
                byte[] iv = keyBytes;

                //将16进制字符串转转换出字节数组.  
                byte[] inputBytes = new byte[strDecryptString.Length / 2];
                // Each pair of hex digits becomes one byte, for example "0aff" gives {0x0A, 0xFF}.
                // Integer division drops an odd trailing digit, and a non-hex pair makes
                // Convert.ToInt32 throw into the catch.
                for (int x = 0; x < strDecryptString.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(strDecryptString.Substring(x * 2, 2), 16));
                    inputBytes[x] = (byte)i;
                }

                //算法DES  
                DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
                // ECB with zero padding decrypts each 8-byte block on its own and neither checks
                // nor removes padding. The zero bytes therefore survive decryption and must be
                // trimmed from the text afterwards.
                desProvider.Mode = CipherMode.ECB;
                desProvider.Padding = PaddingMode.Zeros;

                //将解密字符串写到内存流  
                MemoryStream mStream = new MemoryStream();
                // Decrypted bytes accumulate in mStream as ciphertext is written through the
                // CryptoStream.
                CryptoStream cStream = new CryptoStream(mStream, desProvider.CreateDecryptor(keyBytes, iv), CryptoStreamMode.Write);
                cStream.Write(inputBytes, 0, inputBytes.Length);
                // Forces the final block through the decryptor; reading mStream before this could
                // miss the last block of plaintext.
                cStream.FlushFinalBlock();

                res = Encoding.UTF8.GetString(mStream.ToArray()).TrimEnd('\0');//解密后结尾有很多\0,导致json解析错误，这里去掉
            }
            catch (Exception e)
            {
                string err = e.Message;
                if (e is JsonException)
                    err = "JSON解析错误，请检查输入数据，错误信息(" + e.Message + ")";

                return err;
            }
            return res;
        }



        #region 中台SSO登陆并绑定关系

        /// <summary>
        /// 中台SSO登陆并绑定关系
        /// </summary>
        /// <param name="token"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static bool SubTELVOTIX_ZT_SSOREBINDUSER(string token, ZT_SSO_USERINFO_REBIND_P paramInfo, out ZT_SSO_USERINFO_REBIND_R resultInfo, out string rMsg)
        {
            // Outputs are reset first so every early return leaves a defined state. Required
            // fields are then checked in order, and the first empty one sets rMsg and returns
            // false without a network call. For example, with both phone and userId empty, only
            // the phone message is reported.
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                if (string.IsNullOrEmpty(paramInfo.phone))
                {
                    rMsg = "无手机号码";
                    return result;
                }
                if (string.IsNullOrEmpty(paramInfo.userId))
                {
                    rMsg = "无目标会员Id";
                    return result;
                }
                if (string.IsNullOrEmpty(paramInfo.foreignCode))
                {
                    rMsg = "无第三方会员ID或是代码";
                    return result;
                }


                string functionName = "TELVOTIX.SSO.USERINFO.REBIND";

                // Uses the default POST; rMsg is overwritten by apiBaseRequest, so any earlier
                // value is discarded here.
                TelvotixZtApiResult<ZT_SSO_USERINFO_REBIND_R> _apiResult = apiBaseRequest<ZT_SSO_USERINFO_REBIND_P, ZT_SSO_USERINFO_REBIND_R>(functionName, token, paramInfo, out rMsg);

                // Any message from apiBaseRequest reaches the caller only as the generic busy
                // notice. Helper messages were already logged with the call, and exceptions were
                // logged there as well.
                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                // RetCode is compared as a string, so only exactly "0" counts as success; any
                // other code passes the server's RetMsg through unchanged and leaves resultInfo
                // null.
                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                // Failures in this method's own steps reset all outputs and are logged under the
                // rebind category with the parameters.
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台会员更新绑定关系", "BFPLATZTManager.SubTELVOTIX_ZT_SSOREBINDUSER-Exception", paramInfo, errMsg);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// 缓存配置接口 
        /// SysId 映射sys字段 字段值: 1-U+ 领航计划，2-PC门户
        /// AppCode 映射app字段具体应用而定（需和中台对接人约定）,将平台子应用赋值为固定配置值
        /// CacheKey 映射config字段，CacheKey为中台配置键，与平台配置的保持一致
        /// </summary>
        /// <param name="token"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static bool SubTELVOTIX_ZT_GETCONFIGCACHELIST(string token, List<ZT_CACHE_GETCONFIGCACHEInfo_P> paramInfo, out List<ZT_CACHE_CONFIGInfo> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // A null or empty list is rejected locally, before any request is built.
                if (paramInfo == null || paramInfo.Count == 0)
                {
                    rMsg = "无输入数据";
                    return result;
                }

                // Every entry must carry a positive sysid, and one bad entry rejects the whole
                // batch: sysids [1, 0] fail with no request sent.
                if (paramInfo.Any(o=>o.sysid <= 0))
                {
                    rMsg = "系统Id缺失！";
                    return result;
                }

                #region 调用中台接口
                string functionName = "TELVOTIX.CACHE.GETCONFIGCACHELIST";

                // The whole list becomes the envelope's data, so the server receives one array and
                // answers with one list of config entries.
                TelvotixZtApiResult<List<ZT_CACHE_CONFIGInfo>> _apiResult = apiBaseRequest<List<ZT_CACHE_GETCONFIGCACHEInfo_P>, List<ZT_CACHE_CONFIGInfo>>(functionName, token, paramInfo, out rMsg);

  

                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                // Success hands back the server's list as is; the list is neither filtered nor
                // checked against the requested entries.
                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    resultInfo = _apiResult.Data;
                }
                #endregion

            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                PlatLog.Error("BFPLATZTManager.SubTELVOTIX_ZT_GETCONFIGCACHELIST-配置信息获取接口-Exception", paramInfo, errMsg);
            }

            return result;
        }


        public static bool GetServiceList(string token, ZT_CACHE_CONFIGInfo_P paramInfo, out List<ZT_CACHE_appInfo> resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            // Unlike the wrappers that start from null, resultInfo begins as an empty list.
            // Validation and transport failures therefore return false with an empty list, and
            // only the exception path sets it to null.
            resultInfo = new List<ZT_CACHE_appInfo>();
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }

                #region 调用中台接口
                string functionName = "TELVOTIX.BFLIB.SERVICE.GETLIST";

                // paramInfo carries the requested system ids under reqArgs; the reply binds to
                // ZT_CACHE_appInfo entries.
                TelvotixZtApiResult<List<ZT_CACHE_appInfo>> _apiResult = apiBaseRequest<ZT_CACHE_CONFIGInfo_P, List<ZT_CACHE_appInfo>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                // A non-zero code returns false while resultInfo still holds the initial empty
                // list.
                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    resultInfo = _apiResult.Data;
                }
                #endregion

            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                PlatLog.Error("BFPLATZTManager.GetServiceList-配置信息获取接口-Exception", paramInfo, errMsg);
            }

            return result;
        }

        public static bool GetServiceDBList(string token, ZT_CACHE_CONFIGInfo_P paramInfo, out List<ZT_CACHE_appDb> resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            // There is no local null check here; a null paramInfo is caught inside apiBaseRequest,
            // and its message becomes the busy notice below.
            resultInfo = new List<ZT_CACHE_appDb>();
            try
            {
                #region 调用中台接口
                // apiBaseRequest matches this exact name to decrypt the Data field, so changing it
                // here alone would leave Data as a hex string that cannot bind to the list.
                string functionName = "TELVOTIX.BFLIB.DBLINKINFO.GETLIST";

                TelvotixZtApiResult<List<ZT_CACHE_appDb>> _apiResult = apiBaseRequest<ZT_CACHE_CONFIGInfo_P, List<ZT_CACHE_appDb>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    // On success each entry carries plaintext connection details decoded from the
                    // encrypted reply.
                    resultInfo = _apiResult.Data;
                }
                #endregion

            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                // The log tag reuses the service-list label, so entries from this method appear
                // under GetServiceList.
                PlatLog.Error("BFPLATZTManager.GetServiceList-配置信息获取接口-Exception", paramInfo, errMsg);
            }

            return result;
        }

        #region 微信接口中台化
        public static bool GetTELVOTIX_ZT_B2CWEB_ORDERLIST_QUERY(string token, ZT_B2CWEB_ORDERLIST_QUERY_P paramInfo, out List<ZT_B2CWEB_ORDERLIST_QUERY_R> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // userId is the only field checked locally; any other filters go to the server as
                // given.
                if (string.IsNullOrEmpty(paramInfo.userId))
                {
                    rMsg = "参数缺失：无会员id标识！";
                    return result;
                }

                string functionName = "TELVOTIX.B2CWEB.ORDERLIST.QUERY";

                TelvotixZtApiResult<List<ZT_B2CWEB_ORDERLIST_QUERY_R>> _apiResult = apiBaseRequest<ZT_B2CWEB_ORDERLIST_QUERY_P, List<ZT_B2CWEB_ORDERLIST_QUERY_R>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    // A successful call may still return an empty or null list if the server sends
                    // no orders.
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单列表", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERLIST_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }

        public static bool GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY(string token, ZT_B2CWEB_ORDERINFO_QUERY_P paramInfo, out ZT_B2CWEB_ORDERINFO_QUERY_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // Both userId and orderNo are required, and userId is checked first, so a request
                // missing both reports only the member message.
                if (string.IsNullOrEmpty(paramInfo.userId))
                {
                    rMsg = "参数缺失：无会员id标识！";
                    return result;
                }
                if (string.IsNullOrEmpty(paramInfo.orderNo))
                {
                    rMsg = "参数缺失：订单号！";
                    return result;
                }

                string functionName = "TELVOTIX.B2CWEB.ORDERINFO.QUERY";

                TelvotixZtApiResult<ZT_B2CWEB_ORDERINFO_QUERY_R> _apiResult = apiBaseRequest<ZT_B2CWEB_ORDERINFO_QUERY_P, ZT_B2CWEB_ORDERINFO_QUERY_R>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    // A single order object is returned, not a list.
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单详情", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }

        /// <summary>
        /// 微信端查询客户托管会员的航班信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static bool GetTELVOTIX_ZT_B2CWEB_UNDELIVEREDLIST_QUERY(string token, ZT_WeChatGetFlyInfo_P paramInfo, out List<ZT_WeChatGetFlyInfo_R> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // Only idNo is checked; IsNullOrEmpty lets a whitespace-only value through to the
                // server.
                if (string.IsNullOrEmpty(paramInfo.idNo))
                {
                    rMsg = "参数缺失：无证件号标识！";
                    return result;
                }

                string functionName = "TELVOTIX.B2C.DUTYFREE.UNDELIVEREDLIST.QUERY";

                TelvotixZtApiResult<List<ZT_WeChatGetFlyInfo_R>> _apiResult = apiBaseRequest<ZT_WeChatGetFlyInfo_P, List<ZT_WeChatGetFlyInfo_R>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    // On success the server's flight list is returned without further checks.
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单详情", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }

        public static bool GetTELVOTIX_ZT_B2CWEB_UNDELIVERED_QUERY(string token, ZT_B2CupdateFlyInfo_P paramInfo, out ZT_B2CupdateFlyinfo_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // idNo is the only local requirement, as in the list query above.
                if (string.IsNullOrEmpty(paramInfo.idNo))
                {
                    rMsg = "参数缺失：无证件号标识！";
                    return result;
                }

                // Despite the method name, this sends the UNDELIVERED.UPDATE operation and returns
                // its single result object.
                string functionName = "TELVOTIX.B2C.DUTYFREE.UNDELIVERED.UPDATE";

                TelvotixZtApiResult<ZT_B2CupdateFlyinfo_R> _apiResult = apiBaseRequest<ZT_B2CupdateFlyInfo_P, ZT_B2CupdateFlyinfo_R>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单详情", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }


        /// <summary>
        /// 微信端查询客户托管会员的航班信息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="paramInfo"></param>
        /// <param name="resultInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static bool GetTELVOTIX_B2C_DUTYFREE_UNDELIVEREDHISTORY_QUERY(string token, ZT_WeChatGetFlyHistoryInfo_P paramInfo, out List<ZT_WeChatGetFlyHistoryInfo_R> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // Same idNo requirement as the current-flight query; the history reply binds to
                // its own result type.
                if (string.IsNullOrEmpty(paramInfo.idNo))
                {
                    rMsg = "参数缺失：无证件号标识！";
                    return result;
                }

                string functionName = "TELVOTIX.B2C.DUTYFREE.UNDELIVEREDHISTORY.QUERY";

                TelvotixZtApiResult<List<ZT_WeChatGetFlyHistoryInfo_R>> _apiResult = apiBaseRequest<ZT_WeChatGetFlyHistoryInfo_P, List<ZT_WeChatGetFlyHistoryInfo_R>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    // The history list is passed back as the server sent it.
                    result = true;
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单详情", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }

        public static bool GetTELVOTIX_CACHE_GETCONFIGCACHELIST(string token, List<ZT_WeChatGetConfig_P> paramInfo, out List<ZT_WeChatGetConfig_R> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // Only null is rejected: unlike SubTELVOTIX_ZT_GETCONFIGCACHELIST, which sends the
                // same operation name, an empty list or entries without a system id go to the
                // server as they are.
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
               
                // Shares its operation name with the cache-config call above; only the parameter
                // and result types differ.
                string functionName = "TELVOTIX.CACHE.GETCONFIGCACHELIST";

                TelvotixZtApiResult<List<ZT_WeChatGetConfig_R>> _apiResult = apiBaseRequest<List<ZT_WeChatGetConfig_P>, List<ZT_WeChatGetConfig_R>>(functionName, token, paramInfo, out rMsg);



                if (!string.IsNullOrEmpty(rMsg))
                {
                    result = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return result;
                }

                if (_apiResult.RetCode != "0")
                {
                    result = false;
                    rMsg = _apiResult.RetMsg;
                }
                else
                {
                    result = true;
                    resultInfo = _apiResult.Data;
                }
            }
            catch (Exception errMsg)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("中台查询订单详情", "BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY-Exception", paramInfo, errMsg);
            }

            return result;
        }
        #endregion


        #region "缓存信息获取"
        /// <summary>
        /// Request body for the service and DB-link list operations: system ids wrapped in a list
        /// under reqArgs.
        /// </summary>
        public class ZT_CACHE_CONFIGInfo_P
        {
            public List<ZT_CACHE_CONFIGInfo_Pitem> reqArgs;
        }
        public class ZT_CACHE_CONFIGInfo_Pitem
        {
            /// <summary>
            /// A string here, while ZT_CACHE_appDb carries sysid as an int.
            /// </summary>
            public string sysId;
        }

        /// <summary>
        /// One service entry from GetServiceList; every field binds from the reply as a string.
        /// </summary>
        public class ZT_CACHE_appInfo
        {
            public string sysid;
            public string appName;
            public string appUrl;
            public string appKey;
            public string appSecret;
            public string remark;
            public string additional;
        }

        /// <summary>
        /// A flat set of optional settings. Fields initialized to string.Empty read as "" instead
        /// of null when the JSON omits them, while the others stay null.
        /// </summary>
        public class ZT_CACHE_appInfoitem
        {
            public string version;
            public string commKey;
            //bfpcs-parkingVendorUnion
            public string ParkType;
            public string ParkCode;
            public string IsOtherPay = string.Empty;
            public string OtherPayAppid = string.Empty;
            public string OtherPayPath = string.Empty;
            public string PlateType = string.Empty;
            public string ParkingUrl = string.Empty;
            public string ParkingKey = string.Empty;
            public string ParkingPsw = string.Empty;
            public string businesserCode;
            // bfpcs-switch
            public string loginUrl;
            public string cid;
            public string use;
            public string appId = string.Empty;
            public string MCHID = string.Empty;
            public string WechatPayUrl = string.Empty;
            public string WechatLimitPay = string.Empty;
            public string Sub_Appid = string.Empty;
            public string sub_mch_id = string.Empty;
            public string BankType = string.Empty;
            public string signKey;
            public string SignName;
            public string NoteType;
            public string SignatureMethod;
            public string SignatureVersion;
            public string Format;
            public string RegionId;
            public string sendmsg_type;
            public string AccessKeyId;
            public string Action;
            public string rzStoreId = string.Empty;
            public string ID = string.Empty;
            public string PSWD = string.Empty;
            public string IP_PUB = string.Empty;
            public string IP_NET = string.Empty;
            public string DIR = string.Empty;
            public string FIRST_DIR = string.Empty;

        }


        /// <summary>
        /// Element of the decrypted DB-link list; these fields bind from the JSON array that
        /// apiBaseRequest restores from the encrypted Data string.
        /// </summary>
        public class ZT_CACHE_appDb
        {
            public int sysid;
            public string connStr;
            public int dbType;
            public string userName;
            public string password;
        }
        #endregion
    }
}
