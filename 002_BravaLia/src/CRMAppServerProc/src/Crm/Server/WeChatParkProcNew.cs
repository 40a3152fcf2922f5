/*
 * Runs a WeChat parking payment flow. WeChatGetReduceParkingFeeNew reads a plate's bill from the
 * store's parking platform through ParkFactory and adds the member's reliefs from ICrmBLL.
 * WeChatServerSubmitParkPay re-checks the page's amounts, saves the order with SaveParkJL, deducts
 * hours and coupons and records each as an item, then sends the rest to a third-party page or
 * WeChat Pay, or reports the bill settled. Failures after deductions call CancelParkJL, which
 * reverses them under the order number bfwx_park plus JYBH. WX_PARKJL.STATUS tracks each order,
 * and a member's rows left at 0 or 2 are reversed when the same plate returns.
 */
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ICrmLib.Model.Park;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json.Linq;
using PaymentLib;
using EVVONEX.Pub;
using Newtonsoft.Json;
using ParkLib;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// Holds only static members. Each method either opens its own CRMDB connection or works on the
    /// DbCommand the caller passes, so calls share no state apart from the static field below and
    /// the configuration lists read from CrmAppServerPlatform.
    /// </summary>
    public class WeChatParkProcNew
    {
        /// <summary>
        /// Read once when the class is initialized. Convert.ToBoolean yields false for a missing
        /// setting and accepts true or false in any letter case; any other text throws
        /// FormatException, which surfaces as a TypeInitializationException when the class is first
        /// used.
        /// </summary>
        private static bool V_CrmDbCharSetIsNotChinese = Convert.ToBoolean(ConfigurationManager.AppSettings["CrmDbCharSetIsNotChinese"]);

        /// <summary>
        /// 短信日志记录
        /// </summary>
        /// <param name="sb"></param>
        public static void WriteErrorLog(string sb)
        {
            DateTime Day0 = new DateTime();
            // Only this current time matters: its date, formatted as yyyy-MM-dd, is the first
            // argument handed to the writer along with the message.
            DateTime Day1 = System.DateTime.Now;
            EVVONEX.Pub.DailyLogFileWriter writer = null;
            // A log.path value containing a colon is taken as an absolute drive path; any other
            // value, such as Logs\, is appended to the application base directory. A missing
            // setting makes Contains throw NullReferenceException, which this method does not
            // catch.
            string pathName = ConfigurationManager.AppSettings["log.path"];
            if (pathName.Contains(":") == false)
            {
                pathName = System.AppDomain.CurrentDomain.BaseDirectory + pathName;
            }
            // The second argument is the category that separates this output from parkLog and
            // parkPayLog, which the next two methods pass instead.
            writer = new DailyLogFileWriter(pathName, "ShortMessageLog");
            // A null message is written as empty text. The writer is closed at the end of every
            // call, so each log entry opens and releases its own writer.
            writer.Write(Day1.ToString("yyyy-MM-dd"), sb == null ? "" : sb);
            writer.Close();
        }

        /// <summary>
        /// 停车日志记录
        /// </summary>
        /// <param name="sb"></param>
        public static void WriteParkLog(string sb)
        {
            // Same steps as WriteErrorLog with the category parkLog; SendHttpPostRequestPark
            // writes its failures here.
            DateTime Day0 = new DateTime();
            DateTime Day1 = System.DateTime.Now;
            EVVONEX.Pub.DailyLogFileWriter writer = null;
            string pathName = ConfigurationManager.AppSettings["log.path"];
            if (pathName.Contains(":") == false)
            {
                pathName = System.AppDomain.CurrentDomain.BaseDirectory + pathName;
            }
            writer = new DailyLogFileWriter(pathName, "parkLog");
            writer.Write(Day1.ToString("yyyy-MM-dd"), sb == null ? "" : sb);
            writer.Close();
        }

        /// <summary>
        /// Same steps as WriteErrorLog, writing under the category parkPayLog.
        /// </summary>
        public static void WriteParkPayLog(string sb)
        {
            DateTime Day0 = new DateTime();
            DateTime Day1 = System.DateTime.Now;
            EVVONEX.Pub.DailyLogFileWriter writer = null;
            string pathName = ConfigurationManager.AppSettings["log.path"];
            if (pathName.Contains(":") == false)
            {
                pathName = System.AppDomain.CurrentDomain.BaseDirectory + pathName;
            }
            writer = new DailyLogFileWriter(pathName, "parkPayLog");
            writer.Write(Day1.ToString("yyyy-MM-dd"), sb == null ? "" : sb);
            writer.Close();
        }


        /// <summary>
        /// DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> DateTime时间格式</param>
        /// <returns>Unix时间戳格式</returns>
        public static int ConvertDateTimeInt(DateTime time)
        {
            // The epoch is built with an unspecified kind, which TimeZone.ToLocalTime treats as
            // UTC, so startTime is the epoch in local wall-clock time and subtracting it from a
            // local time gives Unix seconds. Example: in UTC+8 the start is 08:00 on the epoch
            // day, and a local time of 08:01:30 that day gives 90.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // The cast drops fractional seconds. DateTime subtraction ignores Kind, so a UTC value
            // passed in is measured as if it were local. Past int.MaxValue seconds the
            // double-to-int conversion no longer gives a meaningful number.
            return (int)(time - startTime).TotalSeconds;
        }


        public static long ConvertDateTimeIntMS(DateTime time)
        {
            // Same epoch as ConvertDateTimeInt, returning whole milliseconds as a long, so 90.5
            // seconds after the epoch gives 90500.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (long)(time - startTime).TotalMilliseconds;
        }

        /// <summary>
        /// Posts the UTF-8 bytes of date to url and returns the response body as text. Every
        /// exception is caught, including HTTP error statuses that GetResponse raises as
        /// WebException. The method then returns -1 and puts the exception message in msg, so
        /// callers must check msg or that value and should not expect an exception.
        /// </summary>
        public static string SendHttpPostRequest(out string msg, string url, string date)
        {
            msg = "";
            try
            {
                System.Net.WebRequest webRequest = WebRequest.Create(url);
                webRequest.Method = "POST";
                byte[] PostData = Encoding.UTF8.GetBytes(date);
                webRequest.ContentType = "application/x-gzip";
                // ContentLength must be the byte count, not the character count; a Chinese
                // character takes three bytes in UTF-8.
                webRequest.ContentLength = PostData.Length;
                Stream stream = webRequest.GetRequestStream();
                stream.Write(PostData, 0, PostData.Length);
                stream.Close();
                // ServicePointManager.SecurityProtocol is process-wide, so this assignment applies
                // to connections opened afterwards by any request in the process, not only to this
                // one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //获取响应内容
                WebResponse webResponse = webRequest.GetResponse();
                stream = webResponse.GetResponseStream();
                // A StreamReader built without an encoding decodes as UTF-8 and switches only if
                // the body starts with a byte order mark.
                StreamReader reader = new StreamReader(stream);
                String sReceived = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                webResponse.Close();
                return sReceived.ToString();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return "-1";
            }
        }

        /// <summary>
        /// Same transport as SendHttpPostRequest but with a JSON content type. The reply goes to
        /// getData, and the result is true when no exception put a message into msg; on failure
        /// getData stays empty.
        /// </summary>
        public static bool SendHttpPostRequestCRM(out string msg, string postUrl, string postData, out string getData)
        {
            msg = string.Empty;
            getData = string.Empty;

            try
            {
                //建立连接
                WebRequest webRequest = WebRequest.Create(postUrl);
                webRequest.Method = "POST";
                byte[] PostData = Encoding.UTF8.GetBytes(postData);
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.ContentLength = PostData.Length;
                Stream stream = webRequest.GetRequestStream();
                stream.Write(PostData, 0, PostData.Length);
                stream.Close();
                // Same process-wide TLS assignment as in SendHttpPostRequest.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //获取响应内容
                WebResponse webResponse = webRequest.GetResponse();
                stream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);

                String sReceived = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                webResponse.Close();
                getData = sReceived.ToString();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg.Length == 0;
        }


        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes of str as 32 uppercase hex digits. If hashing
        /// throws, the message goes to the console and the input string comes back unchanged.
        /// </summary>
        public static string GetParkSign(string str)
        {
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] dataMd5 = Encoding.UTF8.GetBytes(str);
                byte[] md5Out = md5.ComputeHash(dataMd5);
                md5.Clear();
                string val = "";
                for (int i = 0; i < md5Out.Length; i++)
                {
                    // Each byte is formatted with X and left-padded, so 0x0A becomes 0A rather
                    // than A, and every digest has the same length of 32 characters.
                    val += md5Out[i].ToString("X").PadLeft(2, '0');
                }
                str = val;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return str;
        }

        /// <summary>
        /// Writes name and value straight into the collection's non-public InnerCollection through
        /// reflection, bypassing the checks that make WebHeaderCollection.Add reject restricted
        /// headers such as Host. If the runtime has no property by that name, the method does
        /// nothing and reports nothing.
        /// </summary>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                BindingFlags.Instance | BindingFlags.NonPublic);

            if (property != null)
            {
                // The as-cast gives null if the property value is not a NameValueCollection; the
                // indexer assignment then throws NullReferenceException to the caller.
                var collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }

        //发送请求不验签
        public static bool SendHttpPostRequestPark(out string msg, string postUrl, string postData, ParkConfig parkConfig, out string getData)
        {
            // Posts JSON with the parking credentials taken from parkConfig. Returns true when no
            // exception occurred, with the reply in getData; failures are written to parkLog
            // together with the URL and the posted data.
            msg = string.Empty;
            getData = string.Empty;

            string parkingUrl = parkConfig.ParkingUrl;
            string parkingUser = parkConfig.ParkingUser;
            string parkingPsw = parkConfig.ParkingPsw;
            string parkingHost = parkConfig.ParkingHost;
            string parkingKey = parkConfig.ParkingKey;

            try
            {
                //建立连接
                WebRequest webRequest = WebRequest.Create(postUrl);
                webRequest.Method = "POST";
                byte[] PostData = Encoding.UTF8.GetBytes(postData);
                webRequest.ContentType = "application/json;charset=utf-8";
                webRequest.ContentLength = PostData.Length;
                // The parking user and password travel as plain request headers named user and
                // pwd.
                webRequest.Headers.Add("user", parkingUser);
                webRequest.Headers.Add("pwd", parkingPsw);
                // Host cannot go through Headers.Add on a request, so SetHeaderValue writes it
                // into the header collection directly.
                SetHeaderValue(webRequest.Headers, "Host", parkingHost);

                Stream stream = webRequest.GetRequestStream();
                stream.Write(PostData, 0, PostData.Length);
                stream.Close();
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //获取响应内容
                WebResponse webResponse = webRequest.GetResponse();
                stream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);

                String sReceived = reader.ReadToEnd();
                reader.Close();
                stream.Close();
                webResponse.Close();
                getData = sReceived.ToString();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // The entry holds the exception message, postUrl, postData and a timestamp,
                // divided by dashed markers. msg is non-empty at this point, so the method returns
                // false.
                WriteParkLog("\r\n" + ":--->error_WeChatParkInterface<---:" + msg
                + "-------------------------------" + "\r\n" + ":--->postUrl<---:" + postUrl
                + "-------------------------------" + "\r\n" + ":--->postData<---:" + postData
                + "-------------------------------" + System.DateTime.Now.ToString()
                );
            }
            return msg.Length == 0;
        }

        /*
        * HTTPPOST提交函数
        * 请求Url
        * 请求参数
        * 请求方式
        * 返回参数
        * 返回错误信息
        */
        public static bool HttpPost(string Url, string postDataStr, string type, out string retString, out string msg)
        {
            // Returns true with the body in retString when no exception occurs. Any failure,
            // including an HTTP error status, leaves retString empty and msg holding the exception
            // message.
            retString = string.Empty;
            msg = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                // type is compared case-sensitively: json and xml pick their content types, and
                // every other value, including null or JSON in capitals, sends form-urlencoded.
                if (type == "json")
                {
                    request.ContentType = "application/json;charset=UTF-8";
                }
                else if (type == "xml")
                {
                    request.ContentType = "text/xml";
                }
                else
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                }
                byte[] postData = Encoding.UTF8.GetBytes(postDataStr);
                request.ContentLength = postData.Length;
                Stream myRequestStream = request.GetRequestStream();
                myRequestStream.Write(postData, 0, postData.Length);
                myRequestStream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The Content-Encoding header is used as the name of the text encoding, with UTF-8
                // when the header is absent. A value that Encoding.GetEncoding does not know
                // throws, and the catch turns that into a false return.
                string encoding = response.ContentEncoding;
                if (encoding == null || encoding.Length < 1)
                {
                    encoding = "UTF-8"; //默认编码  
                }
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));
                retString = reader.ReadToEnd();
                reader.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg.Length == 0;
        }
        /// <summary>
        /// Field names match those of a WeChat Pay order-query reply. The three fee fields are
        /// integers starting at 0; the string fields start empty.
        /// </summary>
        public class CheckOrder
        {
            public string return_code = string.Empty;
            public string result_code = string.Empty;
            public string appid = string.Empty;
            public string mch_id = string.Empty;
            public string openid = string.Empty;
            public string trade_type = string.Empty;
            public string sign = string.Empty;
            public int total_fee = 0;
            public string nonce_str = string.Empty;
            public string trade_state = string.Empty;
            public int cash_fee = 0;
            public int refund_fee = 0;
            public string err_code_des = string.Empty;
        }
        /// <summary>
        ///  获取当天时间 
        /// </summary>
        /// <returns></returns>
        private static string getNeedDateString()
        {
            // Eight digits in local server time: four for the year, then two each for month and
            // day.
            string result = DateTime.Now.ToString("yyyyMMdd");
            return result;
        }

        //3des对称加密
        public static string DES3Encrypt(String data, String key, String iv)
        {
            // Encrypts data with Triple DES in CBC mode with PKCS7 padding and returns Base64.
            // Key, IV and data become bytes through GB2312, where a Chinese character takes two
            // bytes. The key text must encode to 16 or 24 bytes and the IV text to 8 bytes, or the
            // setters throw CryptographicException. Example: 5 input bytes pad to one 8-byte
            // block, which Base64 renders as 12 characters.
            TripleDESCryptoServiceProvider des3 = new TripleDESCryptoServiceProvider();
            des3.Key = System.Text.Encoding.GetEncoding("GB2312").GetBytes(key);
            des3.Mode = CipherMode.CBC;
            des3.Padding = PaddingMode.PKCS7;
            des3.IV = System.Text.Encoding.GetEncoding("GB2312").GetBytes(iv);
            ICryptoTransform desEncrypt = des3.CreateEncryptor();
            byte[] buffer = System.Text.Encoding.GetEncoding("GB2312").GetBytes(data);
            return Convert.ToBase64String(desEncrypt.TransformFinalBlock(buffer, 0, buffer.Length));
        }

        #region 微信停车相关


        /// <summary>
        /// 微信查询停车减免信息
        /// </summary>
        /// <param name="vipId"></param>
        /// <param name="vipType"></param>
        /// <param name="vipTypeName"></param>
        /// <param name="ParkFeeTime"></param>
        /// <param name="reduce"></param>
        /// <param name="RemainTime"></param>
        /// <param name="info"></param>
        public static void WeChatGetParkTime(int vipId, int vipType, string vipTypeName, double ParkFeeTime, out List<ReduceDetail1> reduce, out double RemainTime, out string info, out int status)
        {
            // Finds the newest active relief rule whose date range contains now, reads the free
            // time that rule grants to vipType, and compares it with ParkFeeTime. reduce gets at
            // most one entry. RemainTime starts at 0 and only decreases, so it ends at 0 or at
            // minus the relief applied. status is 1 only when the free time exceeds ParkFeeTime,
            // and errors come back through info with reduce empty.
            string errMsg = string.Empty;
            string rMsg = string.Empty;
            info = string.Empty;
            status = 0;
            RemainTime = 0.0;
            // The connection is opened in its own try block, so a failed open returns at once
            // without reaching the finally that closes it.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();

            reduce = new List<ReduceDetail1>();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // str stays empty, so the log entry carries only the method tag and the time; the
                // message goes back through info. Both branches build the same text whatever the
                // exception type.
                string str = "";
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    info = errMsg + " " + e.Message;
                }
                else
                {
                    info = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkFee:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + str + "\r\n");
                return;
            }
            try
            {
                int gzid = 0;

                sb.Length = 0;
                cmd.Parameters.Clear();
                // Only rows with STATUS 2 whose KSRQ to JSRQ range contains the current moment
                // qualify; both bounds are bound below to the same DateTime.Now.
                sb.Append(" select GZID from WX_TCCDKDYD where " + " STATUS=2 ");
                sb.Append(" and KSRQ<= ");
                DbUtils.SpellSqlParameter(conn, sb, "", "KSRQ", "");
                sb.Append(" and JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sb, "", "JSRQ", "");
                ///支持多条设置，取最新的
                sb.Append(" order by JLBH desc ");
                cmd.CommandText = sb.ToString();
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", DateTime.Now);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", DateTime.Now);
                reader = cmd.ExecuteReader();
                ///当前有生效状态的规则单，则读取
                if (reader.Read())
                {
                    gzid = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                // A gzid of 0 means no rule is active. The method then fills info and returns
                // inside the try, which still runs the finally and closes the connection. errMsg
                // is still empty here, so info holds only the fixed text.
                if (gzid > 0)
                {
                    #region 微信重置减免时长

                    ///查询规则单中卡类型减免时长
                    int mfTime = 0;
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // gzid and vipType are integers, so the concatenated text holds only digits
                    // and perhaps a minus sign. With no row for this card type, mfTime stays 0.
                    sb.Append(" select a.MFSX_KLX from WX_TCCDKGZ_KLX a where a.GZID =" + gzid.ToString());
                    sb.Append(" and  a.HYKTYPE =" + vipType.ToString());
                    cmd.CommandText = sb.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        mfTime = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();

                    // Example: mfTime 120 and ParkFeeTime 90 take this branch and give freeTime
                    // 120, RemainTime -90 and status 1. The description shows 90 divided by 60,
                    // printed as 1.5.
                    if (mfTime > ParkFeeTime)
                    {
                        ReduceDetail1 rd = new ReduceDetail1();
                        rd.type = 1;
                        rd.freeTime = mfTime;
                        rd.description = "您的" + vipTypeName + "已免" + (ParkFeeTime / 60).ToString() + "小时停车费,无需支付";
                        RemainTime = RemainTime - ParkFeeTime;
                        status = 1;
                        reduce.Add(rd);
                    }
                    else
                    {
                        // Example: mfTime 60 and ParkFeeTime 180 land here and give freeTime 60,
                        // RemainTime -60 and status 0. With mfTime 0 nothing is added and reduce
                        // stays empty.
                        if (mfTime > 0)
                        {
                            ///卡类型减免
                            ReduceDetail1 rd = new ReduceDetail1();
                            rd.type = 1;
                            rd.freeTime = mfTime;
                            rd.description = "您的" + vipTypeName + "已免" + Convert.ToInt32(mfTime).ToString() + "小时停车费";
                            RemainTime = RemainTime - mfTime;
                            status = 0;
                            reduce.Add(rd);
                        }
                    }

                    #endregion 微信重置减免时长
                }
                else
                {
                    info = errMsg + "查询减免时长错误";
                    return;
                }
            }
            catch (Exception e)
            {
                string str = "";
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    info = errMsg + " " + e.Message;
                }
                else
                {
                    info = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkFee:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + str + "\r\n");
            }
            finally
            {
                conn.Close();
            }
        }


        /// <summary>
        /// 微信查询积分兑换时长
        /// </summary>
        /// <param name="vipType"></param>
        /// <param name="jfdhsc"></param>
        /// <param name="rMsg"></param>
        /// <param name="JMSC"></param>
        public static void WeChatGetJFDHTIME(int vipType, out List<WeChatJFDHSC> jfdhsc, out string rMsg, out int JMSC)
        {
            // Reads the points-exchange rule in HYKTCFYGZ for one card type and returns it as a
            // one-element list. The list is empty when no row exists or its GZID is 0. JMSC
            // repeats the JMSJ column on its own. rMsg is empty on success and holds the error
            // text when opening or querying fails.
            string errMsg = string.Empty;
            string rMsg1 = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();

            jfdhsc = new List<WeChatJFDHSC>();
            rMsg = string.Empty;
            JMSC = 0;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                string str = "";
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkFee:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + str + "\r\n");
                return;
            }
            try
            {
                int gzid = 0;
                int type = 0;
                int jje = 0;
                int hhjf = 0;
                int dhje = 0;
                int dhsc = 0;
                int jfdhsx = 0;
                int jmsj = 0;

                sb.Length = 0;
                cmd.Parameters.Clear();
                sb.Append(" select GZID,HYKTYPE,DHLX,DHJF,DHJE,DHSJ,JFDHSX,JMSJ from HYKTCFYGZ where ");
                // No ORDER BY is given, so if several rows share this card type, which one comes
                // first depends on the database.
                sb.Append("  HYKTYPE= " + vipType);
                cmd.CommandText = sb.ToString();
                reader = cmd.ExecuteReader();
                ///当前有生效状态的规则单，则读取
                if (reader.Read())
                {
                    gzid = DbUtils.GetInt(reader, 0);
                    type = DbUtils.GetInt(reader, 1);
                    // The local names differ from the columns, but the copy below keeps column
                    // order: DHLX lands in data.DHLX, DHJF in data.DHJF, and so on through JMSJ.
                    jje = DbUtils.GetInt(reader, 2);
                    hhjf = DbUtils.GetInt(reader, 3);
                    dhje = DbUtils.GetInt(reader, 4);
                    dhsc = DbUtils.GetInt(reader, 5);
                    jfdhsx = DbUtils.GetInt(reader, 6);
                    jmsj = DbUtils.GetInt(reader, 7);
                    JMSC = jmsj;
                }
                reader.Close();

                if (gzid != 0)
                {
                    #region 微信重置减免时长

                    WeChatJFDHSC data = new WeChatJFDHSC();
                    data.GZID = gzid;
                    data.DHLX = jje;
                    data.DHJF = hhjf;
                    data.DHJE = dhje;
                    data.DHSJ = dhsc;
                    data.JFDHSX = jfdhsx;
                    data.JMSJ = jmsj;
                    jfdhsc.Add(data);
                    #endregion 微信重置减免时长
                }
            }
            catch (Exception e)
            {
                string str = "";
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkFee:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + str + "\r\n");
            }
            finally
            {
                conn.Close();
            }
        }



        /// <summary>
        /// 微信提交停车单和支付信息前查询减免信息
        /// </summary>
        /// <param name="parkJL"></param>
        /// <param name="ParkPlateType"></param>
        /// <param name="PayAmount"></param>
        /// <param name="ReduceTime"></param>
        /// <param name="ReduceMoney"></param>
        public static void getPrakReduce(WeChatParkJL parkJL, int ParkPlateType, out double PayAmount, out int ReduceTime, out double ReduceMoney,out List<PayNotefreeDetail> freeDetails)
        {
            // Turns the saved items of an order into the relief list a parking platform receives,
            // and totals them. Hours are multiplied by 3600 and money by 100, so 2 hours become
            // 7200 and 5.5 becomes 550. Plate type 0 reports points and code coupons as money; any
            // other value reports them as time. Example with type 0: items zflx 0 dksc 2, zflx 1
            // fkje 5 and zflx 4 fkje 10 give ReduceTime 7200, ReduceMoney 5 and PayAmount 10.
            ReduceTime = 0;
            ReduceMoney = 0;
            PayAmount = 0;
            freeDetails = new List<PayNotefreeDetail>();
            // Every item adds one entry to freeDetails, including zflx 3, zflx 4 and unknown
            // types. Those entries keep the field values a new PayNotefreeDetail starts with.
            foreach (WeChatParkJLitem ite in parkJL.WeChatParkJLitem)
            {
                PayNotefreeDetail freeDetail = new PayNotefreeDetail();
                switch (ite.zflx)
                {
                    case 0:
                        freeDetail.type = 3;
                        freeDetail.money = 0;
                        freeDetail.time = ite.dksc * 3600;
                        freeDetail.code = "";
                        freeDetail.freeName = "会员减免";
                        ReduceTime = ReduceTime + ite.dksc*3600;
                        break;
                    case 1:
                        freeDetail.type = 0;
                        if (ParkPlateType == 0)
                        {
                            // Convert.ToInt32 rounds the scaled double to the nearest integer, and
                            // exact halves go to the even value.
                            freeDetail.money = Convert.ToInt32(ite.fkje * 100);
                            ReduceMoney = ReduceMoney + ite.fkje;
                        }
                        else
                        {
                            freeDetail.time = ite.dksc * 3600;
                            ReduceTime = ReduceTime + ite.dksc*3600;
                        }
                        freeDetail.code = "";
                        freeDetail.freeName = "抵扣积分";
                        break;
                    case 2:
                        freeDetail.type = 1;
                        if (ParkPlateType == 0)
                        {
                            freeDetail.money = Convert.ToInt32(ite.fkje * 100);
                            ReduceMoney = ReduceMoney + ite.fkje;
                        }
                        else
                        {
                            freeDetail.time = Convert.ToInt32(ite.dksc) * 3600;
                            ReduceTime = ReduceTime + Convert.ToInt32(ite.dksc) * 3600;
                        }
                        freeDetail.code = ite.dkbz;
                        freeDetail.freeName = "抵扣券";
                        break;
                    case 3:
                        ///电子优惠券
                        break;
                    case 4:
                        PayAmount = PayAmount + ite.fkje;
                        break;
                    case 5:
                        //购物减免
                        freeDetail.type = 3;
                        freeDetail.money = 0;
                        // dkbz must hold integer text here; WeChatServerSubmitParkPay writes the
                        // shopping hours into it. Text that is not an integer throws
                        // FormatException to the caller.
                        freeDetail.time = Convert.ToInt32(ite.dkbz) * 3600;
                        freeDetail.code = "";
                        freeDetail.freeName = "购物减免";
                        ReduceTime = ReduceTime + Convert.ToInt32(ite.dkbz) * 3600;
                        break;

                }
                freeDetails.Add(freeDetail);
            }
        }


        /// <summary>
        /// 停车微信提交停车单
        /// </summary>
        /// <param name="parkJL"></param>
        /// <param name="WeChatParkJLitem"></param>
        /// <param name="JYBH"></param>
        /// <param name="ErrorMsg"></param>
        public static void SaveParkJL(WeChatParkJL parkJL, List<WeChatParkJLitem> WeChatParkJLitem, out int JYBH, out string ErrorMsg)
        {
            // Writes an order header to WX_PARKJL and appends every entry of WeChatParkJLitem to
            // WX_PARKJLITEM. A jybh of 0 in parkJL inserts a new header with a fresh sequence
            // number and STATUS 0. Any other jybh updates DJSJ, TCJE, TCSC and ORDERNO of that row
            // and leaves the rest. JYBH returns the number used and ErrorMsg the failure text.
            // Statements run without a transaction, so rows written before a failing statement
            // remain.
            JYBH = 0;
            DateTime Now = new DateTime();
            string rMsg0 = string.Empty;
            int status = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            List<ReduceDetail> reduce = new List<ReduceDetail>();
            ErrorMsg = string.Empty;

            string errMsg = string.Empty;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                ErrorMsg = "";
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    ErrorMsg = errMsg + " " + e.Message;
                }
                else
                {
                    ErrorMsg = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMsg + "\r\n");
                return;
            }
            try
            {
                
                JYBH = parkJL.jybh;
                if (JYBH == 0)
                {
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    // The number comes from the WX_PARKJL sequence and becomes the key that the
                    // CRM calls carry as bfwx_park plus JYBH.
                    JYBH = SeqGenerator.GetSeq("CRMDB", "WX_PARKJL", 1);


                    sb.Append(" insert into WX_PARKJL(JYBH,MDID,DJSJ,RCSJ,TCSC,CPH,TCJE,ORDERNO,");
                    sb.Append(" HYID,HYKTYPE,HYKNO,");
                    sb.Append(" UNIONID,OPENID,STATUS,PUBLICID)");
                    // Values follow the column list: JYBH, MDID, DJSJ, RCSJ, TCSC, CPH, TCJE as a
                    // quoted literal, ORDERNO, HYID, HYKTYPE, HYKNO, UNIONID, OPENID, STATUS 0 and
                    // PUBLICID. Numbers are written into the text; strings and dates go through
                    // named parameters.
                    sb.Append("values(").Append(JYBH).Append(",").Append(parkJL.mdid);
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "RCSJ", "");
                    sb.Append(",").Append(parkJL.tcsc);
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "CPH", "");
                    sb.Append(",'").Append(parkJL.tcje).Append("'");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "ORDERNO", "");
                    sb.Append(",").Append(parkJL.hyid).Append(",").Append(parkJL.hyktype);
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "HYKNO", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "UNIONID", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "OPENID", "");
                    sb.Append(",").Append("0");
                    sb.Append(",").Append(parkJL.publicid);
                    sb.Append(")");
                    cmd.CommandText = sb.ToString();
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", parkJL.djsj);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RCSJ", Convert.ToDateTime(parkJL.rcsj));
                    // Null strings are stored as empty text. The size arguments are 60 for the
                    // plate and 200 for the other text parameters.
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "CPH", parkJL.cph ?? string.Empty);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "ORDERNO", parkJL.orderNo ?? string.Empty);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "HYKNO", parkJL.hykno ?? string.Empty);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "UNIONID", parkJL.unionid ?? string.Empty);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", parkJL.openid ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    ///订单重新提交，修改了抵扣信息
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    // A resubmitted order keeps its plate, entry time, member and status; only the
                    // submission time, fee, billed time and order number change.
                    sb.Append(" update WX_PARKJL set DJSJ=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "DJSJ"));
                    sb.Append(",TCJE=").Append(parkJL.tcje).Append(",TCSC=").Append(parkJL.tcsc).Append(",ORDERNO=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "ORDERNO"));
                    sb.Append(" where JYBH=").Append(JYBH);
                    cmd.CommandText = sb.ToString();
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", parkJL.djsj);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "ORDERNO", parkJL.orderNo ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                // Each call logs the whole item list as JSON through CrmPubUtils, including calls
                // made with an empty list.
                CrmPubUtils.WriteErrorLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n WeChatParkJLitem=" + JsonConvert.SerializeObject(WeChatParkJLitem) + "\r\n");

                // JYBH is non-zero here whenever parkJL.jybh or the sequence supplied a non-zero
                // number, so the second loop below is reached only when JYBH ended up 0.
                if (JYBH != 0)
                {
                    ///查询停车项目流水号
                    int inx = 0;
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // New items are numbered after the highest existing INX, so saving the same
                    // order twice appends rather than replaces. Example: an order holding INX 1 to
                    // 3 that receives two items stores them as 4 and 5. Every item in the list is
                    // inserted on each call.
                    sb.Append("select max(inx) from WX_PARKJLITEM where JYBH=").Append(JYBH);
                    cmd.CommandText = sb.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        inx = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();
                    cmd.Parameters.Clear();
                    for (int i = 0; i < WeChatParkJLitem.Count; i++)
                    {
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        // DKBZ and the coupon end date in JSRQ are parameters; ZFLX, FKJE and DKSC
                        // are written into the text as numbers.
                        sb.Append("insert into WX_PARKJLITEM (JYBH,ZFLX,FKJE,DKBZ,INX,JSRQ,DKSC) values(").Append(JYBH);
                        sb.Append(",").Append(WeChatParkJLitem[i].zflx).Append(",").Append(WeChatParkJLitem[i].fkje);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DKBZ", "");
                        sb.Append(",").Append(inx + i + 1);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "JSRQ", "");
                        sb.Append(",").Append(WeChatParkJLitem[i].dksc);
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "DKBZ", WeChatParkJLitem[i].dkbz ?? string.Empty);
                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "JSRQ", WeChatParkJLitem[i].couponEndTime ?? string.Empty);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    for (int i = 0; i < WeChatParkJLitem.Count; i++)
                    {
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        sb.Append("insert into WX_PARKJLITEM (JYBH,ZFLX,FKJE,DKBZ,INX,JSRQ,DKSC) values(").Append(JYBH);
                        sb.Append(",").Append(WeChatParkJLitem[i].zflx).Append(",").Append(WeChatParkJLitem[i].fkje);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DKBZ", "");
                        // In this branch INX starts at 1, DKSC is left out of the insert, and JSRQ
                        // receives the end date text with dksc appended to it.
                        sb.Append(",").Append(i + 1);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "JSRQ", "");
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "DKBZ", WeChatParkJLitem[i].dkbz ?? string.Empty);
                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "JSRQ", WeChatParkJLitem[i].couponEndTime + WeChatParkJLitem[i].dksc);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    ErrorMsg = errMsg + " " + e.Message;
                }
                else
                {
                    ErrorMsg = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMsg + "\r\n");
                // The return inside catch still runs the finally block, so the connection is
                // closed on every path after a successful open.
                return;
            }
            finally
            {
                conn.Close();
            }

        }

        /// <summary>
        /// 停车微信获取停车单
        /// </summary>
        /// <param name="JYBH"></param>
        /// <param name="parkJL"></param>
        public static void SelectParkJL(int JYBH, out WeChatParkJL parkJL)
        {
            // Loads one order by JYBH: header fields go into parkJL, and every matching item row
            // is added to its list. parkJL is never null. With no rows it stays a new object with
            // an empty item list; on a query error it keeps whatever was read before the failure,
            // and the error is only logged.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            List<ReduceDetail> reduce = new List<ReduceDetail>();
            parkJL = new WeChatParkJL();
            parkJL.WeChatParkJLitem = new List<WeChatParkJLitem>();
            string rMsg0 = string.Empty;
            string errMsg = string.Empty;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("SelectParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            try
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select  JYBH,MDID,DJSJ,RCSJ,TCSC,CPH,TCJE,ORDERNO  from WX_PARKJL where JYBH=").Append(JYBH);
                cmd.CommandText = sb.ToString();
                reader = cmd.ExecuteReader();
                // Only the first matching header row is copied.
                if (reader.Read())
                {
                    parkJL.jybh = DbUtils.GetInt(reader, 0);
                    parkJL.mdid = DbUtils.GetInt(reader, 1);
                    parkJL.tcsc = DbUtils.GetInt(reader, 4);
                    parkJL.cph = DbUtils.GetString(reader, 5);
                    parkJL.tcje = DbUtils.GetDouble(reader, 6);
                    parkJL.orderNo = DbUtils.GetString(reader, 7);
                }
                reader.Close();
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select JYBH,ZFLX,FKJE,DKBZ,INX,JSRQ,DKSC  from WX_PARKJLITEM where JYBH=").Append(JYBH);
                cmd.CommandText = sb.ToString();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    WeChatParkJLitem parkJLitem = new WeChatParkJLitem();
                    parkJLitem.zflx = DbUtils.GetInt(reader, 1);
                    parkJLitem.fkje = DbUtils.GetDouble(reader, 2);
                    parkJLitem.dkbz = DbUtils.GetString(reader, 3);
                    parkJLitem.inx = DbUtils.GetInt(reader, 4);
                    parkJLitem.couponEndTime = DbUtils.GetString(reader, 5);
                    parkJLitem.dksc = DbUtils.GetInt(reader, 6);
                    parkJL.WeChatParkJLitem.Add(parkJLitem);
                }
                reader.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

        }


        /// <summary>
        /// 停车微信获取已抵扣时长
        /// </summary>
        /// <param name="parkJL"></param>
        /// <param name="TCSJ"></param>
        public static void SelectTCSJ(WeChatParkJL parkJL, out int TCSJ)
        {
            // Totals DKBZ over the items other than zflx 4 of orders at STATUS 1 with the same
            // plate, entry time and member. TCSJ stays 0 when the query fails. DKBZ is a text
            // column: it holds hour counts for point, shopping, free and hour-mode coupon items,
            // but a coupon code or coupon type for others.
            TCSJ = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            List<ReduceDetail> reduce = new List<ReduceDetail>();
            string rMsg0 = string.Empty;
            string errMsg = string.Empty;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            try
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select sum(DKBZ) from WX_PARKJL A, WX_PARKJLITEM B where A.JYBH=B.JYBH AND B.ZFLX<>4 AND CPH=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CPH"));
                sb.Append(" and RCSJ=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "RCSJ"));
                sb.Append(" and HYID=").Append(parkJL.hyid);
                sb.Append(" and STATUS=1");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "CPH", parkJL.cph);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RCSJ", parkJL.rcsj);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    TCSJ = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

        }

        /// <summary>
        /// 停车微信获取停车单
        /// </summary>
        /// <param name="parkJL"></param>
        /// <param name="JYBH"></param>
        /// <param name="RCSJ"></param>
        /// <param name="CPH"></param>
        /// <param name="HYID"></param>
        public static void SelectJYHB(WeChatParkJL parkJL, out int JYBH, out DateTime RCSJ, out string CPH, out int HYID)
        {
            // Finds the newest order for parkJL's plate and member still at STATUS 0 or 2, that
            // is, not moved to 1 by a payment step or to 3 by a reversal in this class. All four
            // outputs keep their initial values (0, a default DateTime, empty text and 0) when
            // nothing matches or a query fails. Both request handlers use the result to reverse an
            // unfinished earlier order before starting a new one.
            JYBH = 0;
            RCSJ = new DateTime();
            CPH = string.Empty;
            HYID = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            List<ReduceDetail> reduce = new List<ReduceDetail>();
            string rMsg0 = string.Empty;
            string errMsg = string.Empty;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            try
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select JYBH,RCSJ,CPH,HYID from WX_PARKJL where CPH=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CPH"));
                // hyid goes into the text as a number. Non-members carry -1, so for them only rows
                // stored with HYID -1 can match.
                sb.Append(" and HYID=").Append(parkJL.hyid);
                sb.Append(" and STATUS in(0,2)");
                // Descending JYBH makes the first row read the most recent order.
                sb.Append(" order by JYBH DESC");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "CPH", parkJL.cph);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    JYBH = DbUtils.GetInt(reader, 0);
                    RCSJ = DbUtils.GetDateTime(reader, 1);
                    CPH = DbUtils.GetString(reader, 2);
                    HYID = DbUtils.GetInt(reader, 3);
                }
                reader.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    rMsg0 = errMsg + " " + e.Message;
                }
                CrmPubUtils.WriteErrorLog("WeChatSetParkJL:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

        }


        /// <summary>
        /// 满足条件冲正
        /// </summary>
        /// <param name="parkJL"></param>
        /// <param name="WeChatParkJLitem"></param>
        /// <param name="name"></param>
        /// <param name="timestamp"></param>
        /// <param name="msg"></param>
        public static void CancelParkJL(WeChatParkJL parkJL, List<WeChatParkJLitem> WeChatParkJLitem, string name, int timestamp, out string msg)
        {
            // Reverses the deductions made for one order through ICrmBLL. The order number
            // bfwx_park plus JYBH is the same one the deduction calls carried, which ties the
            // reversal to them. When yhqstatus is 1, electronic coupons are restored one by one
            // first; a single cancel call always follows. msg returns the text of that last call,
            // or errMsg when it fails with no text.
            int JYBH = parkJL.jybh;
            DateTime outTime = new DateTime();
            string rMsg = string.Empty;
            int gzid = 0;
            msg = string.Empty;
            string errMsg = string.Empty;
            BravaLia.Crm.AppServer.ICrmBLL bLL = new BravaLia.Crm.AppServer.ICrmBLL();
            GET_PARK_CANCELPAYPROC_P submitData = new GET_PARK_CANCELPAYPROC_P();
            GET_PARK_CANCELPAYPROC_R submitRtd = new GET_PARK_CANCELPAYPROC_R();
            submitData.orderNo = "bfwx_park" + JYBH.ToString();

            ///以前未支付成功，冲正增加单据类型状态
            if (parkJL.pointstatus == 0 && parkJL.bmqstatus == 0 && parkJL.yhqstatus == 0)
            {
                ///根据调用接口判断单据类型
                submitData.cancelType = 0;
                errMsg = "crm会员停车时长冲正失败!";
            }
            // The ifs are independent, so the last one whose flag is 1 decides cancelType.
            // Example: pointstatus 1 and bmqstatus 1 end with cancelType 2 and the coupon message.
            // When only yhqstatus is 1, none of the three assignments runs and cancelType keeps
            // the value a new GET_PARK_CANCELPAYPROC_P starts with.
            if (parkJL.pointstatus == 1)
            {
                submitData.cancelType = 1;
                errMsg = "crm会员停车时长冲正失败!";
            }
            if (parkJL.bmqstatus == 1)
            {
                //crm会员停车编码券冲正失败
                submitData.cancelType = 2;
                errMsg = "crm会员停车编码券冲正失败!";
            }
            if (parkJL.yhqstatus == 1)
            {
                double Couponje = 0;
                int CouponType = 0;
                string Couponsx = string.Empty;
                ///每张已核销的电子券各冲正一次
                for (int i = 0; i < WeChatParkJLitem.Count; i++)
                {
                    if (WeChatParkJLitem[i].zflx != 3)
                        continue;
                    // For electronic-coupon items dkbz holds the coupon type as digits, as
                    // WeChatServerSubmitParkPay writes it; any other text throws FormatException
                    // out of this method.
                    CouponType = Convert.ToInt32(WeChatParkJLitem[i].dkbz);
                    Couponje = WeChatParkJLitem[i].fkje;
                    Couponsx = WeChatParkJLitem[i].couponEndTime;
                    BravaLia.Crm.AppServer.ICrmBLL bll1 = new BravaLia.Crm.AppServer.ICrmBLL();
                    BravaLia.Crm.AppServer.Crm_UpdateCoupon_P promConditon = new BravaLia.Crm.AppServer.Crm_UpdateCoupon_P();
                    // Each restoration gets its own number: wx07, the date as yyMMdd, then the
                    // sequence padded to ten digits, so seq 123 ends in 0000000123.
                    int seq = SeqGenerator.GetSeq("CRMDB", "WX_PARKJL_BILLID", 1);
                    ///客户端订单密钥
                    promConditon.orderNo = "wx07" + System.DateTime.Now.ToString("yyMMdd") + seq.ToString().PadLeft(10, '0');
                    //会员ID
                    promConditon.vipId = parkJL.hyid;
                    //券类型
                    promConditon.couponType = CouponType;
                    //关联促销计划
                    promConditon.promotionId = 0;
                    //积分
                    promConditon.couponMoney = Couponje;
                    //有效期
                    promConditon.couponEndTime = Couponsx;
                    //营业点号
                    promConditon.storecode = parkJL.storeCode;
                    //收银员
                    promConditon.cashier = name;
                    promConditon.brief = "微信电子停车券冲正";
                    ///优惠券
                    bool status = bLL.UpdateVipCoupon(promConditon, out msg);
                    // The write-off in WeChatServerSubmitParkPay sends the negative coupon value;
                    // this call sends the positive fkje, which gives that value back. A failure
                    // sets msg here, but the out argument of the cancel call below then replaces
                    // it.
                    if (status)
                    {

                    }
                    else
                    {
                        msg = "积分冲正失败";
                    }
                }
            }
            // The cancel call runs whether or not a coupon was restored. When it fails with no
            // text, msg becomes errMsg; when it fails with text, that text is kept. Callers treat
            // an empty msg as success.
            if (!bLL.SUBMITGETPARKCANCELPAYPROC(submitData, out submitRtd, out msg))
            {
                if (String.IsNullOrEmpty(msg))
                {
                    msg = msg + errMsg;
                }
            }


        }


        /// <summary>
        /// 微信查询停车减免信息
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReduceParkingFeeNew(out CrmAppInterface AppInterfaceData, WeChatCarNo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Answers the page's fee query for one plate in one store. It identifies the member,
            // reads the current bill from the store's parking platform, reverses any unfinished
            // earlier order for the same plate and member, and then asks the CRM for reliefs.
            // Reliefs are applied to the billed hours in a fixed order, free time first and
            // shopping time second, and their money value goes into data.jmje. data is attached
            // only when the method reaches its end.
            string errMsg = string.Empty;
            string rMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            GetVipParkingReduceOut data = new GetVipParkingReduceOut();
            data.reduceDetails = new List<ReduceDetail>();
            data.yhqcoupons = new List<WeChatParkYHQCouponList>();//新增获取电子券参数
            data.PointExchangeRule = new List<PointRule>();
            List<ReduceDetail1> reduce = new List<ReduceDetail1>();
            data.shoppingParkTimes = new List<shoppingParkTimeInfo>();
            data.coupons = new List<WeChatParkCodeCouponList>();
            WeChatParkJL parkJL = new WeChatParkJL();
            parkJL.WeChatParkJLitem = new List<WeChatParkJLitem>();
            // Seconds since the epoch, counted in local time by ConvertDateTimeInt.
            AppInterfaceData.timestamp = ConvertDateTimeInt(System.DateTime.Now);

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            // The plate arrives URL-encoded. UrlDecode turns percent sequences into UTF-8
            // characters and a plus sign into a space before the plate reaches the parking
            // platform.
            submitData.carNo = System.Web.HttpUtility.UrlDecode(submitData.carNo);
            double jmje = 0;
            double subPrice = 0;
            string json = String.Empty;
            try
            {
                // The outer try exists so that the finally below closes the connection on every
                // path, including the early returns inside the inner blocks.
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    errMsg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errMsg;
                        rMsg = errMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errMsg;
                        rMsg = errMsg + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetReduceParkingFeeNew:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg + "\r\n");
                    return;
                }

                try
                {
                    int vipId = -1;
                    int vipType = -1;
                    string cardcode = string.Empty;
                    string vipTypeName = string.Empty;
                    WeChatMemberCardInfo WXvipInfo = null;
                    #region 根据商户查找会员基本信息

                    // AppInterfaceData is an out argument of FindVipBaseInformation, so the object
                    // created at the top of this method is replaced by the one that call assigns.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out WXvipInfo, AppHtml5InterfaceData, cmd);

                    // A caller who is not a member still gets a bill: vipId stays -1, isVip
                    // becomes 2, and the relief lookup further down is skipped.
                    if (WXvipInfo == null)
                    {
                        AppInterfaceData.info = "";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.isVip = 2;

                    }
                    else
                    {
                        vipId = WXvipInfo.vipId;
                        vipType = WXvipInfo.vipType;
                        cardcode = WXvipInfo.cardCode;
                        vipTypeName = WXvipInfo.vipTypeName;
                        data.point = WXvipInfo.validCent;
                    }
                    #endregion 根据商户查找会员基本信息

                    string WeChatParkRemark = string.Empty;
                    //根据门店查找所有停车减免项目
                    int storeId = submitData.storeId;
                    string storeCode = CrmPubUtils.GetMDDM(cmd, storeId);

                    // The local names are crossed: Unionid holds the request's openid and Openid
                    // its unionid. They are crossed again when parkJL is filled, so parkJL.unionid
                    // gets the request's unionid and parkJL.openid its openid.
                    string Mdid = submitData.storeId.ToString();
                    string Unionid = AppHtml5InterfaceData.openid;
                    int publicid = AppHtml5InterfaceData.publicid;
                    string Openid = AppHtml5InterfaceData.unionid;
                    ParkConfig parkConfig = new ParkConfig();
                    // The loop does not stop at the first match, so the last configuration with
                    // this storeId wins.
                    foreach (ParkConfig park in CrmAppServerPlatform.ParkConfigs)
                    {
                        if (park.storeId == storeId) { parkConfig = park; }
                    }
                    #region 停车是否分类型计费
                    // An empty ParkingUrl means no parking platform is set up for the store, and
                    // the query stops before any remote call.
                    if (parkConfig.ParkingUrl.Length == 0)
                    {
                        AppInterfaceData.info = "门店" + storeId.ToString() + "停车场信息未定义！";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    

                    #endregion 停车是否分类型计费
                    #region 根据停车类型获取停车场信息
                    data.isOtherPay = parkConfig.ParkIsOtherPay;
                    data.IsReduceTime = parkConfig.ParkPlateType;
                    // JHTY needs a login token before BillPay. A BillPay that succeeds but reports
                    // a non-zero retCode is handled like a failed call.
                    if (parkConfig.ParkingType == "JHTY")//捷华停车
                    {
                        //调用停车接口获取信息
                        var param = new ParkBase
                        {
                            parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                            cid = parkConfig.ParkingHost,
                            usr = parkConfig.ParkingUser,
                            psw = parkConfig.ParkingPsw,
                        };
                        var par = ParkFactory.CreateInstance(param);
                        var par_res = new PaymentInfo();
                        var par_info = new JHTYParkInfoRes();
                        var par_or = new PayfinishInfo();
                        par_res.apiurl = parkConfig.ParkLoginUrl;
                        // The token is copied into data before the login result is checked, and
                        // the page receives it with the bill.
                        var par_res_bool = par.LoginToken(par_res, out par_info, out rMsg);
                        data.token = par_info.token;
                        if (par_res_bool)
                        {
                            par_res.PlateNo = submitData.carNo;
                            par_res.businesserCode = parkConfig.ParkbusinesserCode;
                            par_res.ParkCode = parkConfig.ParkParkCode;
                            par_res.signKey = parkConfig.ParkSignKey;
                            par_res.token = data.token;
                            par_res.apiurl = parkConfig.ParkingUrl;
                            bool boolPar = par.BillPay(par_res, out par_or, out rMsg);
                            if (boolPar && par_or.retCode == 0)
                            {
                                data.carNo = par_or.cardNo;
                                data.inTime = par_or.startTime;
                                data.outTime = par_or.endTime;
                                // The platform time is divided by 60 and rounded up, so 3661
                                // becomes 62. The raw value is kept in serviceTime for the hour
                                // rounding further down.
                                data.parkTimeLong = (int)Math.Ceiling(Convert.ToDecimal(par_or.serviceTime) / 60);
                                data.serviceTime = Convert.ToInt32(par_or.serviceTime);
                                data.chargeMoney = par_or.totalFee;
                                data.totalFee = par_or.totalFee;
                                data.saleMoney = par_or.discountFee;
                                data.orderNo = par_or.orderNo;
                                data.needPay = true;
                            }
                            else
                            {
                                AppInterfaceData.info = rMsg;
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.isVip = 2;
                                return;
                            }
                        }
                        else
                        {
                            AppInterfaceData.info = rMsg;
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.isVip = 2;
                            return;
                        }
                    }
                    else if (parkConfig.ParkingType == "KETUO")
                    {
                        // This branch calls GetBillInfo without a login step and judges the result
                        // only by retCode.
                        var param = new ParkBase
                        {
                            parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                            appid = parkConfig.ParkingKey,
                            appSecret = parkConfig.ParkingPsw,
                        };
                        var par = ParkFactory.CreateInstance(param);
                        var par_res = new PaymentInfo();
                        var par_or = new PayfinishInfo();
                        par_res.apiurl = parkConfig.ParkLoginUrl;
                        par_res.PlateNo = submitData.carNo;
                        par_res.ParkCode = parkConfig.ParkParkCode;
                        par_res.signKey = parkConfig.ParkSignKey;
                        par_res.OrderId = data.token;
                        // apiurl is assigned twice; GetBillInfo sees ParkingUrl, the second value.
                        par_res.apiurl = parkConfig.ParkingUrl;
                        var par_bool = par.GetBillInfo(par_res, out par_or, out rMsg);
                        if (par_or.retCode == 0)
                        {
                            data.carNo = par_or.cardNo;
                            data.inTime = par_or.startTime;
                            data.outTime = par_or.endTime;
                            // Same mapping as the JHTY branch.
                            data.parkTimeLong = (int)Math.Ceiling(Convert.ToDecimal(par_or.serviceTime) / 60);
                            data.serviceTime = Convert.ToInt32(par_or.serviceTime);
                            data.chargeMoney = par_or.totalFee;
                            data.totalFee = par_or.totalFee;
                            data.saleMoney = par_or.discountFee;
                            data.orderNo = par_or.orderNo;
                            data.needPay = true;
                        }
                        else
                        {
                            AppInterfaceData.info = rMsg;
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.isVip = 2;
                            return;
                        }
                    }
                    else
                    {

                        // Every other ParkingType name goes through Enum.Parse; a name that
                        // ParkType does not define throws ArgumentException, which the catch
                        // reports as a service error. This branch works with ReqBillInfo and
                        // BillInfo and does not fill serviceTime or orderNo.
                        var param = new ParkBase
                        {
                            parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                            accessKeyID = parkConfig.ParkingKey,
                            version = parkConfig.ParkingVer,
                            commKey = parkConfig.ParkingcommKey,
                            accesskeysecret = parkConfig.ParkingPsw,
                        };
                        var par = ParkFactory.CreateInstance(param);
                        var par_req = new ReqBillInfo();
                        var par_info = new BillInfo();
                        par_req.url = parkConfig.ParkingUrl;
                        par_req.PlateNo = submitData.carNo;
                        var par_bool = par.GetBillInfo(par_req, out par_info, out rMsg);
                        if (par_bool)
                        {
                            data.carNo = par_info.Data.CarCode;
                            data.inTime = par_info.Data.EnterTime.ToString();//入场时间，unix时间戳
                            data.outTime = par_info.Data.outTime;//出场时间，unix时间戳
                            data.parkTimeLong = par_info.Data.ParkingTime;//计费停车时长
                            data.chargeMoney = par_info.Data.ParkingFee;//停车费用
                            data.totalFee = par_info.Data.ShouldPayValue;//应收
                            data.saleMoney = par_info.Data.DiscountedValue;//优惠金额
                            data.needPay = true;

                        }
                        else
                        {
                            AppInterfaceData.info = rMsg;
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.isVip = 2;
                            return;
                        }
                    }
                    #endregion 根据停车类型获取停车场信息


                    #region 根据商户查找停车记录
                    // parkJL is filled only to find and reverse earlier orders; this method does
                    // not save it.
                    parkJL.mdid = storeId;
                    parkJL.djsj = System.DateTime.Now;
                    // Convert.ToDateTime parses the text with the current culture; text it cannot
                    // read throws FormatException into the catch.
                    parkJL.rcsj = Convert.ToDateTime(data.inTime);
                    parkJL.tcsc = data.parkTimeLong;
                    parkJL.cph = data.carNo;
                    parkJL.tcje = data.totalFee;
                    parkJL.hyid = vipId;
                    parkJL.hyktype = vipType;
                    parkJL.hykno = cardcode;
                    parkJL.unionid = Openid;
                    parkJL.openid = Unionid;
                    parkJL.status = 2;
                    parkJL.orderNo = data.orderNo;
                    parkJL.publicid = AppHtml5InterfaceData.publicid;
                    // serTime1 is the billed stay in whole hours, rounded up: 5400 gives 1.5 and
                    // then 2. The relief steps below subtract from it.
                    double hour1 = (data.serviceTime * 1.0 / 3600);
                    int serTime1 = (int)Math.Ceiling(Convert.ToDecimal(hour1));
                    data.parkTime_Hour = serTime1;
                    int JYBH2 = 0;
                    string CPH2 = string.Empty;
                    int HYID2 = 0;
                    DateTime RCSJ2 = DateTime.Now;
                    // SelectJYHB matches on parkJL's plate and member, so those fields must be set
                    // before this call.
                    SelectJYHB(parkJL, out JYBH2, out RCSJ2, out CPH2, out HYID2);
                    parkJL.jybh = JYBH2;
                    ///该停车场未完成订单则强制冲正一次
                    if (JYBH2 > 0 && HYID2 > 0)
                    {
                        // A non-member's hyid is -1, so SelectJYHB can only return an HYID of -1,
                        // and this block, which reads WXvipInfo.name, runs only for members. The
                        // old order is marked 3 only when CancelParkJL returns an empty message;
                        // otherwise it keeps its status and is tried again on the next query.
                        parkJL.jybh = JYBH2;
                        // parkJL's item list is still empty and this method has set none of its
                        // status flags, so no electronic coupon is restored and only the cancel
                        // call acts.
                        CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                        if (rMsg.Length <= 0)
                        {
                            // The status change runs on this method's own connection; SelectJYHB
                            // opened and closed a separate one.
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" UPDATE    WX_PARKJL SET STATUS=3 WHERE  JYBH=").Append(JYBH2);
                            cmd.CommandText = sb.ToString();
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                    }

                    #endregion 根据商户查找停车记录

                    #region 调用会员服务获取减免信息
                    // Members only: vipId is -1 for anyone FindVipBaseInformation did not
                    // identify.
                    if (vipId >= 0)
                    {
                        BravaLia.Crm.AppServer.ICrmBLL bLL = new BravaLia.Crm.AppServer.ICrmBLL();
                        CRM_VIP_GETPARKTIMEINFO_P submitData1 = new CRM_VIP_GETPARKTIMEINFO_P();
                        submitData1.condType = 1;
                        submitData1.condValue = vipId.ToString();
                        submitData1.publicId = publicid;
                        submitData1.storeCode = storeCode;
                        CRM_VIP_GETPARKTIMEINFO_R submitRtd1 = new CRM_VIP_GETPARKTIMEINFO_R();

                        // The request carries the member id with condType 1, the store code and
                        // the public account id. Reliefs come back in freeParkTimeInfo,
                        // shoppingParkTimeInfo, pointParkTimeInfo and codeCouponList.
                        bool status1 = bLL.SUBMITGETPARKTIMEINFO(submitData1, out submitRtd1, out rMsg);
                        if (status1)
                        {
                            double freejm = 0;
                            bool isFree = false;

                            ///处理后返回
                            if (submitRtd1.freeParkTimeInfo != null)
                            {
                                ReduceDetail rd = new ReduceDetail();
                                ///全场免单
                                if (submitRtd1.freeParkTimeInfo.freeType == 2)
                                {
                                    // freeType 2 frees the whole stay: the relief equals the
                                    // billed hours, freejm is the whole bill, and the shopping
                                    // step below is skipped.
                                    isFree = true;
                                    rd.freeHours = serTime1;
                                    rd.freeParkTime = rd.freeHours;
                                    rd.description = "本次免单";
                                    data.ReduceTime = serTime1;
                                    freejm = data.totalFee;
                                }
                                else
                                {
                                    ///可用抵扣时长
                                    if (submitRtd1.freeParkTimeInfo.surplusHours <= serTime1)
                                    {
                                        rd.freeTime = submitRtd1.freeParkTimeInfo.surplusHours;
                                    }
                                    else
                                    {
                                        rd.freeTime = serTime1;
                                    }
                                    // The relief is the smaller of the hours left on the allowance
                                    // and the billed hours. Example: 3 billed hours with 2 left
                                    // give freeTime 2, leave serTime1 at 1 and make freejm twice
                                    // parkPrice; with 5 left, freeTime is capped at 3.
                                    serTime1 -= (int)rd.freeTime;
                                    rd.freeHours = submitRtd1.freeParkTimeInfo.freeHours;
                                    rd.freeParkTime = submitRtd1.freeParkTimeInfo.surplusHours;
                                    data.ReduceTime = data.ReduceTime + (int)rd.freeTime;
                                    freejm = rd.freeTime * submitRtd1.parkPrice;
                                }
                                rd.type = submitRtd1.freeParkTimeInfo.freeType;
                                data.reduceDetails.Add(rd);
                            }
                            // Shopping relief uses what the free relief left: the smaller of
                            // canDeduParkTime and limitDeduParkTime, capped again by the remaining
                            // hours. Example: limit 2, available 3 and 1 hour left give minSper 1.
                            if (!isFree)
                            {
                                ///购物停车时长
                                shoppingParkTimeInfo Sd = new shoppingParkTimeInfo();
                                if (submitRtd1.shoppingParkTimeInfo != null)
                                {

                                    ReduceDetail rd = new ReduceDetail();
                                    double minSper = 0;
                                    Sd.canDeduParkTime = submitRtd1.shoppingParkTimeInfo.canDeduParkTime;
                                    Sd.currSaleMoney = submitRtd1.shoppingParkTimeInfo.currSaleMoney;
                                    Sd.limitDeduParkTime = submitRtd1.shoppingParkTimeInfo.limitDeduParkTime;
                                    Sd.saleMoneyOfHour = submitRtd1.shoppingParkTimeInfo.saleMoneyOfHour;
                                    Sd.shoppingParkTime = submitRtd1.shoppingParkTimeInfo.canDeduParkTime;
                                    data.shoppingParkTimes.Add(Sd);
                                    if (submitRtd1.shoppingParkTimeInfo.limitDeduParkTime > submitRtd1.shoppingParkTimeInfo.canDeduParkTime)
                                    {
                                        minSper = submitRtd1.shoppingParkTimeInfo.canDeduParkTime;
                                    }
                                    else
                                    {
                                        minSper = submitRtd1.shoppingParkTimeInfo.limitDeduParkTime;
                                    }
                                    if (minSper > serTime1)
                                    {
                                        minSper = serTime1;
                                    }
                                    // minSper is a double, and the cast to int drops fractions, so
                                    // serTime1 and ReduceTime count whole hours while freejm uses
                                    // the full value.
                                    serTime1 -= (int)minSper;
                                    rd.type = 2;
                                    rd.freeTime = minSper;
                                    if (submitRtd1.freeParkTimeInfo != null)
                                    {
                                        rd.freeHours = submitRtd1.freeParkTimeInfo.freeHours;
                                        rd.freeParkTime = submitRtd1.freeParkTimeInfo.surplusHours;
                                    }
                                    data.ReduceTime = data.ReduceTime + (int)rd.freeTime;
                                    freejm += minSper * submitRtd1.parkPrice;
                                }
                            }
                            ///积分兑换
                            PointRule pr = new PointRule();
                            // Points are only described here, not spent. The rule gives the page
                            // the valid points, the points per hour and the hour limits, and
                            // data.point is overwritten with the CRM's valid points.
                            if (submitRtd1.pointParkTimeInfo != null)
                            {

                                data.point = submitRtd1.pointParkTimeInfo.validPoint;
                                pr.pointOfHour = submitRtd1.pointParkTimeInfo.pointOfHour;
                                pr.ExchangeMoney = submitRtd1.parkPrice;
                                pr.parkPrice = submitRtd1.parkPrice;
                                pr.ExchangeCent = submitRtd1.pointParkTimeInfo.validPoint;
                                pr.limitDeduParkTime = submitRtd1.pointParkTimeInfo.limitDeduParkTime;
                                pr.canDeduParkTime = submitRtd1.pointParkTimeInfo.canDeduParkTime;
                                data.PointExchangeRule.Add(pr);
                            }
                            ///编码券数据
                            if (submitRtd1.codeCouponList != null)
                            {
                                // Code coupons are copied field by field into the page's list; a
                                // null list leaves data.coupons empty.
                                for (int i = 0; i < submitRtd1.codeCouponList.Count; i++)
                                {
                                    WeChatParkCodeCouponList ite = new WeChatParkCodeCouponList();
                                    ite.code = submitRtd1.codeCouponList[i].code;
                                    ite.codeCouponId = submitRtd1.codeCouponList[i].codeCouponId;
                                    ite.codeCouponName = submitRtd1.codeCouponList[i].codeCouponName;
                                    ite.balance = submitRtd1.codeCouponList[i].balance;
                                    ite.endDate = submitRtd1.codeCouponList[i].endDate;
                                    data.coupons.Add(ite);
                                }
                            }

                            // jmje is the money value of the free and shopping reliefs;
                            // WeChatServerSubmitParkPay expects the page to send it back.
                            data.jmje = freejm;
                            // In hour mode the hour count is taken from the bill instead: totalFee
                            // 25 with parkPrice 10 gives 2.5, rounded up to 3. A parkPrice of 0
                            // gives an infinite or NaN double, which Convert.ToDecimal rejects
                            // with OverflowException into the catch.
                            if (data.IsReduceTime == 1)
                            {
                                data.parkTime_Hour = (int)Math.Ceiling(Convert.ToDecimal(data.totalFee * 1.0 / submitRtd1.parkPrice));
                            }
                        }
                        else
                        {
                            ///接口出错
                            AppInterfaceData.apiStatus = 1;
                            // When the relief query fails, the bill read above is not returned;
                            // the page gets only the CRM's text.
                            AppInterfaceData.info = rMsg;
                            return;
                        }

                    }
                    #endregion 调用会员服务获取减免信息
                }
                catch (Exception e)
                {
                    errMsg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errMsg;
                        rMsg = errMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errMsg;
                        rMsg = errMsg + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetReduceParkingFeeNew:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg + "\r\n");
                    return;

                }

            }
            finally
            {
                // Runs on every path after a successful open, including the early returns.
                conn.Close();
            }
            if (errMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errMsg;
            }
            AppInterfaceData.data = data;

        }

        #endregion 微信停车相关
        #region 停车场支付报文
        /// <summary>
        /// 微信抵扣接口报文
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="conditon"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatServerSubmitParkPay(out CrmAppInterface AppInterfaceData, WeChatSubmitPark conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Carries out the payment the page chose for a parking bill. It re-reads the bill to
            // confirm the amount, reverses any unfinished earlier order, checks that the page's
            // parts add up, and saves a new order. It then deducts hours, code coupons and
            // electronic coupons in that order, recording each as an item. The rest is paid
            // through a third-party page (type 1) or WeChat Pay (type 3), and a bill with nothing
            // left is reported settled to the platform.
            string errMsg = string.Empty;
            string rMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = ConvertDateTimeInt(DateTime.Now);
            WeChatSubmityhqcodecljl yhqcodecljl = new WeChatSubmityhqcodecljl();
            yhqcodecljl.yhqjlitem = new List<WeChatSubmityhqcodecljlitem>();
            string str = DateTime.Now.ToString("yyyy-MM-dd");
            WeChatParkJL parkJL = new WeChatParkJL();
            parkJL.WeChatParkJLitem = new List<WeChatParkJLitem>();
            string json = string.Empty;

            DateTime time = DateTime.Now;
            str = time.ToString("yyyy-MM-dd");
            parkJL = new WeChatParkJL();
            parkJL.WeChatParkJLitem = new List<WeChatParkJLitem>();
            string rMsg0 = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            // orderSucccess collects the WeChat Pay JS API parameters that the type 3 path returns
            // to the page.
            UnifiedOrderSucccess orderSucccess = new UnifiedOrderSucccess();
            BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig model1 = new BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig();
            GetVipParkingReduceOut getVipParkingReduceOut = new GetVipParkingReduceOut();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    rMsg0 = errMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPay:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            try
            {
                int vipid = -1;
                int vipType = -1;
                int storeId = conditon.storeId;
                double coutponMoney = 0;
                double subPrice = 0;
                string cardcode = string.Empty;
                WeChatMemberCardInfo WXvipInfo = null;
                #region 根据商户查找会员基本信息

                // Unlike the fee query, this call's apiStatus decides membership: a positive value
                // becomes a non-member reply with isVip 2, and apiStatus is reset to 0 so
                // processing continues.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out WXvipInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    AppInterfaceData.info = "";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.isVip = 2;
                }
                else
                {
                    // vipid is written back into conditon as well; WXvipInfo is read again by
                    // every later CancelParkJL call.
                    vipid = WXvipInfo.vipId;
                    conditon.vipid = vipid;
                    vipType = WXvipInfo.vipType;
                    cardcode = WXvipInfo.cardCode;
                }
                #endregion 根据商户查找会员基本信息
                //根据门店查找所有停车减免项目

                string devcode = CrmPubUtils.GetMDDM(cmd, storeId);

                parkJL.storeCode = devcode;
                parkJL.cph = conditon.carNo;
                parkJL.tcje = conditon.parkPayMoney;
                // The entry time comes from the page's request, not from the platform reply.
                parkJL.rcsj = conditon.inTime;
                parkJL.hyid = vipid;
                parkJL.parkPrice = conditon.parkPrice;
                parkJL.mdid = storeId;
                string Openid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                string Unionid = AppHtml5InterfaceData.openid;
                int PlateType = 0;


                #region  查停车平台
                ParkConfig parkConfig = new ParkConfig();
                // As in the fee query, the last configuration with this storeId wins, and an empty
                // ParkingUrl stops the request.
                foreach (ParkConfig park in CrmAppServerPlatform.ParkConfigs)
                {
                    if (park.storeId == storeId) { parkConfig = park; }
                }
                if (parkConfig.ParkingUrl.Length==0)
                {
                    AppInterfaceData.info = "门店" + storeId.ToString() + "停车场信息未定义！";
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                // PlateType 0 treats reliefs and coupons as money and 1 as hours; the amount
                // checks and the recorded items branch on it.
                PlateType = parkConfig.ParkPlateType;
                #endregion 查停车平台
                parkJL.openid = Unionid;
                parkJL.unionid = Openid;
                parkJL.publicid = publicid;
                ///获取当前时间戳
                DateTime timeStart;
                // The database server's clock, not the application's, becomes the payment record's
                // server time in the WeChat Pay path.
                timeStart = DbUtils.GetDbServerTime(cmd);


                // Re-reads the bill before any deduction. An exact comparison with the amount the
                // page saw rejects the payment whenever the platform now bills a different sum.
                if (parkConfig.ParkingType == "JHTY")//捷华停车
                {
                    //获取token
                    var param = new ParkBase
                    {
                        parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                        cid = parkConfig.ParkingHost,
                        usr = parkConfig.ParkingUser,
                        psw = parkConfig.ParkingPsw,
                    };
                    var par = ParkFactory.CreateInstance(param);
                    var par_res = new PaymentInfo();
                    var par_info = new JHTYParkInfoRes();
                    var par_or = new PayfinishInfo();
                    par_res.apiurl = parkConfig.ParkLoginUrl;
                    par_res.PlateNo = conditon.carNo;
                    par_res.businesserCode = parkConfig.ParkbusinesserCode;
                    par_res.ParkCode = parkConfig.ParkParkCode;
                    par_res.signKey = parkConfig.ParkSignKey;
                    // Plate and store codes are set before login here, and the token is copied
                    // into par_res for BillPay.
                    var par_res_bool = par.LoginToken(par_res, out par_info, out rMsg);
                    par_res.token = par_info.token;
                    if (par_res_bool)
                    {
                        par_res.apiurl = parkConfig.ParkingUrl;
                        bool boolPar = par.BillPay(par_res, out par_or, out rMsg);
                        if (boolPar)
                        {
                            parkJL.orderNo = par_or.orderNo;
                            // The order number and the billed minutes, rounded up, come from the
                            // fresh reply and are saved with the order.
                            parkJL.tcsc = (int)Math.Ceiling(Convert.ToDecimal(par_or.serviceTime) / 60);
                            if (conditon.parkPayMoney != par_or.totalFee)
                            {
                                AppInterfaceData.info = "订单已超时，请重新下单支付！";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.data = getVipParkingReduceOut;
                                return;
                            }
                        }
                        else
                        {
                            AppInterfaceData.info = rMsg;
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.data = getVipParkingReduceOut;
                            return;
                        }
                    }
                    else
                    {
                        AppInterfaceData.info = rMsg;
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.data = getVipParkingReduceOut;
                        return;
                    }
                }
                else if (parkConfig.ParkingType == "KETUO")
                {
                    var param = new ParkBase
                    {
                        parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                        appid = parkConfig.ParkingKey,
                        appSecret = parkConfig.ParkingPsw,
                    };
                    var par = ParkFactory.CreateInstance(param);
                    var par_res = new PaymentInfo();
                    var par_res1 = new PayfinishInfo();
                    par_res.apiurl = parkConfig.ParkLoginUrl;
                    par_res.PlateNo = conditon.carNo;
                    par_res.ParkCode = parkConfig.ParkParkCode;
                    par_res.signKey = parkConfig.ParkSignKey;
                    par_res.OrderId = getVipParkingReduceOut.token;
                    par_res.apiurl = parkConfig.ParkingUrl;
                    bool par_res_bool = par.GetBillInfo(par_res, out par_res1, out rMsg);
                    if (par_res_bool)
                    {
                        parkJL.orderNo = par_res1.orderNo;
                        parkJL.tcsc = (int)Math.Ceiling(Convert.ToDecimal(par_res1.serviceTime) / 60);
                        // KETUO accepts differences below 0.01; a difference of 0.01 or more is
                        // rejected.
                        if (Math.Abs(conditon.parkPayMoney - par_res1.totalFee) >= 0.01)
                        {
                            AppInterfaceData.info = "订单已超时，请重新下单支付！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.data = getVipParkingReduceOut;
                            return;
                        }
                    }
                    else
                    {
                        AppInterfaceData.info = rMsg;
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.data = getVipParkingReduceOut;
                        return;
                    }
                }
                #region 该停车场未完成订单则强制冲正一次
                // For platform types other than JHTY and KETUO neither check above runs, so
                // orderNo and tcsc keep their defaults and the page's amount is used as sent.
                int JYBH2 = 0;
                string CPH2 = string.Empty;
                int HYID2 = 0;
                DateTime RCSJ2 = DateTime.Now;
                SelectJYHB(parkJL, out JYBH2, out RCSJ2, out CPH2, out HYID2);
                parkJL.jybh = JYBH2;
                List<WeChatParkJLitem> weChatParkJLitem = new List<WeChatParkJLitem>();
                // Members only, as in the fee query. Here the earlier order's items are deleted
                // whatever CancelParkJL returns, and its status is left as it was, so SelectJYHB
                // can find it again on a later call.
                if (JYBH2 > 0 && HYID2 > 0)
                {
                    parkJL.jybh = JYBH2;
                    CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append(" DELETE FROM  WX_PARKJLITEM  WHERE  JYBH=").Append(JYBH2);
                    cmd.CommandText = sb.ToString();
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                #endregion 该停车场未完成订单则强制冲正一次
                // A bill of 0 or less is refused before any payment part is inspected.
                if (conditon.parkPayMoney <= 0)
                {
                    AppInterfaceData.info = "没有产生停车费用";
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                ///验证金额的正确性，因为无法分辨使用的优惠券，没有价格应该使用序列
                if (conditon.fkje < 0)
                {
                    AppInterfaceData.info = "支付方式不正确，请稍后再试";
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                // pointje, the money value of the points, may not exceed the whole bill.
                if (conditon.pointje > conditon.parkPayMoney)
                {
                    AppInterfaceData.info = "积分兑换金额有误，请稍后再试";
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                if (conditon.coupons != null)
                {
                    // In hour mode coupons cover only the hours left after the free relief and
                    // points. Example: 5 billed, RemainTime 1 and 2 point hours leave CTP 2;
                    // coupons of 1 and 3 hours then count 1 and 1, and the second coupon's bmqje
                    // is cut to 1. Coupons after CTP reaches 0 are cut to 0.
                    if (PlateType == 1)
                    {
                        int CTP = conditon.parkTime_Hour - conditon.RemainTime - conditon.pointParkTime;
                        for (int i = 0; i < conditon.coupons.Count; i++)
                        {
                            if (CTP <= conditon.coupons[i].bmqje)
                            {
                                coutponMoney += CTP;
                                // bmqje is changed in the request object itself, so the write-off
                                // and the recorded items below use the cut value.
                                conditon.coupons[i].bmqje = CTP;
                                CTP = 0;
                            }
                            else
                            {
                                coutponMoney += conditon.coupons[i].bmqje;
                                CTP -= (int)conditon.coupons[i].bmqje;
                            }
                        }
                    }
                    else
                    {
                        // In money mode each coupon counts its full face value.
                        for (int i = 0; i < conditon.coupons.Count; i++)
                        {
                            coutponMoney += conditon.coupons[i].bmqje;
                        }
                    }
                }
                if (conditon.yhqcoupons != null)
                {
                    for (int i = 0; i < conditon.yhqcoupons.Count; i++)
                    {
                        subPrice = subPrice + conditon.yhqcoupons[i].couponMoney;
                    }
                }
                // When reliefs alone do not cover the bill, the parts must add up. In money mode
                // jmje, pointje, coupons, electronic coupons and fkje must total parkPayMoney
                // within 0.001. Example: bill 30 with jmje 10, points 5, coupons 5 and no
                // electronic coupons requires fkje 10.
                if (conditon.parkPayMoney > conditon.jmje)
                {
                    if (PlateType == 0)
                    {
                        if (Math.Abs(conditon.jmje + conditon.pointje + coutponMoney + subPrice + conditon.fkje - conditon.parkPayMoney) > 0.001)
                        {
                            AppInterfaceData.info = "金额有误，请稍后再试";
                            AppInterfaceData.apiStatus = 1;
                            return;
                        }
                    }
                    // In hour mode the only check runs when points are used: billed hours minus
                    // RemainTime, point hours and coupon hours must not fall below 0.
                    if (PlateType == 1)
                    {
                        int CTP = conditon.parkTime_Hour;

                        if (conditon.pointParkTime > 0)
                        {
                            if (CTP - conditon.RemainTime - conditon.pointParkTime - coutponMoney < 0)
                            {
                                AppInterfaceData.info = "时长有误，请稍后再试";
                                AppInterfaceData.apiStatus = 1;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // When jmje already covers the bill, any further payment part is refused, each
                    // with its own message.
                    if (conditon.pointje != 0)
                    {
                        AppInterfaceData.info = "不需要使用积分";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    if (coutponMoney != 0)
                    {
                        AppInterfaceData.info = "不需要使用编码券";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    if (subPrice != 0)
                    {
                        AppInterfaceData.info = "不需要使用优惠券";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    if (conditon.fkje != 0)
                    {
                        AppInterfaceData.info = "不需要付款";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                #region 记录支付情况
                // The order is saved before any deduction so that JYBH exists for the bfwx_park
                // order numbers of the CRM calls. jybh is reset to 0 to force an insert; the item
                // list is still empty, so only the header is written, at STATUS 0.
                int JYBH = 0;
                parkJL.jybh = 0;
                SaveParkJL(parkJL, parkJL.WeChatParkJLitem, out JYBH, out errMsg);
                parkJL.jybh = JYBH;
                #endregion 记录支付情况

                #region 积分抵扣
                // The three hour reliefs go to the CRM in one call under the order number. A
                // failure stops here only when errMsg is empty, that is, when SaveParkJL above
                // succeeded.
                if (conditon.pointParkTime != 0 || conditon.shoppingParkTime != 0 || conditon.freeParkTime != 0)
                {
                    BravaLia.Crm.AppServer.ICrmBLL bLL = new BravaLia.Crm.AppServer.ICrmBLL();

                    GET_VIP_PARKTIMEPROC_P submitData1 = new GET_VIP_PARKTIMEPROC_P();
                    GET_VIP_PARKTIMEPROC_R submitRtd1 = new GET_VIP_PARKTIMEPROC_R();
                    submitData1.pointParkTime = conditon.pointParkTime;
                    submitData1.shoppingParkTime = conditon.shoppingParkTime;
                    submitData1.freeParkTime = conditon.freeParkTime;
                    submitData1.vipId = vipid;
                    submitData1.orderNo = "bfwx_park" + JYBH.ToString();
                    submitData1.publicId = publicid;
                    submitData1.storeCode = devcode;
                    bool status = bLL.SUBMITGETPARKTIMEPROC(submitData1, out submitRtd1, out rMsg);
                    if (!status && string.IsNullOrEmpty(errMsg))
                    {
                        AppInterfaceData.info = rMsg + "crm会员停车时长扣减失败!";
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    // pointstatus tells CancelParkJL to reverse the hours; it is set whenever the
                    // branch continues past the failure check.
                    parkJL.pointstatus = 1;
                    if (submitData1.pointParkTime > 0)
                    {
                        WeChatParkJLitem ite = new WeChatParkJLitem();
                        ite.zflx = 1;
                        ite.dkbz = conditon.pointParkTime.ToString();
                        ite.dksc = conditon.pointParkTime;
                        // In hour mode the recorded value is hours times parkPrice, so 2 point
                        // hours at 10 give 20; in money mode the page's pointje is recorded.
                        if (PlateType == 1)
                        {
                            ite.fkje = conditon.pointParkTime * parkJL.parkPrice;
                        }
                        else
                            ite.fkje = conditon.pointje;
                        parkJL.WeChatParkJLitem.Add(ite);
                    }
                    // Shopping (zflx 5) and free (zflx 0) hours are always valued at hours times
                    // parkPrice; dkbz holds the hour count as text, which getPrakReduce parses for
                    // shopping items.
                    if (submitData1.shoppingParkTime > 0)
                    {
                        WeChatParkJLitem ite = new WeChatParkJLitem();
                        ite.zflx = 5;
                        ite.dksc = conditon.shoppingParkTime;
                        ite.dkbz = conditon.shoppingParkTime.ToString();
                        ite.fkje = conditon.shoppingParkTime * parkJL.parkPrice;
                        parkJL.WeChatParkJLitem.Add(ite);
                    }
                    if (submitData1.freeParkTime > 0)
                    {
                        WeChatParkJLitem ite = new WeChatParkJLitem();
                        ite.zflx = 0;
                        ite.dksc = conditon.freeParkTime;
                        ite.dkbz = conditon.freeParkTime.ToString();
                        ite.fkje = conditon.freeParkTime * parkJL.parkPrice;
                        parkJL.WeChatParkJLitem.Add(ite);
                    }
                    if (conditon.parkPayMoney == 0)
                    {
                        parkJL.paystatus = 1;
                    }

                }
                #endregion
                #region 编码券核销

                // Code coupons need a member. All coupons go in one write-off call, with amounts
                // formatted to two decimals, so 5 becomes 5.00.
                if (conditon.coupons != null && conditon.coupons.Count != 0 && vipid != -1)
                {
                    BravaLia.Crm.AppServer.ICrmBLL bLL = new BravaLia.Crm.AppServer.ICrmBLL();
                    GET_Park_CODECOUPONWRITEOFF_R submitRtd1 = new GET_Park_CODECOUPONWRITEOFF_R();
                    rMsg = string.Empty;
                    GET_Park_CODECOUPONWRITEOFF_P submitData1 = new GET_Park_CODECOUPONWRITEOFF_P();
                    submitData1.codeCouponList = new List<Get_Park_codeCouponList>();
                    string WI = string.Empty;
                    for (int i = 0; i < conditon.coupons.Count; i++)
                    {
                        Get_Park_codeCouponList tempcoupon = new Get_Park_codeCouponList();
                        tempcoupon.code = conditon.coupons[i].code;
                        tempcoupon.amount = conditon.coupons[i].bmqje.ToString("f2");
                        submitData1.codeCouponList.Add(tempcoupon);
                    }
                    submitData1.orderNo = "bfwx_park" + JYBH.ToString();
                    submitData1.publicId = publicid;
                    submitData1.storeCode = devcode;
                    bool status = bLL.SUBMITGETPARKCODECOUPONWRITEOFF(submitData1, out submitRtd1, out rMsg);
                    // In hour mode the item stores the hours in dkbz and dksc and their value in
                    // fkje; in money mode it stores the face value and the coupon code.
                    if (status)
                    {
                        parkJL.bmqstatus = 1;
                        for (int i = 0; i < conditon.coupons.Count; i++)
                        {
                            WeChatParkJLitem ite = new WeChatParkJLitem();
                            ite.zflx = 2;
                            if (PlateType == 1)
                            {
                                ite.fkje = conditon.coupons[i].bmqje * parkJL.parkPrice;
                                ite.dkbz = conditon.coupons[i].bmqje.ToString();
                                ite.dksc = Convert.ToInt32 (conditon.coupons[i].bmqje);
                            }
                            else
                            {
                                ite.fkje = conditon.coupons[i].bmqje;
                                ite.dkbz = conditon.coupons[i].code;
                            }
                            parkJL.WeChatParkJLitem.Add(ite);
                        }
                    }
                    else
                    {
                        // The items recorded so far and pointstatus let CancelParkJL reverse any
                        // hour deduction; bmqstatus is still unset, so the cancel type reflects
                        // only that deduction.
                        CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                        AppInterfaceData.info = rMsg + "编码券核销失败，请稍后再试";
                        AppInterfaceData.apiStatus = 1;
                        return;

                    }
                }
                #endregion
                #region 优惠券核销

                // Each electronic coupon is written off alone with its value negated and a fresh
                // wx07 number. conditon1 is reused, but every field is set again in each pass.
                if (conditon.yhqcoupons != null && conditon.yhqcoupons.Count != 0 && vipid != -1)
                {
                    BravaLia.Crm.AppServer.ICrmBLL bLL = new BravaLia.Crm.AppServer.ICrmBLL();
                    BravaLia.Crm.AppServer.Crm_UpdateCoupon_P conditon1 = new BravaLia.Crm.AppServer.Crm_UpdateCoupon_P();
                    for (int i = 0; i < conditon.yhqcoupons.Count; i++)
                    {
                        int seq = SeqGenerator.GetSeq("CRMDB", "WX_PARKJL_BILLID", 1);
                        ///客户端订单密钥
                        conditon1.orderNo = "wx07" + System.DateTime.Now.ToString("yyMMdd") + seq.ToString().PadLeft(10, '0');
                        //会员ID
                        conditon1.vipId = vipid;
                        //券类型
                        conditon1.couponType = conditon.yhqcoupons[i].couponType;
                        //关联促销计划
                        conditon1.promotionId = 0;
                        //积分
                        conditon1.couponMoney = -conditon.yhqcoupons[i].couponMoney;
                        //有效期
                        conditon1.couponEndTime = conditon.yhqcoupons[i].couponEndTime.ToString("yyyy-MM-dd");
                        //营业点号
                        conditon1.storecode = devcode;
                        //收银员
                        conditon1.cashier = WXvipInfo.name;
                        conditon1.brief = "电子停车券核销";
                        ICrmBLL bll1 = new ICrmBLL();
                        ///优惠券
                        if (!bll1.UpdateVipCoupon(conditon1, out errMsg))
                        {
                            // A failure reverses everything recorded so far; coupons written off
                            // in earlier passes are restored because yhqstatus is set and they sit
                            // in the list as zflx 3 items.
                            CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                            AppInterfaceData.info = errMsg + "电子券核销失败，请稍后再试";
                            AppInterfaceData.apiStatus = 1;
                            return;
                        }
                        ///已核销的券记入明细，后续失败时冲正
                        parkJL.yhqstatus = 1;
                        WeChatParkJLitem ite = new WeChatParkJLitem();
                        ite.zflx = 3;
                        ite.fkje = conditon.yhqcoupons[i].couponMoney;
                        // dkbz keeps the coupon type as digits and couponEndTime its date as
                        // yyyy-MM-dd; CancelParkJL reads both back to restore the coupon.
                        ite.dkbz = conditon.yhqcoupons[i].couponType.ToString();
                        ite.couponEndTime = conditon.yhqcoupons[i].couponEndTime.ToString("yyyy-MM-dd");
                        parkJL.WeChatParkJLitem.Add(ite);
                    }
                }

                #endregion
                ///如果不需要再进行其他支付，则直接完成扣减
                if (conditon.fkje > 0)
                {
                    ///第三方停车支付
                    if (conditon.type == 1)
                    {
                        #region 第三方停车支付
                        // Type 1 sends the page to a third-party payment page whose app id and
                        // path ParkOtherPay carries. A type other than 1 or 3 runs neither block,
                        // so only the deductions and the header remain.
                        ParkOtherPay data = new ParkOtherPay();
                        data.appid = parkConfig.ParkOtherPayAppid;
                        data.path = parkConfig.ParkOtherPayPath;
                        data.note = "优惠券抵扣成功，即将跳转付款页面。。。";
                        if (parkConfig.ParkingType == "JHTY")//捷华停车
                        {
                            ///获取token
                            var param = new ParkBase
                            {
                                parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                                cid = parkConfig.ParkingHost,
                                usr = parkConfig.ParkingUser,
                                psw = parkConfig.ParkingPsw,
                            };
                            var par = ParkFactory.CreateInstance(param);
                            var par_res = new PaymentInfo();
                            var par_info = new JHTYParkInfoRes();
                            var par_or = new PayfinishInfo();
                            par_res.apiurl = parkConfig.ParkLoginUrl;
                            par_res.PlateNo = conditon.carNo;
                            par_res.businesserCode = parkConfig.ParkbusinesserCode;
                            par_res.ParkCode = parkConfig.ParkParkCode;
                            par_res.signKey = parkConfig.ParkSignKey;
                            // ReduceMoney is money in mode 0 and hours in mode 1: 2 point hours, 1
                            // shopping hour, no free hours and 1 coupon hour give 4.
                            par_res.PlateType = PlateType.ToString();
                            if (PlateType == 0)
                                par_res.ReduceMoney = conditon.jmje + conditon.pointje + coutponMoney + subPrice;
                            else
                                par_res.ReduceMoney = conditon.pointParkTime + conditon.shoppingParkTime + conditon.freeParkTime + coutponMoney;
                            // The discount is pushed to the platform only when something was
                            // deducted, and a failed login or sale reverses the CRM deductions.
                            if (par_res.ReduceMoney > 0)
                            {
                                var par_res_bool = par.LoginToken(par_res, out par_info, out rMsg);
                                par_res.token = par_info.token;
                                if (par_res_bool)
                                {
                                    par_res.apiurl = parkConfig.ParkingUrl;
                                    bool boolPar = par.parkingFeeSale(par_res, out rMsg);
                                    ///核销失败
                                    if (!boolPar)
                                    {
                                        CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                                        AppInterfaceData.info = errMsg + rMsg;
                                        AppInterfaceData.apiStatus = 1;
                                        return;
                                    }
                                }
                                else
                                {
                                    CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                                    AppInterfaceData.info = errMsg + rMsg;
                                    AppInterfaceData.apiStatus = 1;
                                    return;
                                }
                            }
                            // A second login and BillPay read the bill after the discount, giving
                            // the amount and order number the third-party page needs. If this
                            // BillPay fails, nothing is recorded here and processing goes on to
                            // the save below.
                            var param_3 = new PaymentInfo();
                            param_3.apiurl = parkConfig.ParkLoginUrl;
                            param_3.PlateNo = conditon.carNo;
                            param_3.businesserCode = parkConfig.ParkbusinesserCode;
                            param_3.ParkCode = parkConfig.ParkParkCode;
                            param_3.signKey = parkConfig.ParkSignKey;
                            var res_bool = par.LoginToken(param_3, out par_info, out rMsg);
                            param_3.token = par_info.token;
                            if (res_bool)
                            {
                                param_3.apiurl = parkConfig.ParkingUrl;
                                bool boolPar = par.BillPay(param_3, out par_or, out rMsg);
                                if (boolPar)
                                {
                                    parkJL.orderNo = par_or.orderNo;
                                    data.payAmount = par_or.totalFee;
                                    WeChatParkJLitem ite = new WeChatParkJLitem();
                                    ParkOtherPay_Param param1 = new ParkOtherPay_Param();
                                    param1.orderNo = parkJL.orderNo;
                                    // The platform's freeMinute and the order number are passed to
                                    // the third-party page; backpath is left empty.
                                    param1.freeMinute = par_or.freeMinute;
                                    param1.backpath = string.Empty;
                                    data.param = new ParkOtherPay_Param();
                                    data.param = param1;
                                    AppInterfaceData.data = data;
                                    // The cash part becomes a zflx 4 item with the page's fkje,
                                    // not the platform's payAmount; getPrakReduce counts such
                                    // items as PayAmount.
                                    ite.zflx = 4;
                                    ite.fkje = conditon.fkje;
                                    ite.dkbz = "第三方微信支付";
                                    parkJL.WeChatParkJLitem.Add(ite);
                                }
                            }
                            else
                            {
                                CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                                AppInterfaceData.info = errMsg + rMsg;
                                AppInterfaceData.apiStatus = 1;
                                return;
                            }
                        }
                        else
                        {
                            ///调用停车接口
                            var param = new ParkBase
                            {
                                parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                                accessKeyID = parkConfig.ParkingKey,
                                version = parkConfig.ParkingVer,
                                commKey = parkConfig.ParkingcommKey,
                                accesskeysecret = parkConfig.ParkingPsw,
                            };
                            // Every ParkingType other than JHTY, KETUO included, takes this branch
                            // with its access-key settings. The discount sent is saleMoney plus
                            // pointje as money, with DistType 3.
                            var par = ParkFactory.CreateInstance(param);
                            rMsg = string.Empty;
                            var par_info = new PaymentInfo();
                            par_info.apiurl = parkConfig.ParkingUrl;
                            par_info.PlateNo = conditon.carNo;
                            par_info.DistType = 3;//停车券类型 1.代金券 2.停车券 3.微信优惠券
                            par_info.ReduceMoney = conditon.saleMoney + conditon.pointje;
                            var par_res = par.parkingFeeSale(par_info, out rMsg);
                            if (par_res)
                            {
                                WeChatParkJLitem ite = new WeChatParkJLitem();
                                AppInterfaceData.data = "优惠券抵扣成功，即将跳转付款页面。。。";
                                ite.zflx = 4;
                                ite.fkje = conditon.fkje;
                                ite.dkbz = "第三方微信支付";
                                parkJL.WeChatParkJLitem.Add(ite);
                            }
                            else
                            {
                                CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                                AppInterfaceData.info = rMsg;
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.isVip = 2;
                                return;
                            }
                        }
                        CrmPubUtils.WriteErrorLog("WeChatServerSubmitParkPay 第三方支付:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\nparkJL.JYBH=" + parkJL.jybh.ToString() + "\r\n");
                        // The second save updates the header and inserts every recorded item,
                        // including the cash item. The guarded update then moves the order from 0
                        // to 1; any other affected count sets errMsg, which leads to the reversal
                        // at the end.
                        SaveParkJL(parkJL, parkJL.WeChatParkJLitem, out JYBH, out errMsg);
                        ///WX_PARKJL.状态有改为正在支付状态，在回调处修改
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        sb.Append("update WX_PARKJL set STATUS=1 where JYBH=").Append(JYBH);
                        sb.Append(" and STATUS=0 ");
                        cmd.CommandText = sb.ToString();
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            errMsg = "更新状态失败";
                        }
                        #endregion


                    }
                    ///真实优惠券价钱要算出来抵扣
                    if (conditon.type == 3)
                    {
                        ///微信支付获取appid,mchid,paysign,timestamp,noncestr，package，signType对应这微信的参数
                        string out_trade_no = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(vipid);
                        string str5 = string.Empty;
                        string schMsg = string.Empty;
                        string time_start = string.Empty;
                        string time_end = string.Empty;
                        //读配置
                        BravaLia.Crm.AppServer.WXZFConfig model = new BravaLia.Crm.AppServer.WXZFConfig();
                        int zfIdx = 0;
                        // The first configuration with this publicid is used. With no match the
                        // first entry is used, and an empty list makes the index access throw into
                        // the catch.
                        for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                        {
                            if (CrmAppServerPlatform.WXZFConfigs[i].publicid == publicid) { zfIdx = i; break; }
                        }
                        model.appId = CrmAppServerPlatform.WXZFConfigs[zfIdx].appId;
                        model.KEY = CrmAppServerPlatform.WXZFConfigs[zfIdx].KEY;
                        model.MCHID = CrmAppServerPlatform.WXZFConfigs[zfIdx].MCHID;
                        model.publicid = CrmAppServerPlatform.WXZFConfigs[zfIdx].publicid;
                        model.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[zfIdx].SSLCERT_PASSWORD;
                        model.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[zfIdx].SSLCERT_PATH;
                        model.WechatLimitPay = CrmAppServerPlatform.WXZFConfigs[zfIdx].WechatLimitPay;
                        model.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[zfIdx].WechatPayUrl;
                        model.BankType = CrmAppServerPlatform.WXZFConfigs[zfIdx].BankType;


                        PaymentLib.SchInfo schInfo = new PaymentLib.SchInfo();
                        PaymentLib.PayBaseInfo PayBaseInfos = new PaymentLib.PayBaseInfo();
                        SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
                        sPara.Add("Appid",model.appId);
                        sPara.Add("Sub_Appid", "");
                        sPara.Add("sub_mch_id", "");
                        sPara.Add("Trade_type", "JSAPI");
                        sPara.Add("UsedType", "MINIAPP");
                        PayBaseInfos.AppPram = sPara;
                        PayBaseInfos.MerId = model.MCHID;
                        PayBaseInfos.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                        PayBaseInfos.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                        // BankType must name a PaymentLib.BankType member exactly, or Enum.Parse
                        // throws ArgumentException into the catch.
                        PayBaseInfos.BankType = (PaymentLib.BankType)Enum.Parse(typeof(PaymentLib.BankType), model.BankType);
                        PayBaseInfos.FrontEndUrl = "https://www.weixin.qq.com/wxpay/pay.php";
                        PayBaseInfos.Sign = model.KEY;
                        PaymentLib.PayLib api = new PaymentLib.PayLib(PayBaseInfos);
                        SortedDictionary<string, string> param = new SortedDictionary<string, string>();
                        param.Add("transaction_id", "");
                        param.Add("out_trade_no", out_trade_no);
                        schInfo.AppPram = param;
                        schInfo.OrderNumber = out_trade_no;
                        // The order is first queried with the same out_trade_no and an empty
                        // transaction_id.
                        PaymentLib.CallBackInfo info = api.Sch(schInfo);
                        if (info.Type == PaymentLib.SuccessType.SUCCESS)
                        {
                            schMsg = string.Empty;
                        }
                        if (string.IsNullOrEmpty(schMsg))
                        {
                            PaymentLib.EwmInfo param1 = new PaymentLib.EwmInfo();
                            // The unified-order fields are added to the same dictionary used for
                            // the query. Keys compare case-sensitively, so Out_trade_no does not
                            // clash with out_trade_no already present; re-adding an identical key
                            // would throw.
                            param.Add("Body", "停车场支付");
                            param.Add("Nonce_str", PaymentLib.Wx.CommonUtil.CreateNoncestr(32));
                            param.Add("Out_trade_no", out_trade_no);
                            param.Add("Productid", "1");
                            param.Add("Spbill_create_ip", str5);
                            // Total_fee is fkje scaled by 100 and rounded, so 12.34 gives 1234;
                            // totalMoney below uses the same value.
                            param.Add("Total_fee", Convert.ToInt32(conditon.fkje * 100).ToString());
                            param.Add("Trade_type", "JSAPI");
                            param.Add("Openid", AppHtml5InterfaceData.openid);
                            param.Add("notify_url", model.WechatPayUrl + "/WeChatPayInformation.ashx");
                            param1.AppPram = param;
                            CallBackInfo ewmInfo = new PaymentLib.CallBackInfo();
                            ewmInfo.OrderNumber = out_trade_no;
                            // GetEwm returns a new CallBackInfo, so the OrderNumber set on the
                            // previous object does not carry over.
                            ewmInfo = api.GetEwm(param1);
                            // A non-null Msg is the library's failure text and ends the request
                            // with it.
                            if (ewmInfo.Msg != null)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = ewmInfo.Msg;
                                return;
                            }
                            string jsap = ewmInfo.CupReserved2;
                            orderSucccess.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(jsap);
                            orderSucccess.jsApi.appId = model.appId;
                            // The package value has the form prepay_id=..., so dropping its first
                            // 10 characters leaves the prepay id: prepay_id=wx123 gives wx123.
                            orderSucccess.prepayId = orderSucccess.jsApi.package.Remove(0, 10);
                            orderSucccess.code = out_trade_no;
                            // The window stored with the payment runs from now to four minutes
                            // later, both as yyyyMMddHHmmss.
                            time_start = DateTime.Now.ToString("yyyyMMddHHmmss");
                            DateTime datdd = DateTime.Now;
                            datdd = datdd.AddMinutes(4);
                            time_end = datdd.ToString("yyyyMMddHHmmss");
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = orderSucccess;
                        }
                        // The payment record carries out_trade_no, the member, the amount in the
                        // same scaled units as Total_fee, the time window and the prepay id, with
                        // rePay 1 and billType 2.
                        ConformPay conformPay1 = new ConformPay();
                        conformPay1.billId = 0;
                        conformPay1.billType = 2;
                        conformPay1.code = orderSucccess.code;
                        conformPay1.openId = AppHtml5InterfaceData.openid;
                        conformPay1.unionId = Openid;
                        conformPay1.vipId = vipid;
                        conformPay1.publicId = publicid;
                        conformPay1.serverTime = timeStart;
                        conformPay1.timeEnd = time_end;
                        conformPay1.timeStart = time_start;
                        conformPay1.totalMoney = Convert.ToInt32(conditon.fkje * 100);
                        conformPay1.vipType = vipType;
                        conformPay1.cardCode = cardcode;
                        conformPay1.rePay = 1;
                        conformPay1.prepayId = orderSucccess.prepayId;
                        // AppInterfaceData is an out argument, so the reply built above is
                        // replaced; the next statement puts orderSucccess back as data.
                        PromProc.ProSetPayInformation(out AppInterfaceData, conformPay1, cmd);
                        AppInterfaceData.data = orderSucccess;
                        // The cash item keeps out_trade_no in DKBZ so WeChatGetOrder can map the
                        // WeChat Pay order back to this parking order.
                        WeChatParkJLitem ite = new WeChatParkJLitem();
                        ite.zflx = 4;
                        ite.fkje = conditon.fkje;
                        ite.dkbz = out_trade_no;
                        parkJL.WeChatParkJLitem.Add(ite);
                        CrmPubUtils.WriteErrorLog("WeChatServerSubmitParkPay:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\nparkJL.JYBH=" + parkJL.jybh.ToString() + "\r\n");
                        // This save updates the header and inserts the items; the header status
                        // stays at 0 on this path.
                        SaveParkJL(parkJL, parkJL.WeChatParkJLitem, out JYBH, out errMsg);
                    }
                }
                else
                {
                    bool boolCH = false;
                    string msg = string.Empty;
                    // Nothing is left to pay, so the platform is told the bill is settled. For
                    // platform types other than JHTY and KETUO boolCH stays false, which leads to
                    // status 2 and the busy message below.
                    ParkOut par_res = new ParkOut();
                    if (parkConfig.ParkingType == "JHTY")//捷华停车
                    {
                        ///获取token
                        var param = new ParkBase
                        {
                            parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                            cid = parkConfig.ParkingHost,
                            usr = parkConfig.ParkingUser,
                            psw = parkConfig.ParkingPsw,
                        };
                        var par = ParkFactory.CreateInstance(param);
                        var par_res1 = new PaymentInfo();
                        var par_info = new JHTYParkInfoRes();
                        var par_or = new PayNoteRes();
                        var par_or1 = new PayNoteReqBody();
                        par_res1.apiurl = parkConfig.ParkLoginUrl;
                        var par_res_bool = par.LoginToken(par_res1, out par_info, out rMsg);
                        // For JHTY, PayNote settles by order number, and its Status becomes
                        // resCode, where 0 counts as success below.
                        getVipParkingReduceOut.token = par_info.token;
                        if (par_res_bool)
                        {
                            par_or1.signKey = parkConfig.ParkSignKey;
                            par_or1.token = getVipParkingReduceOut.token;
                            par_or1.apiurl = parkConfig.ParkingUrl;
                            par_or1.OrderID = parkJL.orderNo;
                            boolCH = par.PayNote(par_or1, out par_or, out rMsg);
                            par_res.resCode = par_or.Status;
                            par_res.resMsg = par_or.Message;
                        }
                    }
                    else if (parkConfig.ParkingType == "KETUO")
                    {
                        var param = new ParkBase
                        {
                            parkType = (ParkType)Enum.Parse(typeof(ParkType), parkConfig.ParkingType),
                            appid = parkConfig.ParkingKey,
                            appSecret = parkConfig.ParkingPsw,
                        };
                        var par = ParkFactory.CreateInstance(param);
                        var param1 = new PaymentInfo();
                        var param2 = new PayfinishInfo();
                        List<PayNotefreeDetail> freeDetails = new List<PayNotefreeDetail>();
                        string couponnList = string.Empty;
                        int ReduceTime = 0;
                        double ReduceMoney = 0;
                        double PayAmount = 0;
                        // For KETUO the recorded items become the relief list, the reduction
                        // totals and the cash total, and BillPay receives them with the full fee.
                        getPrakReduce(parkJL, parkConfig.ParkPlateType, out PayAmount, out ReduceTime, out ReduceMoney, out freeDetails);
                        param1.apiurl = parkConfig.ParkLoginUrl;
                        param1.ParkCode = parkConfig.ParkParkCode;
                        param1.signKey = parkConfig.ParkSignKey;
                        param1.OrderId = parkJL.orderNo;
                        param1.apiurl = parkConfig.ParkingUrl;
                        // Json.NET serializes the relief list into the text the platform receives.
                        param1.couponList = JsonConvert.SerializeObject(freeDetails);
                        param1.ReduceTime = ReduceTime;
                        param1.ReduceMoney = ReduceMoney;
                        param1.PayAmount = PayAmount;
                        param1.Amount = parkJL.tcje;
                        boolCH = par.BillPay(param1, out param2, out rMsg);
                        par_res.resCode = param2.retCode;
                        par_res.resMsg = param2.Message;
                    }
                    //部分支付金额为0时直接完成支付
                    SaveParkJL(parkJL, parkJL.WeChatParkJLitem, out JYBH, out errMsg);
                    // The save just above runs before the platform result is judged, so the items
                    // are stored even when settlement failed.
                    if (boolCH)
                    {
                        // On success the order moves from 0 to 1 only if it is still at 0. On a
                        // platform refusal or a failed call it goes to 2, which SelectJYHB treats
                        // as unfinished, and errMsg triggers the reversal below.
                        if (par_res.resCode == 0)
                        {
                            ///WX_PARKJL.状态有改为正在支付状态，在三方支付完成后修改
                            sb.Length = 0;
                            cmd.Parameters.Clear();
                            sb.Append("update WX_PARKJL set STATUS=1 where JYBH=").Append(JYBH);
                            sb.Append(" and STATUS=0 ");
                            cmd.CommandText = sb.ToString();
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                errMsg = "更新状态失败 set STATUS=1";
                            }
                        }
                        else
                        {
                            sb.Length = 0;
                            cmd.Parameters.Clear();
                            sb.Append("update WX_PARKJL set STATUS=2  where JYBH=").Append(JYBH);
                            cmd.CommandText = sb.ToString();
                            cmd.ExecuteNonQuery();
                            errMsg = "更新状态失败 SET STATUS=3" + par_res.resMsg;
                        }
                    }
                    else
                    {
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        sb.Append("update WX_PARKJL set STATUS=2 where JYBH=").Append(JYBH);
                        cmd.CommandText = sb.ToString();
                        cmd.ExecuteNonQuery();
                        errMsg = "停车场服务器繁忙,请稍后再试";
                    }

                }

                //停车场冲正状态确定
                if (!string.IsNullOrEmpty(errMsg) && vipid > 0)
                {
                    // Any error collected after the deductions reverses them for members, using
                    // the full item list and status flags; non-members fall through to the check
                    // after finally.
                    CancelParkJL(parkJL, parkJL.WeChatParkJLitem, WXvipInfo.name, AppHtml5InterfaceData.timestamp, out rMsg);
                    AppInterfaceData.info = errMsg + rMsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    rMsg0 = errMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    rMsg0 = errMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerSubmitParkPay:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // With an error this is reached only for non-members, since members return from the
            // reversal above; the reply then gets apiStatus 1 and the text is logged.
            if (errMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errMsg;
                CrmPubUtils.WriteErrorLog("WeChatServerSubmitParkPay:" + "unionid=" + AppHtml5InterfaceData.openid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
            }
        }

        /// <summary>
        /// 微信支付订单查询
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatCheckOrderPay(out CrmAppInterface AppInterfaceData, WeChatPayReturncondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Asks WeChat Pay whether the order whose out_trade_no is condition.code was paid,
            // using the payment settings of the caller's public account. With no matching account
            // Pinfo keeps the values a new WXZFConfig starts with. data becomes SUCCESS only when
            // GetPayResult accepts the reply; failures set apiStatus 1 and go to ShortMessageLog
            // through WriteErrorLog.
            string errMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = ConvertDateTimeInt(DateTime.Now);

            string rMsg0 = string.Empty;
            try
            {

                BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig Pinfo = new BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig();
                for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                {
                    if (AppHtml5InterfaceData.publicid == CrmAppServerPlatform.WXZFConfigs[i].publicid)
                    {
                        Pinfo.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                        Pinfo.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                        Pinfo.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                        Pinfo.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                        Pinfo.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                        Pinfo.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                        Pinfo.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                        break;
                    }
                }
                BravaLia.Crm.WeChatPay.WxPayData inputObj = new BravaLia.Crm.WeChatPay.WxPayData();
                inputObj.SetValue("out_trade_no", condition.code);
                BravaLia.Crm.WeChatPay.WxPayData result = new BravaLia.Crm.WeChatPay.WxPayData();
                result = BravaLia.Crm.WeChatPay.WxPayApi.OrderQuery(inputObj, Pinfo, 6);
                string url = string.Empty;
                if (!BravaLia.Crm.WeChatPay.WeChatPayApi.GetPayResult(out errMsg, result, Pinfo, ref url))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    WriteErrorLog("WeChatCheckOrder:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                    return;
                }
                AppInterfaceData.data = "SUCCESS";
            }
            catch (Exception e)
            {
                errMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errMsg;
                rMsg0 = errMsg + " " + e.Message;
                WriteErrorLog("WeChatCheckOrder:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + rMsg0 + "\r\n");
                return;
            }
            // If GetPayResult accepted the reply but left text in errMsg, the reply keeps data
            // SUCCESS and also gets apiStatus 1 with that text.
            if (errMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errMsg;
            }
        }



        /// <summary>
        /// Maps a WeChat Pay merchant order number back to a parking order: the zflx 4 item holds
        /// that number in DKBZ, and the join returns the order's JYBH, fee, member, plate and
        /// platform order number. Works on the caller's open command. freeTime always comes back as
        /// 0. Returns true only when a row with a positive JYBH was found.
        /// </summary>
        public static bool WeChatGetOrder(out string order, string code, out string msg, out int jybh, out double je, out int vipId, out double freeTime, out string carNo, DbCommand cmd)
        {
            msg = string.Empty;
            order = string.Empty;
            carNo = string.Empty;
            freeTime = 0;
            jybh = 0;
            je = 0;
            vipId = 0;
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Length = 0;
                // DKBZ is bound as a parameter, and ZFLX 4 limits the match to cash items; only
                // the first matching row is read.
                cmd.Parameters.Clear();
                sb.Append("select L.JYBH,I.DKBZ,L.TCJE,L.HYID,L.CPH,L.ORDERNO from  WX_PARKJL L,WX_PARKJLITEM I ");
                sb.Append(" where L.JYBH=I.JYBH AND I.ZFLX=4 AND DKBZ=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "DKBZ"));
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "DKBZ", code ?? string.Empty);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    jybh = DbUtils.GetInt(reader, 0);
                    order = DbUtils.GetString(reader, 5);
                    je = DbUtils.GetDouble(reader, 2);
                    vipId = DbUtils.GetInt(reader, 3);
                    carNo = DbUtils.GetString(reader, 4);
                }
                reader.Close();
                if (jybh <= 0)
                {
                    msg = "订单无对应停车记录";
                }
            }
            catch (Exception e)
            {
                // msg starts empty, so it ends as a space followed by the exception message.
                msg = msg + " " + e.Message;
            }

            return msg.Length == 0;
        }

        /// <summary>
        /// 冲正事务
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="jlbh"></param>
        /// <param name="cmd"></param>
        /// <param name="unionId"></param>
        /// <returns></returns>
        public static bool WeChatBackPointAndCouponCancle(out string msg, int jlbh, DbCommand cmd,string unionId)
        {
            // Reverses the card-type and spending reliefs of one order inside a transaction, after
            // checking that the order belongs to unionId. Every statement must touch exactly one
            // row; otherwise everything rolls back and msg says why. The caller supplies cmd on an
            // open connection. The order's status becomes 3 only when both reversals succeed.
            msg = string.Empty;
            msg = string.Empty;
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            // The database clock defines today, so only the daily records dated on the server's
            // current day are touched.
            DateTime dbTime = DbUtils.GetDbServerTime(cmd);
            int hyId = 0, cardtypeId = 0;
            #region 判断参数正确性
            sb.Length = 0;
            cmd.Parameters.Clear();
            // Both JYBH and UNIONID must match; with no such row msg is set and no transaction
            // starts.
            sb.Append("select HYID,HYKTYPE from WX_PARKJL where JYBH=").Append(jlbh);
            sb.Append(" and UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
            cmd.CommandText = sb.ToString();
            DbUtils.AddStrInputParameterAndValue(cmd, 200, "UNIONID", unionId ?? string.Empty);
            WriteErrorLog("WeChatBackPointAndCouponCancle:" + "unionid=" + unionId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "ccccccccc"+sb.ToString() + "\r\n");
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {

                hyId = DbUtils.GetInt(reader, 0);
                cardtypeId = DbUtils.GetInt(reader, 1);
            }
            else
            {
                msg = "当前单号查询不到";
            }
            reader.Close();
            #endregion 判断参数正确性
            if (msg.Length == 0)
            {
                #region 插入数据
                //开启会话
                DbTransaction trans = cmd.Connection.BeginTransaction();
                // The command must be enlisted before further statements run on it; providers such
                // as SqlClient reject commands on a connection that has a pending local
                // transaction otherwise.
                cmd.Transaction = trans;
                try
                {

                    //更新卡类型当日扣减记录表中扣减时长
                    int GZID = 0;
                    int DKSC = 0;
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    sb.Append("select GZBH,DKSC from WX_PARKJLITEM where JYBH=").Append(jlbh);
                    // The JYLX 0 item supplies the rule number and the amount to give back to the
                    // card-type record.
                    sb.Append(" and JYLX=0");
                    cmd.CommandText = sb.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        GZID = DbUtils.GetInt(reader, 0);
                        DKSC = DbUtils.GetInt(reader, 1);
                    }
                    reader.Close();
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    // YJMSJ drops by DKSC only if it stays at 0 or above, on today's row: YJMSJ 5
                    // with DKSC 2 leaves 3, while YJMSJ 1 matches no row and fails the reversal.
                    // Without a JYLX 0 item both numbers stay 0, and the update must still hit
                    // exactly one row for rule 0.
                    sb.Append(" update WX_PARK_KLXJL set YJMSJ=YJMSJ-").Append(DKSC).Append(" where HYID=").Append(hyId);
                    sb.Append(" and GZID=").Append(GZID);
                    sb.Append(" and HYKTYPE=").Append(cardtypeId);
                    sb.Append(" and YJMSJ-").Append(DKSC).Append(">=0");
                    // DJSJ is compared with the eight date digits of the server day here, while
                    // the spending table below is compared with a parameter holding that date at
                    // midnight.
                    sb.Append(" and DJSJ=").Append(dbTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sb.ToString();
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        msg = "冲正更新卡类型减免失败";
                    }
                    //更新卡类型当日扣减记录
                    int csh = 0, khDkSc = 0;
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    sb.Append("select GZBH,DKSC from WX_PARKJLITEM where JYBH=").Append(jlbh);
                    sb.Append(" and JYLX=1");
                    cmd.CommandText = sb.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        csh = DbUtils.GetInt(reader, 0);
                        khDkSc = DbUtils.GetInt(reader, 1);
                    }
                    reader.Close();
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    // The spending relief is undone by deleting today's WX_PARK_XFDKJL row for the
                    // member and the JYLX 1 item's rule; exactly one row must go.
                    sb.Append("delete from WX_PARK_XFDKJL ").Append(" where HYID=").Append(hyId);
                    sb.Append(" and GZID=").Append(csh);
                    sb.Append("  and DJSJ=");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "DJSJ", "");
                    cmd.CommandText = sb.ToString();
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime.Date);
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        msg = "冲正更新消费减免失败";
                    }
                    // The status change runs only if both reversals succeeded, and it too requires
                    // the UNIONID to match.
                    if (msg.Length == 0)
                    {
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        sb.Append("update WX_PARKJL set STATUS=3 where JYBH=").Append(jlbh);
                        sb.Append(" and UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                        cmd.CommandText = sb.ToString();
                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "UNIONID", unionId ?? string.Empty);
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            msg += "WX_PARKJL表更新失败";
                        }
                    }
                    // A failure anywhere rolls back every statement in the transaction, so the two
                    // reversals and the status change stand or fall together.
                    if (msg.Length > 0)
                    {
                        trans.Rollback();
                        msg = msg + "冲正更新失败";
                    }
                    else
                    {
                        trans.Commit();
                    }
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    msg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        msg = msg + " " + e.Message;
                    }
                    else
                    {
                        msg = msg + " " + e.Message + " " + cmd.CommandText;
                    }
                    WriteErrorLog("WeChatBackPointAndCouponCancle:" + "unionid=" + unionId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    // msg is never empty here, so this returns false after the rollback.
                    return msg.Length == 0;
                }
                #endregion 插入数据
            }
            return msg.Length == 0;
        }


        /// <summary>
        /// 冲正事务
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="jlbh"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static bool WeChatBackPointAndCoupon(out string msg, int jlbh, DbCommand cmd)
        {
            // Performs the same two reversals as WeChatBackPointAndCouponCancle, but without the
            // unionId check, without its own transaction and without changing the order status. A
            // step whose duration reads as 0 is skipped, so an order without those items succeeds.
            // Each remaining statement must touch exactly one row, and a later step's message
            // replaces an earlier one. A caller wanting all-or-nothing must wrap the call in its
            // own transaction.
            msg = string.Empty;
            msg = string.Empty;
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            DateTime dbTime = DbUtils.GetDbServerTime(cmd);
            int hyId = 0, cardtypeId = 0;
            #region 判断参数正确性
            sb.Length = 0;
            cmd.Parameters.Clear();
            sb.Append("select HYID,HYKTYPE from WX_PARKJL where JYBH=").Append(jlbh);
            cmd.CommandText = sb.ToString();
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {

                hyId = DbUtils.GetInt(reader, 0);
                cardtypeId = DbUtils.GetInt(reader, 1);
            }
            else
            {
                msg = "当前单号查询不到";
            }
            reader.Close();
            #endregion 判断参数正确性
            if (msg.Length == 0)
            {
                //更新卡类型当日扣减记录表中扣减时长
                int GZID = 0;
                int DKSC = 0;
                sb.Length = 0;
                cmd.Parameters.Clear();
                sb.Append("select GZBH,DKSC from WX_PARKJLITEM where JYBH=").Append(jlbh);
                sb.Append(" and JYLX=0");
                cmd.CommandText = sb.ToString();
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    GZID = DbUtils.GetInt(reader, 0);
                    DKSC = DbUtils.GetInt(reader, 1);
                }
                reader.Close();
                // Skipped when DKSC is 0, which covers orders without a JYLX 0 item.
                if (DKSC > 0)
                {
                    sb.Length = 0;
                    cmd.Parameters.Clear();
                    sb.Append(" update WX_PARK_KLXJL set YJMSJ=YJMSJ-").Append(DKSC).Append(" where HYID=").Append(hyId);
                    sb.Append(" and GZID=").Append(GZID);
                    sb.Append(" and HYKTYPE=").Append(cardtypeId);
                    sb.Append(" and YJMSJ-").Append(DKSC).Append(">=0");
                    sb.Append(" and DJSJ=").Append(dbTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sb.ToString();
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        msg = "冲正更新卡类型减免失败";
                    }
                }

                //更新卡类型当日扣减记录
                int csh = 0, khDkSc = 0;
                sb.Length = 0;
                cmd.Parameters.Clear();
                sb.Append("select GZBH,DKSC from WX_PARKJLITEM where JYBH=").Append(jlbh);
                sb.Append(" and JYLX=1");
                cmd.CommandText = sb.ToString();
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    csh = DbUtils.GetInt(reader, 0);
                    khDkSc = DbUtils.GetInt(reader, 1);
                }
                reader.Close();
                sb.Length = 0;
                cmd.Parameters.Clear();
                // Same rule for the spending relief: the delete runs only when the JYLX 1 item
                // took time.
                if (khDkSc > 0)
                {
                    sb.Append("delete from WX_PARK_XFDKJL ").Append(" where HYID=").Append(hyId);
                    sb.Append(" and GZID=").Append(csh);
                    sb.Append("  and DJSJ=");
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "DJSJ", "");
                    cmd.CommandText = sb.ToString();
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime.Date);
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        msg = "冲正更新消费减免失败";
                    }
                }

            }
            return msg.Length == 0;
        }
        /// <summary>
        /// 设置停车微信支付数据
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="conditon">消费条件</param>
        /// <param name="cmd">数据库操作对象</param>
        /// <returns>成功返回true，失败返回false</returns>
        public static bool ProSetPayInformation1(out string msg, ConformPay conditon, DbCommand cmd)
        {
            // Keeps WX_PAYJL and WX_PAYJL_TM in step, chosen by rePay: 1 inserts into both, 2
            // marks a pending row refunded and deletes the WX_PAYJL_TM row, 3 marks it finished
            // and deletes that row, 4 deletes only the WX_PAYJL_TM row. Any other value does
            // nothing and returns true. Updates need STATUS 0 and exactly one affected row. The
            // first failure returns false and leaves earlier statements in place.
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            /*
             * 如果领用界面生成订单失败记录未支付订单表，需要删掉表中数据
             */
            if (conditon.rePay == 2)
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append(" update WX_PAYJL set");
                sb.Append(" STATUS=2,REFUND=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "REFUND"));
                sb.Append(" ,REFUNDTIME=");
                // The parameter name REFOUNDTIME matches the one bound below; the column it fills
                // is REFUNDTIME.
                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "REFOUNDTIME", "");
                sb.Append(" where CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sb.Append(" and STATUS=0");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "REFUND", Convert.ToString(conditon.reFund) ?? string.Empty);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", conditon.serverTime);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                // Only a row still at STATUS 0 with this CODE and OPENID is refunded; zero or
                // several rows fail the call before the WX_PAYJL_TM row is touched.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    msg = "未存券情况退款失败";
                    return msg.Length == 0;
                }
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("delete from WX_PAYJL_TM where CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                if (cmd.ExecuteNonQuery() != 1)
                {
                    msg = "未存券情况退款失败";
                    return msg.Length == 0;
                }
            }
            else if (conditon.rePay == 1)
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                // New payments start at STATUS 0, the state the refund and finish branches
                // require; JE takes totalMoney and CLLX the bill type.
                sb.Append(" insert into WX_PAYJL(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,STATUS,CLLX,TIME_START,TIME_END,PREPAYID)");
                sb.Append(" values(");
                sb.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(",").Append(conditon.vipId);
                sb.Append(",").Append(conditon.vipType);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "HYK_NO", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "UNIONID", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "OPENID", "");
                sb.Append(",").Append(conditon.publicId);
                sb.Append(",").Append(conditon.billId);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");
                sb.Append(",").Append(conditon.totalMoney);
                sb.Append(",0");
                sb.Append(",").Append(conditon.billType);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "TIME_START", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "TIME_END", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "PREPAYID", "");
                sb.Append(")");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "HYK_NO", conditon.cardCode ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "UNIONID", conditon.unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", conditon.serverTime);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "TIME_START", conditon.timeStart ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "TIME_END", conditon.timeEnd ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "PREPAYID", conditon.prepayId ?? string.Empty);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                sb.Length = 0;
                // This row repeats the key fields without status, public id or time window;
                // branches 2, 3 and 4 delete it by CODE and OPENID.
                sb.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                sb.Append(" values(");
                sb.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(",").Append(conditon.vipId);
                sb.Append(",").Append(conditon.vipType);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "HYK_NO", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "UNIONID", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "OPENID", "");
                sb.Append(",").Append(conditon.billId);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");
                sb.Append(",").Append(conditon.totalMoney);
                sb.Append(",").Append(conditon.billType);
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "PREPAYID", "");
                sb.Append(")");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "HYK_NO", conditon.cardCode ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "UNIONID", conditon.unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", conditon.serverTime);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "PREPAYID", conditon.prepayId ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
            else if (conditon.rePay == 3)
            {
                //WX_PAYJL--jlbh,code,出卡人OPAENID,已完成
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append(" update WX_PAYJL set");
                // STATUS 3 marks the payment finished, and only a row still at 0 qualifies.
                sb.Append(" STATUS=3");
                sb.Append(" where CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sb.Append(" and STATUS=0");
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                if (cmd.ExecuteNonQuery() != 1)
                {
                    msg = "未支付订单，修改状态异常";
                    return msg.Length == 0;
                }
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("delete from WX_PAYJL_TM where CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                if (cmd.ExecuteNonQuery() != 1)
                {
                    msg = "未支付订单，修改状态异常";
                    return msg.Length == 0;
                }
            }
            else if (conditon.rePay == 4)
            {
                cmd.Parameters.Clear();
                sb.Length = 0;
                // Branch 4 leaves WX_PAYJL as it is and removes only the WX_PAYJL_TM row.
                sb.Append("delete from WX_PAYJL_TM where CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sb.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                cmd.CommandText = sb.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", conditon.code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "OPENID", conditon.openId ?? string.Empty);
                if (cmd.ExecuteNonQuery() != 1)
                {
                    msg = "未支付订单，修改状态异常";
                    return msg.Length == 0;
                }
            }
            return msg.Length == 0;
        }


        /// <summary>
        /// Sets the status of one parking order on the caller's command and returns true only when
        /// exactly one row changed, so an unknown JYBH returns false with the fixed message.
        /// </summary>
        public static bool WeChatSubmitSql(out string msg, int jybh, int status, DbCommand cmd)
        {
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            cmd.Parameters.Clear();
            sb.Append("update WX_PARKJL set STATUS=").Append(status).Append(" where JYBH=").Append(jybh);
            cmd.CommandText = sb.ToString();
            if (cmd.ExecuteNonQuery() != 1)
            {
                msg = "更新失败";
            }
            return msg.Length == 0;
        }
        #endregion 停车场支付报文

    }
}
