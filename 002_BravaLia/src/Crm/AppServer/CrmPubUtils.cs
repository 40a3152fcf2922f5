/*
 * Shared helpers for the CRM app server: logging, request signatures, per-account and per-store
 * lookups, card expiry, image links, text helpers and SMS sending. Database lookups take a
 * caller-owned open DbCommand. They clear its parameters before and after the query and log the
 * SQL text before running it, so the caller can reuse the same command. Get_HYK_YXQ instead opens
 * and closes its own connection. Settings come from CrmAppServerPlatform (Config, PubData,
 * ImageConfig, NoteConfig), and signatures depend on the WXAPPSECRET app setting.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using BravaLia.Pub;
using NoteLib;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 公共工具：日志、请求签名、门店与公众号设置、图片地址、短信。
    /// </summary>
    public class CrmPubUtils
    {
        /// <summary>
        /// 错误类型（返回给前端的失败码）
        /// </summary>
        public enum ErrType
        {
            Success = 0,
            Failed = 1
        }

        /// <summary>
        /// 账户变动记录的处理类型（HYK_JFBDJLMX.CLLX）；券账户变动的处理类型为 1。
        /// </summary>
        public static class crmType
        {
            /// <summary>
            /// These values are written to CLLX; pointChangeNames below maps 2 and 3 to their
            /// display names.
            /// </summary>
            public const int JFBDD = 2;      //积分变动单
            public const int JFFLZX_CZ = 3;  //积分返利执行-冲正
        }

        /// <summary>
        /// 是否需要充值记录：1 需要
        /// </summary>
        public const int IsNeedDepositRecord_1 = 1;

        /// <summary>
        /// 系统 DES 密钥（卡磁道、二维码、券余额校验）
        /// </summary>
        public static byte[] DesKey
        {
            // This is the same key CrmEnCryptUtils.EncCDNR uses, so values encrypted through
            // either class match.
            get { return CrmAppServerPlatform.PubData.DesKey; }
        }

        #region 日志
        /// <summary>
        /// SQL text goes to the DataSQL log and failures to the Error log.
        /// </summary>
        public static void WriteDataSQLLog(string logText)
        {
            Log_DataSQL.Info("DataSQL", "WriteDataSQLLog", logText);
        }

        public static void WriteErrorLog(string logText)
        {
            Log_Error.Error("Error", "WriteErrorLog", logText);
        }
        #endregion

        #region 签名
        /// <summary>
        /// 网页请求（WXHandler）签名：MD5(WXAPPSECRET + timestamp)，UTF-8，十六进制大写（BaseUtil.MD5Encrypt2）。
        /// </summary>
        private static string SignOf(int timestamp)
        {
            // A missing WXAPPSECRET setting is treated as empty. For example, secret "s" with
            // timestamp 100 hashes the string "s100".
            string secret = System.Configuration.ConfigurationManager.AppSettings["WXAPPSECRET"] ?? string.Empty;
            return BaseUtil.MD5Encrypt2(secret + timestamp.ToString());
        }

        /// <summary>
        /// 按请求信封计算签名，调用方与信封中的 sign 比较。
        /// </summary>
        public static string GetSign(object data, AppHtml5Interface html5)
        {
            // Only the envelope timestamp enters the signature; a null envelope signs timestamp 0.
            return SignOf(html5 == null ? 0 : html5.timestamp);
        }

        /// <summary>
        /// 校验网页请求签名；失败时 errMsg 写明原因。
        /// </summary>
        public static bool CheckSign(object data, int timestamp, string sign, out string errMsg)
        {
            errMsg = string.Empty;
            // Checks run in order and stop at the first failure: missing data, then missing sign,
            // then a signature mismatch. The comparison ignores case, so lowercase hex is
            // accepted.
            if (data == null)
                errMsg = "非法请求：缺少必要参数data";
            else if (string.IsNullOrEmpty(sign))
                errMsg = "非法请求：缺少签名sign";
            else if (!sign.Equals(SignOf(timestamp), StringComparison.OrdinalIgnoreCase))
                errMsg = "数字签名失败";
            // An empty errMsg is the success signal.
            return errMsg.Length == 0;
        }

        /// <summary>
        /// 平台接口（WeChatInterface）校验码：MD5(secret + 请求体 + secret)，UTF-8，十六进制大写；
        /// 与本程序调用 TELVOTIX 平台时的 verifycode 同一算法（BaseUtil.MakeSign）。
        /// </summary>
        public static string GetVerifyCode(string body, string appSecret)
        {
            return BaseUtil.MakeSign(body, appSecret).ToUpper();
        }
        #endregion

        #region 时间
        public static int ConvertDateTimeInt(DateTime time)
        {
            return CrmEnCryptUtils.ConvertDateTimeInt(time);
        }
        #endregion

        #region 设置
        /// <summary>
        /// 取微信平台设置（程序的 CRM 配置）
        /// </summary>
        public static CrmConfig GetWechatBfconfig(DbCommand cmd)
        {
            return CrmAppServerPlatform.Config;
        }

        /// <summary>
        /// Reads one column of WX_PUBLIC for the account. It returns null when no row exists or the
        /// column is NULL, and each Get* caller below turns that null into its own default. column
        /// is placed into the SQL text directly, and only the fixed names used in this class are
        /// passed.
        /// </summary>
        private static object GetPublicValue(DbCommand cmd, string column, int publicid)
        {
            object value = null;
            // Clearing first drops parameters left on the shared command by earlier statements.
            // Clearing again afterwards hands the command back empty.
            cmd.Parameters.Clear();
            cmd.CommandText = "select " + column + " from WX_PUBLIC where PUBLICID=" + DbUtils.SpellSqlParameter(cmd.Connection, "PUBLICID");
            WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", publicid);
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read() && !dr.IsDBNull(0))
                    value = dr.GetValue(0);
            }
            cmd.Parameters.Clear();
            return value;
        }

        /// <summary>
        /// 公众号开卡卡类型（WX_PUBLIC.OPEN_HYKTYPE），未设置时取默认卡种
        /// </summary>
        public static int GetOpenCardType(DbCommand cmd, int publicid)
        {
            object v = GetPublicValue(cmd, "OPEN_HYKTYPE", publicid);
            // Falls back to Config.CardTypeId when OPEN_HYKTYPE is unset. A stored value that is
            // not an integer makes Convert.ToInt32 throw.
            return v == null ? CrmAppServerPlatform.Config.CardTypeId : Convert.ToInt32(v);
        }

        /// <summary>
        /// 开卡发行单位（WX_PUBLIC.FXDWID），未设置时为空串
        /// </summary>
        public static string GetOpenCardCompony(DbCommand cmd, int publicid)
        {
            object v = GetPublicValue(cmd, "FXDWID", publicid);
            return v == null ? string.Empty : Convert.ToString(v);
        }

        /// <summary>
        /// 发卡门店编号（WX_PUBLIC.BGDDDM）
        /// </summary>
        public static string GetOpenCardLocation(DbCommand cmd, int publicid)
        {
            object v = GetPublicValue(cmd, "BGDDDM", publicid);
            return v == null ? string.Empty : Convert.ToString(v);
        }

        /// <summary>
        /// 开卡码（会员卡号）前缀（WX_PUBLIC.OPEN_KHQZ）
        /// </summary>
        public static string GetOpenCardLeadingCode(DbCommand cmd, int publicid)
        {
            object v = GetPublicValue(cmd, "OPEN_KHQZ", publicid);
            return v == null ? string.Empty : Convert.ToString(v);
        }

        /// <summary>
        /// 编码券是否显示券号（WX_PUBLIC.BJ_SHOWNUMBER：1 显示，0 不显示）
        /// </summary>
        public static int GetIsShowNumber(DbCommand cmd, int publicid)
        {
            object v = GetPublicValue(cmd, "BJ_SHOWNUMBER", publicid);
            // An unset value counts as 0, meaning numbers are hidden.
            return v == null ? 0 : Convert.ToInt32(v);
        }

        /// <summary>
        /// Works like GetPublicValue but reads WX_MDDY by store id. No row yields an empty string,
        /// and the value is read through DbUtils.GetString using Config.DbCharSetIsNotChinese.
        /// </summary>
        private static string GetStoreValue(DbCommand cmd, string column, int storeId)
        {
            string value = string.Empty;
            cmd.Parameters.Clear();
            cmd.CommandText = "select " + column + " from WX_MDDY where MDID=" + DbUtils.SpellSqlParameter(cmd.Connection, "MDID");
            WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddIntInputParameterAndValue(cmd, "MDID", storeId);
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read())
                    value = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
            }
            cmd.Parameters.Clear();
            return value;
        }

        /// <summary>
        /// 门店代码
        /// </summary>
        public static string GetMDDM(DbCommand cmd, int storeId)
        {
            return GetStoreValue(cmd, "MDDM", storeId);
        }

        /// <summary>
        /// 门店名称
        /// </summary>
        public static string GetMDMC(DbCommand cmd, int storeId)
        {
            return GetStoreValue(cmd, "MDMC", storeId);
        }

        /// <summary>
        /// 会员的默认门店：WX_UNION.MDID，没有时取配置门店。
        /// </summary>
        public static int GetDefaultStore(DbCommand cmd, int publicid, string unionid, DbConnection conn)
        {
            // -1 marks "not found". Any value not above zero, including the -1 the SQL
            // null-replacement gives for a NULL MDID, falls back to Config.storeId.
            int storeId = -1;
            // Without a unionid no query runs and the configured store is used.
            if (!string.IsNullOrEmpty(unionid))
            {
                cmd.Parameters.Clear();
                // The null-replacement function name is chosen from the database system reported
                // by conn.
                cmd.CommandText = "select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(MDID,-1) from WX_UNION where UNIONID="
                    + DbUtils.SpellSqlParameter(conn, "UNIONID") + " and PUBLICID=" + DbUtils.SpellSqlParameter(conn, "PUBLICID");
                WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", publicid);
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                        storeId = DbUtils.GetInt(dr, 0);
                }
                cmd.Parameters.Clear();
            }
            if (storeId <= 0)
                storeId = CrmAppServerPlatform.Config.storeId;
            return storeId;
        }

        /// <summary>
        /// 会员在指定商户（MDDY.SHDM）下的门店：默认门店属于该商户时取默认门店，否则取该商户的第一个门店。
        /// </summary>
        public static int GetDefaultStoreOneByCompony(DbCommand cmd, int publicid, string unionid, string componyCode, DbConnection conn)
        {
            int defaultStore = GetDefaultStore(cmd, publicid, unionid, conn);
            // With no merchant code, the member's default store is the answer.
            if (string.IsNullOrEmpty(componyCode))
                return defaultStore;
            int storeId = 0;
            cmd.Parameters.Clear();
            cmd.CommandText = "select MDID from MDDY where SHDM=" + DbUtils.SpellSqlParameter(conn, "SHDM") + " order by MDID";
            WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 100, "SHDM", componyCode);
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                // Rows come in ascending MDID order, and the first id is kept unless the default
                // store appears later. For example, stores 3, 5, 8 with default 5 give 5; with
                // default 9 they give 3.
                while (dr.Read())
                {
                    int mdid = DbUtils.GetInt(dr, 0);
                    if (storeId == 0 || mdid == defaultStore)
                        storeId = mdid;
                }
            }
            cmd.Parameters.Clear();
            // If the merchant has no store, storeId stays 0 and the default store is returned.
            return storeId > 0 ? storeId : defaultStore;
        }

        /// <summary>
        /// 新开会员卡的有效期：开卡日加卡类型的有效期长度（HYKDEF.YXQCD，单位月；0 为长期，取 2099-12-31）。
        /// batchno、endno、num 为卡批次信息，微信开卡不走批次，为空。
        /// </summary>
        public static DateTime Get_HYK_YXQ(out string msg, out string batchno, out string endno, out int num, int cardtype, string m_authId)
        {
            msg = string.Empty;
            batchno = string.Empty;
            endno = string.Empty;
            num = 0;
            // Default expiry, kept when the card type's YXQCD is not positive, when the type is
            // missing, or when an error occurs; msg tells these cases apart.
            DateTime yxq = new DateTime(2099, 12, 31);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            try
            {
                conn.Open();
                DbCommand cmd = conn.CreateCommand();
                // Expiry counts from the database server's date, not the app server's clock.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                cmd.CommandText = "select YXQCD from HYKDEF where HYKTYPE=" + DbUtils.SpellSqlParameter(conn, "HYKTYPE");
                WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddIntInputParameterAndValue(cmd, "HYKTYPE", cardtype);
                int months = 0;
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                        months = DbUtils.GetInt(dr, 0);
                    else
                        msg = "卡类型" + cardtype + "未定义";
                }
                if (months > 0)
                    yxq = serverTime.Date.AddMonths(months);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                WriteErrorLog("Get_HYK_YXQ:" + ex.ToString());
            }
            finally
            {
                // Runs even if Open failed, so the connection is always closed.
                conn.Close();
            }
            return yxq;
        }
        #endregion

        #region 图片地址
        private static string JoinUrl(string baseUrl, string path)
        {
            // Absolute http or https paths and missing pieces are returned unchanged, and a null
            // path becomes empty. For example, base "img/" and path "/a.png" give "img/a.png",
            // with exactly one slash between them.
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(baseUrl) || path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return path ?? string.Empty;
            return baseUrl.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        /// <summary>
        /// 图片的互联网访问地址（ImageConfig.BaseUrl_Wide + 相对路径）
        /// </summary>
        public static string ImageMakeBuildWildeUrl(string path)
        {
            ImageConfig config = CrmAppServerPlatform.ImageConfig;
            // Without an ImageConfig, the path is returned as given.
            return JoinUrl(config == null ? null : config.BaseUrl_Wide, path);
        }

        /// <summary>
        /// 链接的访问地址（ImageConfig.BaseUrl_Link + 相对路径）
        /// </summary>
        public static string ImageMakeBuildLinkUrl(string path)
        {
            ImageConfig config = CrmAppServerPlatform.ImageConfig;
            return JoinUrl(config == null ? null : config.BaseUrl_Link, path);
        }
        #endregion

        #region 文本
        public static string GetHtmlText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return string.Empty;
            // Removes anything between angle brackets, then turns &nbsp; into spaces; other
            // entities stay encoded.
            string text = Regex.Replace(html, "<[^>]*>", string.Empty);
            return text.Replace("&nbsp;", " ").Trim();
        }

        /// <summary>
        /// 手机号：1 开头的 11 位数字
        /// </summary>
        public static bool IsTelePhone(string mobile)
        {
            // Needs exactly 11 digits starting with 1, so spaces, dashes or a country prefix fail.
            return !string.IsNullOrEmpty(mobile) && Regex.IsMatch(mobile, @"^1\d{10}$");
        }

        /// <summary>
        /// 两个经纬度之间的球面距离（米）
        /// </summary>
        public static double GetDistance(double lng1, double lat1, double lng2, double lat2)
        {
            // Uses the haversine form on a sphere of this radius in metres. For example, two
            // points on the equator one degree of longitude apart are about 111,319 m apart.
            const double earthRadius = 6378137.0;
            double radLat1 = lat1 * Math.PI / 180.0;
            double radLat2 = lat2 * Math.PI / 180.0;
            double a = radLat1 - radLat2;
            double b = (lng1 - lng2) * Math.PI / 180.0;
            // s is the central angle in radians, and multiplying it by the radius gives the arc
            // length.
            double s = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));
            return s * earthRadius;
        }

        private static readonly Dictionary<string, string> cardStatusNames = new Dictionary<string, string>
        {
            { "0", "正常" }, { "1", "正常" }, { "-1", "挂失" }, { "-2", "冻结" }, { "-3", "作废" }, { "-4", "退卡" }
        };

        private static readonly Dictionary<string, string> giftGroupNames = new Dictionary<string, string>
        {
            { "4", "微调查" }, { "5", "微信开卡" }, { "6", "微信绑卡" }, { "7", "购买储值卡赠礼包" }, { "11", "微信拉新" }
        };

        private static readonly Dictionary<string, string> pointChangeNames = new Dictionary<string, string>
        {
            { "1", "消费积分" }, { "2", "积分变动" }, { "3", "积分返利冲正" }
        };

        private static string NameOf(Dictionary<string, string> names, string code)
        {
            string name;
            // Unknown codes are returned unchanged and null stays null, so callers show the raw
            // code when no name is mapped.
            return code != null && names.TryGetValue(code, out name) ? name : code;
        }

        /// <summary>
        /// 会员卡状态（HYK_HYXX.STATUS）名称
        /// </summary>
        public string typeCardStatusName(string status)
        {
            // This is an instance method, so callers need a CrmPubUtils object, unlike the static
            // helpers.
            return NameOf(cardStatusNames, status);
        }

        /// <summary>
        /// 礼品组发放类型（MOBILE_LPFFZX_HY_MX.DJLX）名称
        /// </summary>
        public string typeGiftGroupName(string djlx)
        {
            return NameOf(giftGroupNames, djlx);
        }

        /// <summary>
        /// 积分变动处理类型（HYK_JFBDJLMX.CLLX）名称
        /// </summary>
        public string typeHYK_JFBDCLLXStatName(string cllx)
        {
            return NameOf(pointChangeNames, cllx);
        }
        #endregion

        #region 短信
        /// <summary>
        /// 发送短信：平台配置 NOTECONFIG（CrmAppServerPlatform.NoteConfig）给出网关（sendmsg_type，即 NoteLib 的网关类名）
        /// 与账号，交 NoteLib.NoteFactory 创建的网关发送。text 为短信内容，模板短信时为模板参数。
        /// </summary>
        public static bool SendShortMessage(string templateCode, string mobile, string text, out string msg)
        {
            msg = string.Empty;
            NoteConfig config = CrmAppServerPlatform.NoteConfig;
            // With no config or no gateway name, it fails early without calling any gateway.
            if (config == null || string.IsNullOrEmpty(config.sendmsg_type))
            {
                msg = "未设置短信网关";
                return false;
            }
            try
            {
                NoteBase noteBase = new NoteBase();
                // The gateway name is matched against NoteType ignoring case. An unknown name
                // throws, ends in the catch block and returns false.
                noteBase.noteType = (NoteType)Enum.Parse(typeof(NoteType), config.sendmsg_type, true);
                noteBase.appKey = config.appKey;
                noteBase.appSecret = config.appSecret;
                noteBase.SignName = config.SignName;
                // An empty templateCode falls back to Config.msg_templateCode.
                noteBase.TemplateCode = string.IsNullOrEmpty(templateCode) ? CrmAppServerPlatform.Config.msg_templateCode : templateCode;
                noteBase.AccessKeyId = config.AccessKeyId;
                noteBase.RegionId = config.RegionId;
                noteBase.SignatureMethod = config.SignatureMethod;
                noteBase.SignatureVersion = config.SignatureVersion;
                noteBase.Format = config.Format;
                noteBase.Version = config.Version;

                NoteSend noteSend = new NoteSend();
                noteSend.url = config.appUrl;
                // The message type defaults to "1" when NOTECONFIG leaves it empty.
                noteSend.type = string.IsNullOrEmpty(config.NoteType) ? "1" : config.NoteType;
                noteSend.Action = config.Action;
                // The number and text are copied into each alternative field (phone and mobile;
                // content, msg and TemplateParam), so the gateway gets the same values whichever
                // field it reads.
                noteSend.phone = mobile;
                noteSend.mobile = mobile;
                noteSend.content = text;
                noteSend.msg = text;
                noteSend.TemplateParam = text;

                INote note = NoteFactory.CreateInstance(noteBase);
                NoteSendout sendout;
                bool ok = note.Send(noteSend, out sendout, out msg);
                // Makes sure there is a message on failure when the gateway returned none.
                if (!ok && string.IsNullOrEmpty(msg))
                    msg = "短信发送失败";
                // Every send that returns is logged with its outcome; exceptions go to the error
                // log instead.
                Log_SendMessage.Info("发送短信", "SendShortMessage", mobile, templateCode, ok, msg);
                return ok;
            }
            catch (Exception ex)
            {
                // Any exception, including a bad gateway name or a failure inside Send, becomes a
                // false result carrying the exception message.
                msg = "短信发送失败：" + ex.Message;
                WriteErrorLog("SendShortMessage:" + ex.ToString());
                return false;
            }
        }
        #endregion
    }
}
