/*
 * Serves the WeChat member-card requests of the CRM app server. It opens a card through the CRM
 * service or directly in the local tables, binds an existing CRM card, activates a WeChat card by
 * code, sends verification codes and reads the registration page settings, and it holds a batch
 * job that encrypts stored mobiles. Each request method fills an out CrmAppInterface: apiStatus 1
 * with info on failure, data on success. It opens its own CRMDB connection and closes it in a
 * finally block. The card methods run read-only duplicate checks first, then do all writes in one
 * DbTransaction on a single DbCommand, and commit only while msg is still empty. SQL is rebuilt in
 * one StringBuilder, and each placeholder from DbUtils.SpellSqlParameter is filled by the
 * DbUtils.Add…ParameterAndValue call with the same name.
 */
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Holds static methods only, so calls share no fields. The only state shared between calls is
    /// process-wide: the ServicePointManager settings changed in SendHttpPostRequest, and the
    /// configuration read from CrmAppServerPlatform and AppSettings.
    /// </summary>
    public class WeChatOpenCardProc
    {
        /// <summary>
        /// Certificate callback that SendHttpPostRequest installs for https URLs. It accepts a
        /// server certificate only when the platform reports no SSL policy errors. A name mismatch,
        /// a chain error or a missing certificate makes GetRequestStream or GetResponse throw, and
        /// SendHttpPostRequest turns that into its msg.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Returns an int in the half-open range [minValue, maxValue), built from four bytes of a
        /// cryptographic generator. The bytes are read as a uint, reduced modulo the width of the
        /// range and shifted by minValue. Example: minValue 10 and maxValue 1000 give a width of
        /// 990, so a raw value of 2000 maps to 10 + 2000 % 990 = 30. maxValue must exceed minValue;
        /// equal bounds give a width of 0, and the modulo then throws DivideByZeroException.
        /// </summary>
        private static int NextSecureInt(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            return minValue + (int)(BitConverter.ToUInt32(buffer, 0) % (uint)(maxValue - minValue));
        }
        /// <summary>
        /// 发送HTTP POST请求
        /// </summary>
        public static bool SendHttpPostRequest(out String msg, string postUrl, string postData, out string getData)
        {
            // Posts postData as UTF-8 bytes to postUrl and returns the whole response body as text
            // in getData. Success depends only on msg: any exception (name resolution, TLS, a
            // non-success status that GetResponse raises as WebException, a failed read) stores
            // its message in msg and leaves getData empty. The return value is therefore true
            // exactly when nothing threw, and callers still have to look at getData, because an
            // empty body also counts as success.
            msg = String.Empty;
            getData = string.Empty;
            try
            {
                //建立连接  
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(postUrl);
                if (postUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // ServicePointManager.ServerCertificateValidationCallback is a process-wide
                    // setting. Assigning it here affects every later HTTPS request made by the
                    // application, not only this one.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }

                httpWebRequest.Method = "POST";
                byte[] dataarray = System.Text.Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentType = "application/x-gzip";
                // ContentLength must be the byte count, not postData.Length, because Chinese
                // characters take three bytes each in UTF-8. Writing more or fewer bytes than
                // announced makes the stream write or close throw.
                httpWebRequest.ContentLength = dataarray.Length;
                System.IO.Stream newStream = httpWebRequest.GetRequestStream();
                newStream.Write(dataarray, 0, dataarray.Length);
                newStream.Close();
                // SecurityProtocol is also process-wide. It limits later connections in this
                // process to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                //发送请求  
                WebResponse webResponse = httpWebRequest.GetResponse();
                newStream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(newStream);
                // The body is buffered completely in memory and decoded by the StreamReader
                // default, which is UTF-8 unless a byte-order mark says otherwise.
                string responseData = reader.ReadToEnd();
                reader.Close();
                newStream.Close();
                webResponse.Close();
                getData = responseData.ToString();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return msg.Length == 0;
        }
        /// <summary>
        /// [微信开卡,绑卡接口]
        /// 1.根据手机号到微信库查询(用API)
        /// 2.根据unionid到微信库查询(用API)
        /// 3.写微信库操作( WX_HYKHYXX , WX_UNION,  HYK_HYXX , HYK_GRXX)
        ///     WX_BINDCARDJL
        /// </summary>
        public static void WeChatOpenCard(out CrmAppInterface AppInterfaceData, WeChatOpenCard submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Opens a new member card for a WeChat user. The steps run in this order: CRM service
            // checks by mobile and by unionid; local duplicate checks on the unionid link, the ID
            // number and the mobile; referee resolution; CRM registration; then one transaction.
            // The transaction links unionid and openid to the new member, writes the member rows
            // when they are missing, logs the binding and issues the opening and referral gifts.
            // Every early exit sets apiStatus 1 with a user-facing text. On success, data holds a
            // fixed success text or the matched promotion's billNote.
            string msg = string.Empty;
            string ReturnXML = string.Empty;
            int storeId = submitData.storeId;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            string unionid_ = submitData.unionid;
            string openid_ = submitData.openid;
            int publicid = AppHtml5InterfaceData.publicid;
            // Copies the submitted unionid into the shared request context. The WX_BINDCARDJL and
            // WX_CHOICEHYK writes and the gift issuing read AppHtml5InterfaceData.unionid, so they
            // use the same value as the local checks.
            AppHtml5InterfaceData.unionid = unionid_;
            ICrmBLL crmBll = new ICrmBLL();
            VipCardInfo crmCardInfo = null;
            Boolean isCrmOk = false;
            try
            {
                #region 检查手机号是否已有会员卡
                // A false result is treated as a service error whose msg goes straight to the
                // user. A true result with no card (null, or vipId 0) lets the flow continue; a
                // real card means the user must bind it instead of opening a new one.
                isCrmOk = crmBll.GetVipCardInfoByMobile(submitData.mobile, out crmCardInfo, out msg);
                if (isCrmOk) {
                    if (crmCardInfo != null && crmCardInfo.vipId > 0) {
                        string vipCode_ = string.Empty;
                        if (!string.IsNullOrEmpty(crmCardInfo.vipCode))
                        {
                            // Masks the card number to its last four characters, so a code ending
                            // in 4821 is shown as (****4821). A code shorter than four characters
                            // makes Substring throw, which lands in the catch below as a generic
                            // CRM error.
                            vipCode_ = "(****" + crmCardInfo.vipCode.Substring(crmCardInfo.vipCode.Length - 4, 4) + ")";
                        }
                        msg = "已有会员卡" + vipCode_ + "请选择绑定！eg:手机号码重复";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                else {
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                #endregion
                #region 检查unionid是否已有会员卡
                // Applies the same rule as the mobile check, keyed by unionid: a WeChat identity
                // that already owns a CRM card must bind, not open a second card. crmCardInfo
                // keeps the result of this lookup, and the registration step below tests it.
                isCrmOk = crmBll.GetVipCardInfoByUnionid(unionid_, out crmCardInfo, out msg);
                if (isCrmOk)
                {
                    if (crmCardInfo != null && crmCardInfo.vipId > 0)
                    {
                        string vipCode_ = string.Empty;
                        if (!string.IsNullOrEmpty(crmCardInfo.vipCode))
                        {
                            vipCode_ = "(****" + crmCardInfo.vipCode.Substring(crmCardInfo.vipCode.Length - 4, 4) + ")";
                        }
                        msg = "已有会员卡" + vipCode_ + "请选择绑定！eg:微信号已注册过";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                else
                {
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the two CRM calls ends here, including a too-short vipCode in
                // the masking above. No database connection exists yet, so nothing has to be
                // closed.
                msg = "crm微信处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Error("注册", "WeChatOpenCard-DB", AppHtml5InterfaceData, ex.ToString());
                return;
            }

            // Local database work starts only after both CRM checks have passed. One connection,
            // one command and one StringBuilder are reused for every statement below. Each
            // statement therefore clears Parameters and resets sql.Length first; otherwise the
            // previous statement's parameters would still be attached to the command.
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信处理出错";
                // For a MyDbException only its message is logged. For other exception types the
                // current CommandText is appended as well, although no statement has been assigned
                // at this point.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + unionid_ + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            try
            {
                // Database server time, not the web server clock, stamps every row written below
                // and decides which promotion windows apply. All timestamps of one call therefore
                // agree with each other.
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                AppInterfaceData.isVip = 0;
                //不根据微信unionid能找到会员卡信息
                //1.则检查手机号
                //2.检查身份证
                //-之后在走会员自动开卡流程
                int hascount = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // A WX_HYKHYXX row for this unionid means it is already linked to a member
                // locally, even when the CRM service did not report a card. isVip 1 tells the
                // client the user is already a member.
                sql.Append("select 1 from WX_HYKHYXX where UNIONID=");
                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", submitData.unionid);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hascount = 1;
                }
                dr.Close();
                if (hascount == 1)
                {
                    msg = "该微信号已绑定";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    return;
                }
                // storeId 0 means the client sent no store, so the public account's default
                // opening store (WX_PUBLIC.OPEN_MDID) is used instead. Without that row storeId
                // stays 0 and is still looked up below.
                if (storeId == 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select OPEN_MDID from WX_PUBLIC where PUBLICID=").Append(publicid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        storeId = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }
                string mddm = string.Empty;
                // A negative storeId skips the store lookup and leaves mddm empty, which stops the
                // request just below.
                if (storeId >= 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("SELECT  MDID,MDDM FROM WX_MDDY WHERE MDID=").Append(storeId);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        mddm = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                }
                // mddm is the store code sent to CRM registration. Without it no card can be
                // opened, so the request ends here, with the error logged together with the store
                // and public account ids.
                if (String.IsNullOrEmpty(mddm))
                {
                    getException = "开卡门店代码缺失";
                    msg = "开卡门店不存在！";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    Log_Error.Error("会员注册开卡", "WeChatOpenCard", storeId, publicid);
                    return;
                }
                int vipType = 0;
                string vipCardCode = string.Empty;
                int vipId = 0;
                // registerNo_ carries the birthday sent to CRM registration. It starts as the
                // submitted birthDay and is replaced when an ID number is given. registerSex_
                // follows the same rule, and plateNo_ holds the submitted car plate.
                string registerNo_ = submitData.birthDay;
                int registerSex_ = submitData.gender;
                string plateNo_ = submitData.cph;
                //检查身份证
                if (!string.IsNullOrEmpty(submitData.IDNumber))
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    // Looks for an active card (STATUS >= 0) whose personal record has this ID
                    // number. Ordering by card number makes the first row, and so the masked
                    // number shown to the user, the same on every call.
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SFZBH=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SFZBH", "");
                    sql.Append(" and A.STATUS>=0 order by A.HYK_NO");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "SFZBH", submitData.IDNumber);
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        vipCardCode = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                    //已有贵宾卡返回,让用户选择绑定操作
                    if (!string.IsNullOrEmpty(vipCardCode))
                    {
                        string vipCode = "****" + vipCardCode.Substring(vipCardCode.Length - 4, 4);
                        msg = "已有贵宾卡(" + vipCode + ")请返回选择绑定会员卡！eg:身份证重复";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    // Derives the birthday from characters 6 to 13 of the ID number in yyyy-MM-dd
                    // form. Example: an 18-character number whose characters 6 to 13 are 19880312
                    // gives 1988-03-12. A number shorter than 14 characters makes Substring throw
                    // into the outer catch, which returns a generic error.
                    registerNo_ = submitData.IDNumber.Substring(6, 4) + "-" + submitData.IDNumber.Substring(10, 2) + "-" + submitData.IDNumber.Substring(12, 2);
                    string sex_ = "0";
                    // Gender is derived only for numbers longer than 17 characters. Character 16
                    // is parsed as a digit: even gives 1 and odd gives 0. For shorter numbers the
                    // submitted gender is kept. A non-digit at that position makes int.Parse throw
                    // into the outer catch.
                    if (!string.IsNullOrEmpty(submitData.IDNumber) && submitData.IDNumber.Length > 17)
                    {
                        sex_ = submitData.IDNumber.Substring(16, 1);
                        if (int.Parse(sex_) % 2 == 0)
                        {
                            registerSex_ = 1; //女 
                        }
                        else
                        {
                            registerSex_ = 0; //男
                        }
                    }
                }
                //检查手机号是否有会员卡了没有绑账户
                string cardMobile_ = submitData.mobile;
                string cardEncMobile_ = string.Empty;
                try
                {
                    // HYK_GRXX.SJHM holds encrypted mobiles, so lookups must compare the encrypted
                    // form. If encryption throws, the error is only logged and cardEncMobile_
                    // stays empty. The mobile query below then runs with an empty value, and the
                    // flow continues.
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(cardMobile_, dbCmd);
                }
                catch (Exception ex)
                {
                    //不返回客户端处理失败
                    getException = ex.Message;
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + cardMobile_ + ",sjhmjm=" + cardEncMobile_ + "\r\n" + getException + "\r\n");
                }
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // The ID check returned whenever it found a card, so vipCardCode is still empty
                // here. A non-empty value after this query therefore comes from the mobile alone,
                // and the user is sent back to bind that card.
                sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" and A.STATUS>=0 order by HYK_NO");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    vipId = DbUtils.GetInt(dr, 0);
                    vipCardCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                //已有贵宾卡返回,让用户选择绑定操作
                if (vipCardCode != "")
                {
                    string vipCode = "****" + vipCardCode.Substring(vipCardCode.Length - 4, 4);
                    msg = "已有会员卡(" + vipCode + ")请选择绑定！eg:手机号码重复";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                //根据会员推荐人手机号查找
                int recommandId_ = 0;
                // A referee given by mobile must exist as an active member, matched by the
                // encrypted mobile. Unlike the member's own mobile above, an exception from
                // EncSJHM here is not caught locally and ends in the outer handler.
                if (!string.IsNullOrEmpty(submitData.refereeMobile))
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    sql.Append(" and A.STATUS>=0 order by HYK_NO");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", CrmEnCryptUtils.EncSJHM(submitData.refereeMobile, dbCmd));
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        recommandId_ = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                    //推荐人不存在 提示信息返回前台
                    if (!(recommandId_ > 0))
                    {
                        msg = "推荐人手机号码不存在，请重新填写！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                // The referee found by mobile takes precedence. The client-supplied recommandId is
                // used only when no referee mobile was given, because a mobile that matched
                // nothing has already returned with an error.
                if (recommandId_ <= 0 && submitData.recommandId > 0)
                {
                    recommandId_ = submitData.recommandId;
                }
                // crmCardInfo still holds the unionid lookup, which can only reach this point with
                // no card (null or vipId 0), so the CRM registration runs. The input combines the
                // derived birthday and gender with the store code and the referrer; the fixed
                // values are passed on unchanged.
                if (!(crmCardInfo != null && crmCardInfo.vipId > 0))
                {
                    isCrmOk = false;
                    crmCardInfo = null;
                    RegisterVipCard_P inputParam = new RegisterVipCard_P();
                    inputParam.publicId = publicid;
                    inputParam.mobile = cardMobile_;
                    inputParam.vipName = submitData.vipName;
                    inputParam.birthday = registerNo_;
                    inputParam.cph = plateNo_;
                    inputParam.gender = registerSex_;
                    inputParam.address = string.Empty;
                    inputParam.idcard_code = submitData.IDNumber;
                    inputParam.e_mail = string.Empty;
                    inputParam.unionid = unionid_;
                    inputParam.openid = openid_;
                    inputParam.storecode = mddm;
                    inputParam.vipfromId = 3;
                    inputParam.tjrid = recommandId_;
                    if (!String.IsNullOrEmpty(submitData.refereeMobile)) {
                        inputParam.tjrmobile = submitData.refereeMobile;
                    }
                    RegisterVipCard_R returnResult = null;
                    isCrmOk = crmBll.SubmitRegisterVipCard(inputParam, out returnResult, out msg);
                    if (!isCrmOk)
                    {
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    // The CRM call can succeed and still return no member id. That case is treated
                    // as a failed registration, and nothing is written locally.
                    if (!(returnResult.vipId > 0))
                    {
                        msg = "会员注册,CRM处理失败！";
                        getException = "会员注册失败,Crm注册接口失败！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    // Re-reads the new card from the CRM, so that card type, number, validity,
                    // name and gender come from the CRM's own record. Every local write below
                    // takes these values from crmCardInfo rather than from the submitted data.
                    isCrmOk = crmBll.GetVipCardInfoById(returnResult.vipId, out crmCardInfo, out msg);
                    if( !(isCrmOk && crmCardInfo != null) || !(returnResult.vipId > 0) )
                    {
                        msg = "会员注册失败！";
                        getException = "会员注册失败,Crm注册成功，查询接口失败！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }

                #region 检察会员开卡入库条件
                int fxdwid_ = 0;
                string ybgdd_ = string.Empty;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Reads the distribution unit and the issuing location of the public account. Each
                // one becomes a column of the HYK_HYXX insert only when present: fxdwid_ above 0,
                // ybgdd_ not empty.
                sql.Append(" select fxdwid,bgdddm from WX_PUBLIC where publicid=").Append(publicid);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    fxdwid_ = DbUtils.GetInt(dr, 0);
                    ybgdd_ = DbUtils.GetString(dr, 1);
                }
                dr.Close();

                int hascount_ = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Stops when the new member id is already linked to some unionid. isVip stays 0,
                // so the client does not treat the user as a member yet.
                sql.Append("select 1 from WX_HYKHYXX where HYID=").Append(crmCardInfo.vipId);
                dbCmd.CommandText = sql.ToString();
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hascount_ = 1;
                }
                dr.Close();
                if (hascount_ == 1)
                {
                    AppInterfaceData.info = "该会员已绑定过微信!";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 0;
                    return;
                }
                Boolean hasVipData = false;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // hasVipData decides whether HYK_HYXX and the personal record must be inserted
                // here. When the member row already exists locally, only the WeChat link rows, the
                // log and the gifts are written.
                sql.Append("select 1 from HYK_HYXX where HYID=").Append(crmCardInfo.vipId);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hasVipData = true;
                }
                dr.Close();

                #endregion
                vipType = crmCardInfo.vipCardType;
                vipCardCode = crmCardInfo.vipCode;
                vipId = crmCardInfo.vipId;
                string vipCode_ = crmCardInfo.vipCode;
                DateTime validDate = DateTime.MinValue;
                // When the CRM validity text does not parse, TryParse leaves DateTime.MinValue,
                // and that date is then written as YXQ.
                DateTime.TryParse(crmCardInfo.validDate, out validDate);
                #region 促销活动
                string msg_1 = string.Empty;
                WeiXinOpenCardRuleBill wxRuleBill = null;
                WeiXinOpenCardRuleBillItem wxRuleBillItem = null;
                //促销活动开卡送券
                bool isMet = PromRuleSearcher.LookupPromOpenCardRule(out wxRuleBill, out wxRuleBillItem, dbCmd, 1, vipType, dateTime, publicid, storeId, AppHtml5InterfaceData.m_authId);
                if (isMet)
                    isMet = PromProc.CardcheckLimit(out msg_1, dbCmd, vipId, unionid_, dateTime, wxRuleBill);
                #endregion
                // These sequence numbers are drawn outside the transaction, so a rollback leaves
                // gaps. bindjlbh numbers the binding record and is also the trade number of the
                // opening gift. gkid_ is needed only for the HYK_GKDA customer file written under
                // BFCRM10.
                int bindjlbh = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);
                int gkid_ = 0;
                if (CrmAppServerPlatform.Config.IsBFCRM10)
                {
                    gkid_ = SeqGenerator.GetSeq("CRMDB", "HYK_GKDA", 1);
                }

                // All writes from here to the commit share this transaction. dbCmd.Transaction has
                // to be set before the first statement, because a command on a connection with an
                // open transaction must be enlisted in it.
                System.Data.Common.DbTransaction dbtr = conn.BeginTransaction();
                try
                {
                    dbCmd.Transaction = dbtr;
                    //新增微信和会员卡关联关系
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    // Uses an update-then-insert pattern. The update (a no-op UNIONID=UNIONID plus
                    // the store) matches an existing row for this unionid, openid and public
                    // account and refreshes its store; zero affected rows means the link is new,
                    // and it is inserted. WX_HYKHYXX, WX_CHOICEHYK and WX_USER below follow the
                    // same pattern.
                    sql.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(storeId);
                    sql.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                    sql.Append(" and OPENID=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                    sql.Append(" and PUBLICID=").Append(publicid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", openid_);
                    if (dbCmd.ExecuteNonQuery() == 0)
                    {
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                        sql.Append(" values (");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        sql.Append(",").Append(publicid).Append(",").Append(storeId).Append(")");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", openid_);
                        dbCmd.ExecuteNonQuery();
                    }

                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    // Links the unionid to the new member and records the referrer in TJRID. When
                    // a link for this exact unionid and member already exists, the else branch
                    // further down reports the account as already bound and returns.
                    sql.Append(" update WX_HYKHYXX set UNIONID=UNIONID,TJRID=").Append(recommandId_);
                    sql.Append(" where UNIONID = ");
                    DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                    sql.Append(" and HYID=").Append(vipId);
                    dbCmd.CommandText = sql.ToString();
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                    if (dbCmd.ExecuteNonQuery() == 0)
                    {
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("insert into WX_HYKHYXX(UNIONID,HYID,TJRID)");
                        sql.Append(" values (");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        sql.Append(",").Append(vipId).Append(",")
                            .Append(recommandId_).Append(")");
                        dbCmd.CommandText = sql.ToString();
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                        dbCmd.ExecuteNonQuery();
                        //如果HYK_HYXX登记的是微信库内未绑定的会员卡则继续处理会员写库（HYK_HYXX,HYK_GRXX）
                        if (!hasVipData)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            // The column list and the VALUES list are built in step. Each optional
                            // column (GKID under BFCRM10, FXDW, YBGDD) is appended under the same
                            // condition in both lists, so changing one condition without the other
                            // shifts values into the wrong columns.
                            sql.Append(" insert into HYK_HYXX ");
                            sql.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                            sql.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,HY_NAME,WX_CARD,TJRSJHM");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sql.Append(",GKID");
                            }
                            if (fxdwid_ > 0) {
                                sql.Append(",FXDW");
                            }
                            if (ybgdd_ != null && ybgdd_.Length > 0) {
                                sql.Append(",YBGDD");
                            }
                            sql.Append(" ) ");
                            sql.Append(" values");
                            // The values follow the column order: member id, card type and store,
                            // then card number, track and opening date; BJ_PSW 0, validity and
                            // time; DJR as the configured user id, DJRMC; STATUS, FFSX and KHID as
                            // 0, 0, 0; name; WX_CARD 1; and the referee mobile.
                            sql.Append(" (").Append(vipId).Append(",").Append(vipType).Append(",").Append(storeId);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "HYK_NO", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "CDNR", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "JKRQ", "");
                            sql.Append(" ,0");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "YXQ", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJRMC", "");
                            sql.Append(",0,0,0");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "HY_NAME", "");
                            sql.Append(" ,1");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "TJRSJHM", "");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sql.Append(",").Append(gkid_);
                            }
                            if (fxdwid_ > 0)
                            {
                                sql.Append(",").Append(fxdwid_);
                            }
                            if (ybgdd_ != null && ybgdd_.Length > 0) {
                                DbUtils.SpellSqlParameter(conn, sql, ",", "YBGDD", "");
                            }
                            sql.Append(" )");
                            dbCmd.CommandText = sql.ToString();
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "HYK_NO", vipCode_);
                            // CDNR receives the card number itself, because vipCardCode and
                            // vipCode_ were both taken from crmCardInfo.vipCode above.
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 200, "CDNR", vipCardCode);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "JKRQ", dateTime.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "YXQ", validDate.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "HY_NAME", crmCardInfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "TJRSJHM", submitData.refereeMobile);
                            if (ybgdd_ != null && ybgdd_.Length > 0) {
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "YBGDD", ybgdd_);
                            }
                            dbCmd.ExecuteNonQuery();
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            // Personal data goes to HYK_GKDA, keyed by the pre-drawn gkid_, under
                            // BFCRM10, and otherwise to HYK_GRXX, keyed by the member id. CSRQ is
                            // added to both lists only when a birthDay was submitted.
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sql.Append(" insert into HYK_GKDA");
                                sql.Append(" (GKID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH");
                                if (submitData.birthDay != null && submitData.birthDay.Length > 0)
                                {
                                    sql.Append(",CSRQ)");
                                }
                                else
                                {
                                    sql.Append(" )");
                                }
                            }
                            else
                            {
                                sql.Append(" insert into HYK_GRXX");
                                sql.Append(" (HYID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH");
                                if (submitData.birthDay != null && submitData.birthDay.Length > 0)
                                {
                                    sql.Append(",CSRQ)");
                                }
                                else
                                {
                                    sql.Append(" )");
                                }
                            }
                            sql.Append(" values");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sql.Append(" (").Append(gkid_);
                            }
                            else {
                                sql.Append(" (").Append(vipId);
                            }
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJRMC", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "GXSJ", "");
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "GXRMC", "");
                            // Gender comes from the CRM record. The CRM received the ID-derived
                            // registerSex_ at registration.
                            sql.Append(" ,").Append(crmCardInfo.gender);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SFZBH", "");
                            if (submitData.birthDay != null && submitData.birthDay.Length > 0)
                            {
                                DbUtils.SpellSqlParameter(conn, sql, ",", "CSRQ", "");
                            }
                            sql.Append(" )");
                            dbCmd.CommandText = sql.ToString();
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "GXSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            // The encrypted mobile is stored, which is the form the
                            // duplicate-mobile queries compare against.
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "SFZBH", submitData.IDNumber);
                            if (submitData.birthDay != null && submitData.birthDay.Length > 0)
                            {
                                // CSRQ uses the submitted birthDay, not the ID-derived
                                // registerNo_. Convert.ToDateTime throws on text it cannot parse,
                                // and the catch below then rolls back the whole transaction.
                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "CSRQ", Convert.ToDateTime(submitData.birthDay));
                            }
                            dbCmd.ExecuteNonQuery();
                            // The car plate is saved only on this path, where the member rows were
                            // created in this call.
                            if (plateNo_ != null && plateNo_.Length > 0)
                            {
                                dbCmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" insert into WX_PLATENO");
                                sql.Append(" (UNIONID,PLATENO) values(");
                                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "PLATENO", "");
                                sql.Append(")");
                                dbCmd.CommandText = sql.ToString();
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "PLATENO", submitData.cph);
                                dbCmd.ExecuteNonQuery();
                            }
                        }
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" insert into WX_BINDCARDJL");
                        // Binding log row. It stores the referrer, the binding number, the member,
                        // the session openid and unionid, the card type, LX 1, the plain submitted
                        // mobile, the store, the time, the public account and the referee mobile.
                        sql.Append(" (TJRID,JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID,TJRSJHM)");
                        sql.Append(" values");
                        sql.Append(" (").Append(recommandId_).Append(",").Append(bindjlbh);
                        sql.Append(" ,").Append(vipId);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "UNIONID", "");
                        sql.Append(" ,").Append(vipType);
                        sql.Append(" ,").Append(1);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                        sql.Append(" ,").Append(storeId);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                        sql.Append(" ,").Append(publicid);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "TJRSJHM", "");
                        sql.Append(" )");
                        dbCmd.CommandText = sql.ToString();
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardMobile_);
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "TJRSJHM", submitData.refereeMobile);
                        dbCmd.ExecuteNonQuery();
                        ReturnXML = "微信开卡成功！";
                        //发券
                        WeChatMemberCardInfo memberCard = new WeChatMemberCardInfo();
                        memberCard.vipId = vipId;
                        memberCard.vipType = vipType;
                        memberCard.cardCode = vipCode_;
                        // The opening gift is issued only when the promotion matched before the
                        // transaction. CardconformLimit and WeChatSubmitGiftGroupNoLimit both
                        // assign msg as an out parameter, so a failed gift leaves text in msg, and
                        // the final check then rolls back the card binding as well.
                        if (isMet)
                        {
                            isMet = PromProc.CardconformLimit(out msg, dbCmd, wxRuleBillItem, AppHtml5InterfaceData, vipId, vipType, dateTime, wxRuleBill);
                            if (isMet)
                            {
                                AppPrize prize = new AppPrize();
                                prize.Inx = -1;
                                prize.GiftGroupId = wxRuleBillItem.giftGroupId;
                                prize.GiftGroupNumber = 1;
                                isMet = PromProc.WeChatSubmitGiftGroupNoLimit(out msg, prize, 5, storeId, dbCmd, bindjlbh,
                                wxRuleBill.prizeValidDate, 4, "微信开卡", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, memberCard);
                                if (isMet)
                                {
                                    ReturnXML = wxRuleBill.billNote;
                                }
                                else
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                }
                            }
                        }
                        //绑定会员卡成功后，更新unionid到wx_choicehyk里
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        // Points the unionid's selected-card entry at this member, and inserts the
                        // entry when the unionid has none yet.
                        sql.Append(" update WX_CHOICEHYK set HYID=").Append(vipId);
                        sql.Append(" where UNIONID=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                            sql.Append("values(");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            sql.Append(",").Append(vipId);
                            sql.Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            dbCmd.ExecuteNonQuery();
                        }
                        #region 添加微信图文id号
                        // A WX_NO sequence value is drawn on every call, but it is used only when
                        // WX_USER has no row for this openid. It is zero-padded to six digits, so
                        // 42 becomes 000042. An existing row only gets STATUS 1 and a new DJSJ.
                        int wxidkey = SeqGenerator.GetSeq("CRMDB", "WX_NO", 1);
                        string wxid = wxidkey.ToString().PadLeft(6, '0');
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" update  WX_USER set STATUS=1");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "=");
                        sql.Append(" where OPENID=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into WX_USER(OPENID,PUBLICID,STATUS,DJSJ,WX_NO)");
                            sql.Append("values(");
                            DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                            sql.Append(",").Append(AppHtml5InterfaceData.publicid);
                            sql.Append(",1");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append(",'").Append(wxid).Append("'");
                            sql.Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            dbCmd.ExecuteNonQuery();
                        }
                        #endregion
                    }
                    else
                    {
                        msg = "该微信号已绑定过!";
                        AppInterfaceData.isVip = 1; //已开卡绑卡
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    #region 拉新的互赠有礼
                    try
                    {
                        // Referral reward, only when the new member has a referrer. It picks the
                        // newest active referral rule (STATUS 2) whose KSRQ to JSRQ range contains
                        // today's database date.
                        int rulebillId_ = 0;
                        if (recommandId_ > 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                            DbUtils.SpellSqlParameter(dbCmd.Connection, sql, " and ", "SJ", "");
                            sql.Append(" between KSRQ and JSRQ order by JLBH desc");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "SJ", dateTime.Date);
                            dr = dbCmd.ExecuteReader();
                            if (dr.Read()) {
                                rulebillId_ = DbUtils.GetInt(dr, 0);
                            }
                            dr.Close();
                            if (rulebillId_ > 0)
                            {
                                WeChatShareRuleBill weChatRuleBill = new WeChatShareRuleBill();
                                // The rule is taken from the in-memory rule pool. A null rule, or
                                // one without items, skips the reward without an error.
                                weChatRuleBill = PromRuleSearcher.ShareRulePool.GetRule(rulebillId_, AppHtml5InterfaceData.m_authId);
                                WeChatShareRuleBillItem wxrulebillItem_ = new WeChatShareRuleBillItem();
                                //核查是否已经发过同一规则的劵给推荐用户
                                int hasCount_ = 0;
                                // The braces of this block enclose the whole share-gift region
                                // below. The issued-count check and the gift issuing therefore run
                                // only when the rule has at least one item, and only item[0] is
                                // used.
                                if (weChatRuleBill != null && weChatRuleBill.item != null && weChatRuleBill.item.Count > 0) {
                                    sql.Length = 0;
                                    dbCmd.Parameters.Clear();
                                    // Counts the referral records this referrer already has under
                                    // this rule. The per-referrer cap below compares against this
                                    // count.
                                    sql.Append(" select count(*) from  MOBLE_CARD_LXJL where LXHYID=").Append(recommandId_);
                                    sql.Append(" and GZJLBH=").Append(rulebillId_);
                                    dbCmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                    dr = dbCmd.ExecuteReader();
                                    if (dr.Read()) {
                                        hasCount_ = DbUtils.GetInt(dr, 0);
                                    }
                                    dr.Close();
                                    wxrulebillItem_ = weChatRuleBill.item[0];
                                #region 分享发劵
                                //微信分享发劵次数
                                sql.Length = 0;
                                dbCmd.Parameters.Clear();
                                int lqfs_ = 0;
                                // YFFSL is how many gifts have already been issued for this rule
                                // item (JLBH = ruleId, XH = inx). A missing row leaves lqfs_ at 0.
                                // limitPeople minus that count must stay above 0: limitPeople 100
                                // with YFFSL 100 gives 0, and no gift is issued.
                                sql.Append("select  YFFSL from MOBILE_CARDLXZX  where JLBH=").Append(weChatRuleBill.item[0].ruleId);
                                sql.Append(" and XH =").Append(weChatRuleBill.item[0].inx);
                                dbCmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                dr = dbCmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    lqfs_ = DbUtils.GetInt(dr, 0);
                                }
                                dr.Close();
                                int limitPeople_ = 0;
                                limitPeople_ = weChatRuleBill.item[0].limitPeople - lqfs_;
                                if (limitPeople_ > 0)
                                {
                                    // Per-referrer cap: the gift is allowed while the referrer's
                                    // existing record count does not exceed hylxxzrs. With
                                    // hylxxzrs 3, counts 0 to 3 pass and 4 stops. The record
                                    // inserted below raises the count by one for the next
                                    // referral.
                                    if (!(hasCount_ > wxrulebillItem_.hylxxzrs)) {
                                        #region 更新微信发劵交易表
                                        int hycard_ = 0; string vipcardcode_ = string.Empty;
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // Loads the referrer's card number and type, because the
                                        // referral gift goes to the referrer and not to the new
                                        // member.
                                        sql.Append(" select hyk_no,hyktype from HYK_HYXX where hyid=").Append(recommandId_);
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        dr = dbCmd.ExecuteReader();
                                        if (dr.Read()) {
                                            hycard_ = DbUtils.GetInt(dr, 1);
                                            vipcardcode_ = DbUtils.GetString(dr, 0);
                                        }
                                        dr.Close();
                                        WeChatMemberCardInfo memberCard_ = new WeChatMemberCardInfo()
                                        {
                                            vipId = recommandId_,
                                            vipType = hycard_,
                                            cardCode = vipcardcode_
                                        };
                                        // Builds a separate request context for the referrer.
                                        // openid and unionid default to the referrer id as text
                                        // and are replaced by the referrer's real unionid and
                                        // openid for this public account when such a link exists.
                                        AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
                                        appHtml5Interface.publicid = AppHtml5InterfaceData.publicid;
                                        appHtml5Interface.openid = recommandId_.ToString();
                                        appHtml5Interface.unionid = recommandId_.ToString();
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append("SELECT W.UNIONID,U.OPENID FROM WX_HYKHYXX W,WX_UNION U WHERE W.UNIONID=U.UNIONID ");
                                        sql.Append(" AND U.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                                        sql.Append(" AND W.HYID =").Append(recommandId_);
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        dr = dbCmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            appHtml5Interface.unionid = DbUtils.GetString(dr, 0);
                                            appHtml5Interface.openid = DbUtils.GetString(dr, 1);
                                        }
                                        dr.Close();
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // Referral record. LXHYID is the referrer; BLXUNIONID,
                                        // BLXHYID and BLXRNC are the new member's unionid, id and
                                        // name; GZJLBH is the rule. This is the row the
                                        // per-referrer count above reads.
                                        sql.Append(" insert into MOBLE_CARD_LXJL(LXHYID,DJSJ,BLXUNIONID,BLXHYID,BLXRNC,GZJLBH) values(");
                                        sql.Append(recommandId_);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "BLXUNIONID", "");
                                        sql.Append(",").Append(vipId);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "BLXRNC", "");
                                        sql.Append(",").Append(rulebillId_);
                                        sql.Append(")");
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "BLXUNIONID", unionid_);
                                        DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "BLXRNC", crmCardInfo.vipName);
                                        dbCmd.ExecuteNonQuery();
                                        // Receive record for the rule item, stored under the new
                                        // member id. Its own sequence number is also the trade
                                        // number of the referral gift.
                                        int lqJylsh = SeqGenerator.GetSeq("CRMDB", "MOBILE_CARDLX_LQJL", 1);
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append("insert into MOBILE_CARDLX_LQJL(JLBH,XH,HYID,LBID,LBMC,MDID,JYBH,DJSJ)");
                                        sql.Append(" values(").Append(weChatRuleBill.billId);
                                        sql.Append(",").Append(wxrulebillItem_.inx);
                                        sql.Append(",").Append(vipId);
                                        sql.Append(",").Append(wxrulebillItem_.giftGroupId);
                                        DbUtils.SpellSqlParameter(dbCmd.Connection, sql, ",", "LBMC", "");
                                        sql.Append(",").Append(weChatRuleBill.stroreId);
                                        sql.Append(",").Append(lqJylsh);
                                        DbUtils.SpellSqlParameter(dbCmd.Connection, sql, ",", "DJSJ", "");
                                        sql.Append(")");
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "LBMC", wxrulebillItem_.giftName);
                                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                                        dbCmd.ExecuteNonQuery();
                                        // The referral gift is issued with trade type 11 in the
                                        // referrer's context and the referrer's card. A failure
                                        // sets apiStatus and leaves text in msg, so the commit
                                        // check rolls back everything, including the new card
                                        // links.
                                        isMet = PromProc.CardconformLimitLX(out msg, dbCmd, wxrulebillItem_, weChatRuleBill);
                                        if (isMet)
                                        {
                                            AppPrize prize = new AppPrize();
                                            prize.Inx = -1;
                                            prize.GiftGroupId = wxrulebillItem_.giftGroupId;
                                            prize.GiftGroupNumber = 1;
                                            isMet = PromProc.WeChatSubmitGiftGroupNoLimit(out msg, prize, 11, weChatRuleBill.stroreId, dbCmd, lqJylsh,
                                               weChatRuleBill.prizeValidDate, 4, "微信拉新", 0, 1, CrmPubUtils.crmType.JFBDD, appHtml5Interface, memberCard_);
                                            if (!isMet)
                                            {
                                                //微信分享发劵失败
                                                AppInterfaceData.apiStatus = 1;
                                                AppInterfaceData.info = msg;
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                #endregion
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the referral part rolls back the entire transaction,
                        // not just the reward, and returns with a generic message.
                        dbtr.Rollback();
                        msg = "微信处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        Log_Error.Error("注册拉新", "WeChatOpenCard拉新", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                        return;
                    }
                    #endregion
                    // Commit gate. msg is filled only by failing gift helpers through their out
                    // parameters, so non-empty text rolls back every write of this call.
                    if (msg.Length > 0)
                        dbtr.Rollback();
                    else
                        dbtr.Commit();
                }
                catch (Exception ex)
                {
                    // Exceptions from the link, member and log inserts roll back and return. The
                    // finally block below still closes the connection.
                    dbtr.Rollback();
                    msg = "微信处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    Log_Error.Error("注册", "WeChatOpenCard-DB", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Handles failures that happen before the transaction starts, such as a short card
                // number in the masking or an exception from the referee mobile encryption.
                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                Log_Error.Error("注册", "WeChatOpenCard-ALL", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                return;
            }
            finally
            {
                conn.Close();
            }
            // Reached only when no path returned. A rolled-back transaction still has msg set and
            // is reported as an error here; otherwise data is the success text or the promotion
            // note.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            else
                AppInterfaceData.data = ReturnXML;
        }

        /// <summary>
        /// [微信绑卡接口]
        /// </summary>
        public static void WeChatOpenAndBindCard(out CrmAppInterface AppInterfaceData, WeChatOpenCard submitData, AppHtml5Interface AppHtml5InterfaceData) {
            // Opens or binds a card by mobile. With no CRM card on the mobile, one is registered
            // through the CRM and the opening promotion (mode 1) applies. With exactly one CRM
            // card, that card is bound: code 1, the binding promotion (mode 2) applies, and a CRM
            // bind call follows after the commit. Locally only the WX_UNION link, the plate, the
            // selected-card entry and the referral rows are written; HYK_HYXX, WX_HYKHYXX and
            // WX_BINDCARDJL are not written here.
            string msg = string.Empty;
            WeChatOpenAndBindCard_R returnData = new WeChatOpenAndBindCard_R(); //微信绑卡返回值，目前只有绑过卡，或者开卡后回填会员信息
            string ReturnXML = string.Empty;
            int storeId = submitData.storeId;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            string unionid_ = submitData.unionid;
            string openid_ = submitData.openid;
            int publicid = AppHtml5InterfaceData.publicid;
            ICrmBLL crmBll = new ICrmBLL();
            VipCardInfo[] crmCardInfos = null;
            VipCardInfo crmCardInfo = null;
            Boolean isCrmOk = false;
            try
            {
                #region 通过 手机号从会员库获取会员卡信息
                // Reads every CRM card on the mobile. The list is kept, because the
                // register-or-bind decision below depends on how many cards it holds.
                isCrmOk = crmBll.GetVipCardListByMobile(submitData.mobile, out crmCardInfos, out msg);
                if (isCrmOk)
                {
                    //如果存在多张，就不做处理了，让客户找总服务台处理
                    if (crmCardInfos != null) {
                        // Two or more cards cannot be bound automatically. msg is cleared, and
                        // apiStatus 0 with code 2 makes this an answered request rather than an
                        // error, so the client shows the note.
                        if (crmCardInfos.Length > 1) {
                            msg = "";
                            returnData.code = 2;
                            returnData.note = "手机号已有" + crmCardInfos.Length.ToString() + "张会员卡，请去总服务台做合并处理后再绑定！";
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = returnData;
                            return;
                        }
                    }
                }
                else {
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                #endregion

                #region 通过 unionid 从会员库获取会员卡信息(微信也要存在过唯一卡记录)
                // A unionid that already owns a CRM card is sent to the plain binding flow
                // instead.
                isCrmOk = crmBll.GetVipCardInfoByUnionid(unionid_, out crmCardInfo, out msg);
                if (isCrmOk)
                {
                    if (crmCardInfo != null && crmCardInfo.vipId > 0)
                    {
                        string vipCode_ = string.Empty;
                        if (!string.IsNullOrEmpty(crmCardInfo.vipCode))
                        {
                            vipCode_ = "(****" + crmCardInfo.vipCode.Substring(crmCardInfo.vipCode.Length - 4, 4) + ")";
                        }
                        msg = "微信号已注册过会员卡" + vipCode_ + "，请选择绑定！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                else
                {
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                #endregion
            }
            catch (Exception)
            {
                // Failures of either CRM lookup end here, before any database connection exists.
                msg = "crm微信处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Error("开卡绑卡服务异常", "WeChatOpenAndBindCard-conn.Open", unionid_, submitData);
                return;
            }

            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Error("开卡绑卡服务异常", "WeChatOpenAndBindCard-conn.Open", unionid_, submitData, ex, dbCmd.CommandText);
                return;
            }
            try
            {
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                AppInterfaceData.isVip = 0;
                //不根据微信unionid能找到会员卡信息
                //1.则检查手机号
                //2.检查身份证
                //-之后在走会员自动开卡流程
                int hascount = 0;
                // The local unionid check and the store resolution work as in WeChatOpenCard.
                // hascount stays 0 past this block, because a value of 1 returns at once.
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select 1 from WX_HYKHYXX where UNIONID=");
                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", submitData.unionid);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hascount = 1;
                }
                dr.Close();
                if (hascount == 1)
                {
                    msg = "该微信号已绑定";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    return;
                }
                if (storeId == 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select OPEN_MDID from WX_PUBLIC where PUBLICID=").Append(publicid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        storeId = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }
                string mddm = string.Empty;
                if (storeId >= 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("SELECT  MDID,MDDM FROM WX_MDDY WHERE MDID=").Append(storeId);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        mddm = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                }
                if (String.IsNullOrEmpty(mddm))
                {
                    getException = "开卡门店代码缺失";
                    msg = "开卡门店不存在！";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    Log_Error.Error("会员注册开卡", "WeChatOpenCard", storeId, publicid);
                    return;
                }
                int vipType = 0;
                string vipCardCode = string.Empty;
                int vipId = 0;
                string registerNo_ = submitData.birthDay;
                int registerSex_ = submitData.gender;
                string plateNo_ = submitData.cph;
                #region 检查身份证
                // ID-number duplicate check and birthday and gender derivation as in
                // WeChatOpenCard, with the same needs: at least 14 characters, and more than 17
                // for the gender.
                if (!string.IsNullOrEmpty(submitData.IDNumber))
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SFZBH=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SFZBH", "");
                    sql.Append(" and A.STATUS>=0 order by A.HYK_NO");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "SFZBH", submitData.IDNumber);
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        vipCardCode = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                    //已有贵宾卡返回,让用户选择绑定操作
                    if (vipCardCode != "")
                    {
                        string vipCode = "****" + vipCardCode.Substring(vipCardCode.Length - 4, 4);
                        msg = "身份证已有会员卡(" + vipCode + ")，请返回选择绑定！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    registerNo_ = submitData.IDNumber.Substring(6, 4) + "-" + submitData.IDNumber.Substring(10, 2) + "-" + submitData.IDNumber.Substring(12, 2);
                    string sex_ = "0";
                    if (!string.IsNullOrEmpty(submitData.IDNumber) && submitData.IDNumber.Length > 17)
                    {
                        sex_ = submitData.IDNumber.Substring(16, 1);
                        if (int.Parse(sex_) % 2 == 0)
                        {
                            registerSex_ = 1; //女 
                        }
                        else
                        {
                            registerSex_ = 0; //男
                        }
                    }
                }
                #endregion
                #region 检查手机号是否有会员卡并处理
                //获取库中手机号已经有会员卡返回
                string cardMobile_ = submitData.mobile;
                string cardEncMobile_ = string.Empty;
                // A local card found on the encrypted mobile is recorded in vipExistMobile and
                // vipId rather than stopping the request, as it does in WeChatOpenCard.
                Dictionary<int, string> vipExistMobile = new Dictionary<int, string>();
                try
                {
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(cardMobile_, dbCmd);
                }
                catch (Exception ex)
                {
                    //不返回客户端处理失败
                    getException = ex.Message;
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + cardMobile_ + ",sjhmjm=" + cardEncMobile_ + "\r\n" + getException + "\r\n");
                }
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" and A.STATUS>=0 order by HYK_NO");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    vipId = DbUtils.GetInt(dr, 0);
                    vipCardCode = DbUtils.GetString(dr, 1);
                    vipExistMobile.Add(vipId, vipCardCode);
                }
                dr.Close();
                if (vipExistMobile.Count > 1)
                {
                    //返回值 2 给客户端，客户端处理绑卡操作
                    msg = "";
                    returnData.code = 2;
                    returnData.note = "手机号已有" + vipExistMobile.Count.ToString() + "张会员卡，请返回选择绑定！";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = returnData;
                    return;
                }
                int recommandId_ = 0;
                // The referee is resolved as in WeChatOpenCard: a referee mobile must match an
                // active member, otherwise the submitted recommandId is used.
                if (!string.IsNullOrEmpty(submitData.refereeMobile))
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    sql.Append(" and A.STATUS>=0 order by HYK_NO");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", CrmEnCryptUtils.EncSJHM(submitData.refereeMobile, dbCmd));
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        recommandId_ = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                    //推荐人不存在 提示信息返回前台
                    if (!(recommandId_ > 0))
                    {
                        msg = "推荐人手机号码不存在，请重新填写！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                if (recommandId_ <= 0 && submitData.recommandId > 0)
                {
                    recommandId_ = submitData.recommandId;
                }
                #endregion
                #region 会员数据处理
                //是否已有会员数据，不需重新开卡
                Boolean hasCreate = false;
                // This request carries the member name in name, so it is copied to vipName before
                // the registration input is built.
                submitData.vipName = submitData.name;
                RegisterVipCard_R returnResult = null;
                Boolean isCrmCreateSuccess_ = false;
                // No CRM card: register one and set isCrmCreateSuccess_, so the opening promotion
                // applies. Exactly one card: bind it, with hasCreate true and code 1, and call the
                // CRM bind after the commit.
                if (crmCardInfos == null || crmCardInfos.Length == 0)
                {
                    hasCreate = false;
                    isCrmOk = false;
                    crmCardInfo = null;
                    RegisterVipCard_P inputParam = new RegisterVipCard_P();
                    inputParam.publicId = publicid;
                    inputParam.mobile = cardMobile_;
                    inputParam.vipName = submitData.vipName;
                    inputParam.birthday = registerNo_;
                    inputParam.cph = plateNo_;
                    inputParam.gender = registerSex_;
                    inputParam.address = string.Empty;
                    inputParam.idcard_code = submitData.IDNumber;
                    inputParam.e_mail = string.Empty;
                    inputParam.unionid = unionid_;
                    inputParam.openid = openid_;
                    inputParam.storecode = mddm;
                    inputParam.vipfromId = 3;
                    inputParam.tjrid = recommandId_;
                    if (!String.IsNullOrEmpty(submitData.refereeMobile))
                    {
                        inputParam.tjrmobile = submitData.refereeMobile;
                    }
                    isCrmOk = crmBll.SubmitRegisterVipCard(inputParam, out returnResult, out msg);
                    if (!isCrmOk)
                    {
                        Log_BllProc.Error("开卡绑卡,Crm注册接口失败！", "WeChatOpenAndBindCard-crmBll.SubmitRegisterVipCard", unionid_, inputParam, msg);
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    if (!(returnResult.vipId > 0))
                    {
                        msg = "会员注册,CRM处理失败！";
                        getException = "会员注册失败,Crm注册接口失败！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    // Set as soon as the CRM returns a member id, so the opening promotion below
                    // is chosen for a card the CRM has accepted.
                    isCrmCreateSuccess_ = true;
                    isCrmOk = crmBll.GetVipCardInfoById(returnResult.vipId, out crmCardInfo, out msg);
                    if (!(isCrmOk && crmCardInfo != null) || !(returnResult.vipId > 0))
                    {
                        Log_BllProc.Error("开卡绑卡,Crm注册成功，查询接口失败！", "WeChatOpenAndBindCard-crmBll.GetVipCardInfoById", unionid_, returnResult.vipId, msg);
                        msg = "会员注册失败！";
                        getException = "会员注册失败,Crm注册成功，查询接口失败！";
                        AppInterfaceData.info = msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    Log_BllProc.Info("开卡绑卡,Crm注册成功！", "WeChatOpenAndBindCard-crmBll.SubmitRegisterVipCard", inputParam, "crmCardInfo", crmCardInfo);
                }
                else {
                    returnData.code = 1;
                    crmCardInfo = crmCardInfos[0];
                    hasCreate = true;
                }
                //检查是否有效数据，避免无用会员数据写入
                Boolean hasVip = false;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Checks whether the member already has a local HYK_HYXX row, and logs it when it
                // does.
                sql.Append("select 1 from HYK_HYXX where HYID=").Append(crmCardInfo.vipId);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hasVip = true;
                    Log_BllProc.Info("开卡绑卡,微信库会员数据已存在！", "WeChatOpenAndBindCard-dbhasExistsHyxx", unionid_, crmCardInfo.vipId);
                }
                dr.Close();

                vipType = crmCardInfo.vipCardType;
                vipCardCode = crmCardInfo.vipCode;
                vipId = crmCardInfo.vipId;
                string vipCode_ = crmCardInfo.vipCode;
                DateTime validDate = DateTime.MinValue;
                DateTime.TryParse(crmCardInfo.validDate, out validDate);
                #endregion
                #region 促销活动
                string msg_1 = string.Empty;
                bool isMet = false;
                WeiXinOpenCardRuleBill wxRuleBill = null;
                WeiXinOpenCardRuleBillItem wxRuleBillItem = null;
                // The promotion mode follows the branch: 1 for a newly registered card, 2 for
                // binding an existing one. Exactly one of isCrmCreateSuccess_ and hasCreate is
                // true on any path that reaches here, so isMet comes from a single lookup.
                if (isCrmCreateSuccess_)
                {
                    //促销活动开卡送券
                    isMet = PromRuleSearcher.LookupPromOpenCardRule(out wxRuleBill, out wxRuleBillItem, dbCmd, 1, vipType, dateTime, publicid, storeId, AppHtml5InterfaceData.m_authId);
                    if (isMet)
                        isMet = PromProc.CardcheckLimit(out msg_1, dbCmd, vipId, unionid_, dateTime, wxRuleBill);
                }
                if (hasCreate)
                {
                    //微信绑卡发劵
                    isMet = PromRuleSearcher.LookupPromOpenCardRule(out wxRuleBill, out wxRuleBillItem, dbCmd, 2, vipType, dateTime, publicid, storeId, AppHtml5InterfaceData.m_authId);
                    if (isMet)
                        isMet = PromProc.CardcheckLimit(out msg_1, dbCmd, vipId, unionid_, dateTime, wxRuleBill);
                }
                int bindjlbh = 0;
                #endregion
                // This method writes no WX_BINDCARDJL row, so the gift's trade number is the
                // newest existing binding number for this unionid, openid and member. When there
                // is none, it stays 0.
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select JYBH from WX_BINDCARDJL  ");
                sql.Append(" where UNIONID = ");
                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                sql.Append(" AND  OPENID = ");
                DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                sql.Append(" and HYID=").Append(vipId);
                sql.Append(" ORDER BY JYBH DESC");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", openid_);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    bindjlbh = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                System.Data.Common.DbTransaction dbtr = conn.BeginTransaction();
                try
                {
                    // Every write below runs in this transaction. The CRM bind call comes only
                    // after the commit.
                    dbCmd.Transaction = dbtr;
                    //新增微信和会员卡关联关系
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    // Same WX_UNION update-then-insert as in WeChatOpenCard, including the store
                    // column.
                    sql.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(storeId);
                    sql.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                    sql.Append(" and OPENID=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                    sql.Append(" and PUBLICID=").Append(publicid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", openid_);
                    if (dbCmd.ExecuteNonQuery() == 0)
                    {
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                        sql.Append(" values (");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        sql.Append(",").Append(publicid).Append(",").Append(storeId).Append(")");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", openid_);
                        dbCmd.ExecuteNonQuery();
                    }
                    //绑定微信逻辑
                    if (hascount == 0)
                    {
                        #region 保存会员车牌号
                        // The plate is saved for every request that reaches this point, whether
                        // the card is new or existing.
                        if (plateNo_ != null && plateNo_.Length > 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into WX_PLATENO");
                            sql.Append(" (UNIONID,PLATENO) values(");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "PLATENO", "");
                            sql.Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "PLATENO", plateNo_);
                            dbCmd.ExecuteNonQuery();
                        }
                        #endregion
                        #region 发劵
                        WeChatMemberCardInfo memberCard = new WeChatMemberCardInfo();
                        memberCard.vipId = vipId;
                        memberCard.vipType = vipType;
                        memberCard.cardCode = vipCode_;
                        // The gift is issued with trade type 5 and the 微信开卡 label in both modes.
                        // Any text the helpers leave in msg rolls back the transaction at the
                        // commit gate below.
                        if (isMet)
                        {
                            isMet = PromProc.CardconformLimit(out msg, dbCmd, wxRuleBillItem, AppHtml5InterfaceData, vipId, vipType, dateTime, wxRuleBill);
                            if (isMet)
                            {
                                AppPrize prize = new AppPrize();
                                prize.Inx = -1;
                                prize.GiftGroupId = wxRuleBillItem.giftGroupId;
                                prize.GiftGroupNumber = 1;
                                isMet = PromProc.WeChatSubmitGiftGroupNoLimit(out msg, prize, 5, storeId, dbCmd, bindjlbh,
                                wxRuleBill.prizeValidDate, 4, "微信开卡", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, memberCard);
                                if (isMet)
                                {
                                    ReturnXML = wxRuleBill.billNote;
                                }
                                else
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                }
                            }
                        }
                        #endregion

                        //绑定会员卡成功后，更新unionid到wx_choicehyk里
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        // Points the unionid's selected-card entry at the member, inserting it
                        // when missing.
                        sql.Append(" update WX_CHOICEHYK set HYID=").Append(vipId);
                        sql.Append(" where UNIONID=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                            sql.Append("values(");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            sql.Append(",").Append(vipId);
                            sql.Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            dbCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        msg = "该微信号已绑定过!";
                        AppInterfaceData.isVip = 1; //已开卡绑卡
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    #region 拉新的互赠有礼
                    try
                    {
                        int rulebillId_ = 0;
                        // Referral reward, as in WeChatOpenCard, using the newest active referral
                        // rule for today's database date.
                        if (recommandId_ > 0 || !string.IsNullOrEmpty(submitData.refereeMobile))
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                            DbUtils.SpellSqlParameter(dbCmd.Connection, sql, " and ", "SJ", "");
                            sql.Append(" between KSRQ and JSRQ order by JLBH desc");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "SJ", dateTime.Date);
                            dr = dbCmd.ExecuteReader();
                            if (dr.Read())
                            {
                                rulebillId_ = DbUtils.GetInt(dr, 0);
                            }
                            dr.Close();
                            dbCmd.Parameters.Clear();
                            if (rulebillId_ > 0)
                            {
                                WeChatShareRuleBill weChatRuleBill = new WeChatShareRuleBill();
                                weChatRuleBill = PromRuleSearcher.ShareRulePool.GetRule(rulebillId_, AppHtml5InterfaceData.m_authId);
                                WeChatShareRuleBillItem wxrulebillItem_ = new WeChatShareRuleBillItem();
                                //核查是否已经发过同一规则的劵给推荐用户
                                int hasCount_ = 0;
                                if (weChatRuleBill != null && weChatRuleBill.item != null && weChatRuleBill.item.Count > 0)
                                {
                                    sql.Length = 0;
                                    dbCmd.Parameters.Clear();
                                    sql.Append(" select count(*) from  MOBLE_CARD_LXJL where LXHYID=").Append(recommandId_);
                                    sql.Append(" and GZJLBH=").Append(rulebillId_);
                                    dbCmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                    dr = dbCmd.ExecuteReader();
                                    if (dr.Read())
                                    {
                                        hasCount_ = DbUtils.GetInt(dr, 0);
                                    }
                                    dr.Close();
                                    wxrulebillItem_ = weChatRuleBill.item[0];
                                #region 分享发劵
                                //微信分享发劵次数
                                sql.Length = 0;
                                dbCmd.Parameters.Clear();
                                int lqfs_ = 0;
                                sql.Append("select  YFFSL from MOBILE_CARDLXZX  where JLBH=").Append(weChatRuleBill.item[0].ruleId);
                                sql.Append(" and XH =").Append(weChatRuleBill.item[0].inx);
                                dbCmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                dr = dbCmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    lqfs_ = DbUtils.GetInt(dr, 0);
                                }
                                dr.Close();
                                dbCmd.Parameters.Clear();
                                int limitPeople_ = 0;
                                limitPeople_ = weChatRuleBill.item[0].limitPeople - lqfs_;
                                if (limitPeople_ > 0)
                                {
                                    // Same per-referrer cap as in WeChatOpenCard: the gift is
                                    // allowed while the referrer's record count under this rule is
                                    // at most hylxxzrs.
                                    if (!(hasCount_ > wxrulebillItem_.hylxxzrs))
                                    {
                                        #region 更新微信发劵交易表
                                        int hycard_ = 0; string vipcardcode_ = string.Empty;
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append(" select hyk_no,hyktype from HYK_HYXX where hyid=").Append(recommandId_);
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        dr = dbCmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            hycard_ = DbUtils.GetInt(dr, 1);
                                            vipcardcode_ = DbUtils.GetString(dr, 0);
                                        }
                                        dr.Close();
                                        WeChatMemberCardInfo memberCard_ = new WeChatMemberCardInfo()
                                        {
                                            vipId = recommandId_,
                                            vipType = hycard_,
                                            cardCode = vipcardcode_
                                        };
                                        AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
                                        appHtml5Interface.publicid = AppHtml5InterfaceData.publicid;
                                        appHtml5Interface.openid = recommandId_.ToString();
                                        appHtml5Interface.unionid = recommandId_.ToString();
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append("SELECT W.UNIONID,U.OPENID FROM WX_HYKHYXX W,WX_UNION U WHERE W.UNIONID=U.UNIONID ");
                                        sql.Append(" AND U.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                                        sql.Append(" AND W.HYID =").Append(recommandId_);
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        dr = dbCmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            appHtml5Interface.unionid = DbUtils.GetString(dr, 0);
                                            appHtml5Interface.openid = DbUtils.GetString(dr, 1);
                                        }
                                        dr.Close();
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;

                                        sql.Append(" insert into MOBLE_CARD_LXJL(LXHYID,DJSJ,BLXUNIONID,BLXHYID,BLXRNC,GZJLBH) values(");
                                        sql.Append(recommandId_);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "BLXUNIONID", "");
                                        sql.Append(",").Append(vipId);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "BLXRNC", "");
                                        sql.Append(",").Append(rulebillId_);
                                        sql.Append(")");
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "BLXUNIONID", unionid_);
                                        DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "BLXRNC", crmCardInfo.vipName);
                                        dbCmd.ExecuteNonQuery();
                                        int lqJylsh = SeqGenerator.GetSeq("CRMDB", "MOBILE_CARDLX_LQJL", 1);
                                        dbCmd.Parameters.Clear();
                                        sql.Length = 0;
                                        //'新购'时：第一次插入的记录不会判定(JLBH,XH,HYID)重复
                                        //'升级'时：两张卡分别插入记录，如果会员有两张卡，对于两张卡记录的tjrid相同，
                                        //判定(JLBH,XH,HYID)重复可能成立，所以先更新再插入
                                        sql.Append("update MOBILE_CARDLX_LQJL set JLBH = JLBH where JLBH=").Append(weChatRuleBill.billId);
                                        sql.Append(" and HYID=").Append(vipId);
                                        sql.Append(" and XH=").Append(wxrulebillItem_.inx);
                                        dbCmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                        // Zero matched rows means no receive record exists yet for
                                        // this rule, item and member, so one is inserted.
                                        // Otherwise the existing row is kept and only the gift
                                        // step runs.
                                        if (dbCmd.ExecuteNonQuery() == 0)
                                        {
                                            dbCmd.Parameters.Clear();
                                            sql.Length = 0;
                                            sql.Append("insert into MOBILE_CARDLX_LQJL(JLBH,XH,HYID,LBID,LBMC,MDID,JYBH,DJSJ)");
                                            sql.Append(" values(").Append(weChatRuleBill.billId);
                                            sql.Append(",").Append(wxrulebillItem_.inx);
                                            sql.Append(",").Append(vipId);
                                            sql.Append(",").Append(wxrulebillItem_.giftGroupId);
                                            DbUtils.SpellSqlParameter(dbCmd.Connection, sql, ",", "LBMC", "");
                                            sql.Append(",").Append(weChatRuleBill.stroreId);
                                            sql.Append(",").Append(lqJylsh);
                                            DbUtils.SpellSqlParameter(dbCmd.Connection, sql, ",", "DJSJ", "");
                                            sql.Append(")");
                                            dbCmd.CommandText = sql.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "LBMC", wxrulebillItem_.giftName);
                                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                                            dbCmd.ExecuteNonQuery();
                                        }
                                        isMet = PromProc.CardconformLimitLX(out msg, dbCmd, wxrulebillItem_, weChatRuleBill);
                                        if (isMet)
                                        {
                                            AppPrize prize = new AppPrize();
                                            prize.Inx = -1;
                                            prize.GiftGroupId = wxrulebillItem_.giftGroupId;
                                            prize.GiftGroupNumber = 1;
                                            // The referral gift goes to the referrer with trade
                                            // type 11. A failure leaves text in msg, which rolls
                                            // back the whole transaction.
                                            isMet = PromProc.WeChatSubmitGiftGroupNoLimit(out msg, prize, 11, weChatRuleBill.stroreId, dbCmd, lqJylsh, weChatRuleBill.prizeValidDate, 4, "微信拉新", 0, 1, CrmPubUtils.crmType.JFBDD, appHtml5Interface, memberCard_);
                                            if (!isMet)
                                            {
                                                //微信分享发劵失败
                                                AppInterfaceData.apiStatus = 1;
                                                AppInterfaceData.info = msg;
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                #endregion
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rolls back every write of the call, including the link rows, and
                        // returns.
                        dbtr.Rollback();
                        msg = "微信处理出错";
                        AppInterfaceData.apiStatus = 1;
                        Log_Error.Error("会员开卡绑卡", "WeChatOpenAndBindCard-拉新异常", unionid_, vipId, ex.ToString(), dbCmd.CommandText);
                        return;
                    }
                    #endregion
                    #region 绑卡执行流程判断
                    // Commits first, then calls the CRM bind for an existing card. The local
                    // writes are already permanent when SubmitBindVipCard runs, so a CRM failure
                    // returns an error while the local rows stay in place.
                    if (msg.Length > 0) {
                        dbtr.Rollback();
                    } else {
                        dbtr.Commit();
                        if (hasCreate)
                        {
                            //通过crm提交绑卡接口
                            isCrmOk = false;
                            msg = string.Empty;
                            BindVipCard_R bindResult = null;
                            BindVipCard_P bindPara = new BindVipCard_P();
                            bindPara.unionId = AppHtml5InterfaceData.unionid;
                            // The CRM bind uses the mobile and card number from the CRM record,
                            // not the submitted mobile, and sends an empty plate.
                            bindPara.mobile = crmCardInfo.mobile;
                            bindPara.vipCode = crmCardInfo.vipCode;
                            bindPara.plateNo = string.Empty;
                            isCrmOk = crmBll.SubmitBindVipCard(bindPara, out bindResult, out msg);
                            if (!isCrmOk)
                            {
                                AppInterfaceData.info = msg;
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.isVip = 0;
                                return;
                            }
                            Log_BllProc.Info("开卡绑卡-crm绑定新卡", "WeChatOpenAndBindCard", crmCardInfo.vipId, bindPara, isCrmOk, bindResult, msg);
                            // msg is cleared so that the final check returns returnData as a
                            // success.
                            msg = string.Empty;
                        }
                    }
                    // note carries the promotion's billNote when a gift was issued, otherwise an
                    // empty string.
                    returnData.note = ReturnXML;
                    #endregion
                }
                catch (Exception ex)
                {
                    dbtr.Rollback();
                    msg = "微信处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    Log_Error.Info("开卡绑卡,微信处理出错！", "WeChatOpenAndBindCard-Exception-DB", unionid_, ex, dbCmd.CommandText);
                    return;
                }
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Info("开卡绑卡,微信处理出错！", "WeChatOpenAndBindCard-Exception-ALL", unionid_, ex, dbCmd.CommandText);
                return;
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            else
                AppInterfaceData.data = returnData;
        }
        /// <summary>
        /// [微信领取码]
        /// </summary>
        public static void WeChatCheckIsGetCard(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData) {
            // Reports whether the WeChat user already holds a card bound by code. IsVip becomes
            // true only when the public account's bj_yjkk is 1 and WX_HYKHYXX has a non-empty
            // BINDCODE for the session unionid. When bj_yjkk is not 1, IsVip is set to false.
            string msg = string.Empty;
            opencodecard obj = new opencodecard();
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // A failed open is rethrown to the caller as a MyDbException instead of filling
                // AppInterfaceData.
                throw new EVVONEX.Pub.MyDbException(ex.Message, true);
            }
            try
            {
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                AppInterfaceData.isVip = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select bj_yjkk from wx_public where publicid=").Append(AppHtml5InterfaceData.publicid);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    obj.bj_yjkk = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // When the flag is 1 but no bound code exists, IsVip keeps the value opencodecard
                // starts with.
                if (obj.bj_yjkk == 1)
                {
                    int hascount1 = 0;
                    sql.Length = 0;
                    dbCmd.Parameters.Clear();
                    string bindcode = string.Empty;
                    sql.Append("select BINDCODE,HYID from WX_HYKHYXX where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hascount1 = 1;
                        bindcode = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();
                    if (hascount1 == 1 && bindcode.Length > 0)
                    {
                        obj.IsVip = true;
                    }
                }
                else {
                    obj.IsVip = false;
                }
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatMobileIsVip:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                // The error path returns without assigning data.
                return;
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            AppInterfaceData.data = obj;
        }
        /// <summary>
        /// [微信领取码开卡]
        /// 1.根据unionid到微信库查询绑定码
        /// 2.调用激活接口
        /// 3.写微信库操作( WX_CARDLQJL , WX_HYKHYXX )
        /// </summary>
        public static void WeChatOpenCodeCard(out CrmAppInterface AppInterfaceData, WeChatOpenCodeCard submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Activates a WeChat membership card after the card-receive callback. The callback's
            // openid must equal the session openid, and its card_id must equal the configured
            // card_id. Only a unionid that is linked to a member but has no BINDCODE goes on: the
            // card number is read, an ActivateCard request is posted to the configured message
            // service, and on an ok result the receive record and the BINDCODE and CARDID columns
            // are written in one transaction. If those writes throw, an unActivateCard request
            // with the same payload is sent.
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            string unionid_ = AppHtml5InterfaceData.unionid;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            IsPrize returnData = new IsPrize();
            int recommandid = 0;
            ICrmBLL crmBll = new ICrmBLL();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                throw new EVVONEX.Pub.MyDbException(ex.Message, true);
            }
            try
            {
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                AppInterfaceData.isVip = 0;
                #region 检查参数
                // card_id is read from AppSettings. When the key is missing the value is null, and
                // any non-null submitted card_id is then rejected.
                string card_id = System.Configuration.ConfigurationManager.AppSettings["card_id"];
                //请求参数validate
                if (submitData.openid != AppHtml5InterfaceData.openid)
                {
                    msg = "腾讯回传openid和获取openid不一致";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    return;
                }
                if (submitData.card_id != card_id)
                {
                    msg = "腾讯回传card_id和获取card_id不一致";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    return;
                }
                #endregion
                int hascount1 = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                string bindcode = string.Empty;
                int hyid = 0;
                sql.Append("select BINDCODE,HYID from WX_HYKHYXX where UNIONID=");
                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    hascount1 = 1;
                    bindcode = DbUtils.GetString(dr, 0);
                    hyid = DbUtils.GetInt(dr, 1);
                }
                dr.Close();
                //如果存在用户则直接开卡
                if (hascount1 == 1 && bindcode.Length == 0)
                {
                    //检查微信用户数据
                    string hycode = string.Empty;
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A where A.HYID= ").Append(hyid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hycode = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                    //微信激活升级码
                    CrmAppInterface webObject = new CrmAppInterface();
                    WeChatGetVipCardInfo crmCardInfo = new WeChatGetVipCardInfo();
                    crmCardInfo.membership_number = hycode;
                    crmCardInfo.vipID = hyid;
                    crmCardInfo.card_id = submitData.card_id;
                    crmCardInfo.code = submitData.code;
                    string crmCardId_ = string.Empty;
                    string postData = string.Empty;
                    webObject.data = crmCardInfo;
                    // The serialized CrmAppInterface, carrying the card info in data, is kept in
                    // postData and sent again unchanged for the undo call.
                    postData = JsonConvert.SerializeObject(webObject);
                    string url = System.Configuration.ConfigurationManager.AppSettings["SendWebMessageUrl"] + "?func=ActivateCard";
                    bool isOk = SendHttpPostRequest(out msg, url, postData, out crmCardId_);
                    Token1 unioCard = new Token1();
                    //{"result":"false","errCode":"FAIL","errMessage":"会员id不匹配","SuccessMsg":""}
                    unioCard = JsonConvert.DeserializeObject<Token1>(crmCardId_);
                    // The receive-record number is drawn before the activation result is checked,
                    // so a failed activation still uses up one sequence value.
                    int wxcarklqjlbh = SeqGenerator.GetSeq("CRMDB", "WX_CARDLQJL", 1);
                    // Activation counts as done only when the POST succeeded and result is the
                    // text ok. Otherwise msg becomes the service's errMessage, or a generic text
                    // when errCode is empty, and is logged.
                    if (isOk && unioCard.result == "ok")
                    {
                        try
                        {
                            System.Data.Common.DbTransaction dbtr = conn.BeginTransaction();
                            //处理微信会员数据写入操作
                            try
                            {
                                // The receive record and the code columns are written in one
                                // transaction, so either both are stored or neither is.
                                dbCmd.Transaction = dbtr;
                                //写交易表
                                dbCmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append("insert into WX_CARDLQJL(JLBH,OPENID,CARDID,DJSJ,CODE,HYID,HYK_NO,UNIONID)");
                                sql.Append("values(").Append(wxcarklqjlbh);
                                DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "CARDID", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "CODE", "");
                                sql.Append(",").Append(crmCardInfo.vipID);
                                DbUtils.SpellSqlParameter(conn, sql, ",", "HYK_NO", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "UNIONID", "");
                                sql.Append(")");
                                dbCmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "CARDID", submitData.card_id);
                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "CODE", submitData.code);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "HYK_NO", crmCardInfo.membership_number);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                dbCmd.ExecuteNonQuery();
                                //写库逻辑
                                dbCmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" update  WX_HYKHYXX set  BINDCODE=");
                                DbUtils.SpellSqlParameter(conn, sql, "", "BINDCODE", "");
                                DbUtils.SpellSqlParameter(conn, sql, ",", "BINDCARDTIME", "=");
                                sql.Append(", CARDID=");
                                DbUtils.SpellSqlParameter(conn, sql, "", "CARDID", "");
                                sql.Append(" where UNIONID=");
                                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                                dbCmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "BINDCODE", submitData.code);
                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "BINDCARDTIME", dateTime);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "CARDID", submitData.card_id);
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", unionid_);
                                // Exactly one updated row is expected. Any other count inserts a
                                // new link row carrying the bound code and card id.
                                if (dbCmd.ExecuteNonQuery() != 1)
                                {
                                    dbCmd.Parameters.Clear();
                                    sql.Length = 0;
                                    sql.Append("insert into WX_HYKHYXX(UNIONID,HYID,BINDCARDTIME,BINDCODE,CARDID)");
                                    sql.Append(" values (");
                                    DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                                    sql.Append(",").Append(recommandid);
                                    DbUtils.SpellSqlParameter(conn, sql, ",", "BINDCARDTIME", "");
                                    DbUtils.SpellSqlParameter(conn, sql, ",", "BINDCODE", "");
                                    DbUtils.SpellSqlParameter(conn, sql, ",", "CARDID", "");
                                    sql.Append(" )");
                                    dbCmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "BINDCARDTIME", dateTime);
                                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "BINDCODE", submitData.code);
                                    DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "CARDID", submitData.card_id);
                                    dbCmd.ExecuteNonQuery();
                                }
                                if (msg.Length > 0)
                                    dbtr.Rollback();
                                else
                                    dbtr.Commit();
                            }
                            catch (Exception ex)
                            {
                                dbtr.Rollback();
                                msg = "微信处理出错";
                                if (ex is EVVONEX.Pub.MyDbException)
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                    getException = msg + " " + ex.Message;
                                }
                                else
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                                }
                                // Rethrowing sends control to the outer catch, which asks the
                                // service to undo the activation.
                                throw;
                            }
                        }
                        catch(Exception ex)
                        {
                            //撤销激活
                            string url_ = System.Configuration.ConfigurationManager.AppSettings["SendWebMessageUrl"] + "?func=unActivateCard";
                            // Sends the undo request with the same payload. Its outcome is not
                            // reported to the client, whose info shows the local error text.
                            bool isOk_ = SendHttpPostRequest(out getException, url_, postData, out crmCardId_);
                            if (ex is EVVONEX.Pub.MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                getException = msg + " " + ex.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                            }
                        }
                    }
                    else
                    {
                        //处理微信服务出错
                        if (unioCard.errCode == "")
                            msg = "微信处理错误";
                        else
                            msg = unioCard.errMessage;
                        CrmPubUtils.WriteErrorLog("WeChatOpenCODECard:unioCard.errCodeonid=" + unioCard.errCode + ",time=" + unioCard.errMessage + "\r\n" + getException + "\r\n");
                    }
                }
                // A unionid whose code is already bound is reported as a member, with isVip 1.
                if (hascount1 == 1 && bindcode.Length > 0)
                {
                    msg = "该微信号已绑定";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1; //已开卡绑卡
                    return;
                }
            }
            catch (Exception e)
            {
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            else
                AppInterfaceData.data = returnData;
        }
        /// <summary>
        /// [微信验证短信验证码接口]
        /// </summary>
        public static void WeChatSendVerifycodeAL(out CrmAppInterface AppInterfaceData, WeChatSendVerifyCode submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Sends a six-digit SMS verification code to a mobile, at most once per configured
            // validity window. sendType 0 first refuses mobiles that already hold an active card
            // of the account's opening card type. sendType 1 collects the mobile's card numbers
            // into returnData.item, with a CRM lookup as fallback. The code is stored in
            // WX_SENDVERIGYCODE and sent inside one transaction, so a failed send leaves no row
            // behind. This variant builds the message from the AppSettings keys msg_type and
            // msg_templateCode.
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            WeChatSendVerifyCodeBack returnData = new WeChatSendVerifyCodeBack();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSendVerifycode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            try
            {
                int publicid = AppHtml5InterfaceData.publicid;
                // jyzx is the card type that self-service opening creates for this public account.
                // Only cards of that type count as duplicates for sendType 0.
                int jyzx = CrmPubUtils.GetOpenCardType(dbCmd, publicid);
                string mobile = submitData.mobile;
                string cardEncMobile_ = string.Empty;
                // EncSJHM is tried twice. If the second attempt also throws, the exception reaches
                // the outer catch and the call fails with a generic message. An empty result is
                // only logged.
                try
                {
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(mobile, dbCmd);
                }
                catch
                {
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(mobile, dbCmd);
                }
                if (string.IsNullOrEmpty(cardEncMobile_))
                {
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + mobile + ",sjhmjm=" + cardEncMobile_ + "\r\n" + getException + "\r\n");
                }
                //短信验证码
                if (submitData.sendType==0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYKTYPE from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    sql.Append(" and A.STATUS>=0");
                    dbCmd.CommandText = sql.ToString();
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                    dr = dbCmd.ExecuteReader();
                    // Any active card of the opening type on the encrypted mobile stops the
                    // request; cards of other types are allowed.
                    while (dr.Read())
                    {
                        int jyzx1 = DbUtils.GetInt(dr, 0);
                        if (jyzx1 == jyzx)
                        {
                            msg = "该手机号已存在！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                    }
                    dr.Close();
                    dbCmd.Parameters.Clear();
                }
                else if (submitData.sendType == 1) {
                    //语音验证码
                    if (returnData.item == null) returnData.item = new List<WeChatSendVerifyCodeBacklist>();
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID ");
                    sql.Append(" and A.STATUS>=0");
                    sql.Append(" and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    dbCmd.CommandText = sql.ToString();
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                    dr = dbCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatSendVerifyCodeBacklist dataStruct = new WeChatSendVerifyCodeBacklist();
                        dataStruct.hycode = DbUtils.GetString(dr, 0);
                        dataStruct.hykjf = 0;
                        returnData.item.Add(dataStruct);
                    }
                    dr.Close();
                    dbCmd.Parameters.Clear();
                    // With no local card, the CRM record is used: hycode receives the CRM mobile
                    // and hykjf its valid points. The msg this call assigns is overwritten later
                    // by the send result or the rate-limit text.
                    if (returnData.item.Count == 0) {
                        ICrmBLL crmBll = new ICrmBLL();
                        VipCardInfo crmCardInfo = null;
                        Boolean isCrmOk = crmBll.GetVipCardInfoByMobile(mobile, out crmCardInfo, out msg);
                        if (isCrmOk && crmCardInfo != null && crmCardInfo.vipId > 0)
                        {
                            WeChatSendVerifyCodeBacklist dataStruct = new WeChatSendVerifyCodeBacklist();
                            dataStruct.hycode = crmCardInfo.mobile;
                            dataStruct.hykjf = crmCardInfo.validPoint;
                            returnData.item.Add(dataStruct);
                        }
                    }
                }
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                int DbTimestamp = CrmPubUtils.ConvertDateTimeInt(dateTime);
                DateTime DbDate = DateTime.MinValue;
                string erm1 = string.Empty;
                // The 120-second default is replaced by VerifyTime from the WeChat configuration.
                // This one value is both the minimum resend interval and the lifetime shown to the
                // user.
                int nowVerifyTime = 120;
                CrmConfig configStruct = CrmPubUtils.GetWechatBfconfig(dbCmd);
                nowVerifyTime = configStruct.VerifyTime;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Finds the latest code sent to this mobile, by highest JYBH. This table stores
                // the plain mobile, so the lookup uses mobile rather than the encrypted value.
                sql.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                sql.Append(" SJHM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" order by JYBH desc");
                dbCmd.CommandText = sql.ToString();
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "SJHM", mobile);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    DbDate = DbUtils.GetDateTime(dr, 0);
                    erm1 = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                int timestamp = CrmPubUtils.ConvertDateTimeInt(DbDate);
                string verify_code = "";
                // The code is built from three random parts of two digits each. The first is the
                // first two characters of a number in 10 to 999, the second the first two of a
                // number in 1000 to 4999 (so 10 to 49), and the third a number in 0 to 99 padded
                // to two digits. Example: 57, 3821 and 4 give 57 + 38 + 04 = 573804. The first
                // digit is never 0.
                RandomNumberGenerator rand = RandomNumberGenerator.Create();
                string rand1 = NextSecureInt(rand, 10, 1000).ToString();
                string rand2 = NextSecureInt(rand, 1000, 5000).ToString();
                verify_code += rand1.Substring(0, 2);
                verify_code += rand2.Substring(0, 2);
                verify_code += NextSecureInt(rand, 0, 100).ToString("D2");
                // With no earlier row, DbDate is DateTime.MinValue; if its converted timestamp is
                // negative, it is replaced by 10000 before the comparison.
                if (timestamp < 0) timestamp = 10000;
                // A new code is allowed only when more than nowVerifyTime seconds have passed
                // since the last one. Example: VerifyTime 120, last send stamped 5000 and now 5100
                // gives 100, which is not above 120, so the request is refused.
                if (DbTimestamp - timestamp > nowVerifyTime)
                {
                    System.Data.Common.DbTransaction dbtr_2 = conn.BeginTransaction();
                    try
                    {
                        dbCmd.Transaction = dbtr_2;
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" insert into WX_SENDVERIGYCODE");
                        sql.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        sql.Append(" values");
                        sql.Append(" (");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "YZM", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "PUBLICID", "");
                        sql.Append(" )");
                        dbCmd.CommandText = sql.ToString();
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", submitData.unionid);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "YZM", verify_code);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", submitData.openid);
                        DbUtils.AddIntInputParameterAndValue(dbCmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        dbCmd.ExecuteNonQuery();
                        //发送短信验证码
                        string msg_type_ = "0";
                        string templateCode = string.Empty;
                        string sendMsg_ = string.Empty;
                        // msg_type is 0 when the key is missing, and the full sentence with the
                        // code and its lifetime in seconds is sent. Any other value sends template
                        // parameters instead. When the project setting matches, that is a JSON
                        // array of the code and the lifetime in whole minutes (120 seconds gives
                        // 2); otherwise it is a JSON object holding the code.
                        if (System.Configuration.ConfigurationManager.AppSettings["msg_type"] != null)
                        {
                            msg_type_ = System.Configuration.ConfigurationManager.AppSettings["msg_type"].ToString();
                        }
                        if (msg_type_.Equals("0"))
                        {
                            sendMsg_ = "尊敬的会员，您的验证码为" + verify_code + "，有效时间" + nowVerifyTime.ToString() + "秒。";
                        }
                        else {
                            if (System.Configuration.ConfigurationManager.AppSettings["msg_templateCode"] != null) {
                                 templateCode = System.Configuration.ConfigurationManager.AppSettings["msg_templateCode"].ToString();
                            }
                            if (System.Configuration.ConfigurationManager.AppSettings["project"] != null && System.Configuration.ConfigurationManager.AppSettings["project"].ToString() == "meldetorbh")
                            {
                                sendMsg_ = "[\"" + verify_code.ToString() + "\",\"" + (nowVerifyTime / 60).ToString() + "\"]";
                            }
                            else
                            {
                                sendMsg_ = "{\"code\":\"" + verify_code.ToString() + "\"}";
                            }
                        }
                        // SendShortMessage always assigns msg. On success msg is cleared, so only
                        // a failure's text decides the rollback.
                        bool isOk_ = CrmPubUtils.SendShortMessage(templateCode, mobile, sendMsg_, out msg);
                        if (isOk_) { msg = string.Empty; }
                        // Rolling back after a failed send removes the stored code, so the rate
                        // limit does not block the next attempt.
                        if (msg.Length > 0)
                            dbtr_2.Rollback();
                        else
                        {
                            dbtr_2.Commit();
                            erm1 = verify_code;
                            // life tells the client how many seconds the code stays valid.
                            returnData.life = nowVerifyTime;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        msg = "微信服务处理出错";
                        dbtr_2.Rollback();
                        Log_Error.Error("发送验证短信-DB", "WeChatSendVerifyCode", submitData, ex.ToString(), dbCmd.CommandText);
                    }
                }
                else
                {
                    msg = nowVerifyTime.ToString() + "秒内，您发过验证码了，请稍后再试！";
                }

            }
            catch (System.Exception ex)
            {
                msg = "微信服务处理出错";
                Log_Error.Error("发送验证短信-ALL", "WeChatSendVerifyCode", submitData, ex.ToString(), dbCmd.CommandText);
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            // Every path that reaches here returns returnData, with the error in info when msg is
            // set.
            AppInterfaceData.data = returnData;
        }
        /// <summary>
        /// [微信验证短信验证码接口]
        /// </summary>
        public static void WeChatSendVerifycode(out CrmAppInterface AppInterfaceData, WeChatSendVerifyCode submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Same flow as WeChatSendVerifycodeAL, with SQL logging added. The SMS uses the
            // template code from CrmAppServerPlatform.CrmConfig and sends the bare six-digit code
            // as its content.
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            WeChatSendVerifyCodeBack returnData = new WeChatSendVerifyCodeBack();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSendVerifycode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            try
            {
                int publicid = AppHtml5InterfaceData.publicid;
                // Opening card type of the public account; only cards of this type block a
                // sendType 0 request.
                int jyzx = CrmPubUtils.GetOpenCardType(dbCmd, publicid);
                string mobile = submitData.mobile;
                string cardEncMobile_ = string.Empty;
                try
                {
                    // Tried twice, as in WeChatSendVerifycodeAL; a second failure ends in the
                    // outer catch.
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(mobile, dbCmd);
                }
                catch
                {
                    cardEncMobile_ = CrmEnCryptUtils.EncSJHM(mobile, dbCmd);
                }
                if (string.IsNullOrEmpty(cardEncMobile_))
                {
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + mobile + ",sjhmjm=" + cardEncMobile_ + "\r\n" + getException + "\r\n");
                }
                //短信验证码
                if (submitData.sendType == 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYKTYPE from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    sql.Append(" and A.STATUS>=0");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                    dr = dbCmd.ExecuteReader();
                    // The first active card of the opening type on this encrypted mobile stops the
                    // request with an error.
                    while (dr.Read())
                    {
                        int jyzx1 = DbUtils.GetInt(dr, 0);
                        if (jyzx1 == jyzx)
                        {
                            msg = "该手机号已存在！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                    }
                    dr.Close();
                    dbCmd.Parameters.Clear();
                }
                else if (submitData.sendType == 1)
                {
                    //语音验证码
                    if (returnData.item == null) returnData.item = new List<WeChatSendVerifyCodeBacklist>();
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID ");
                    sql.Append(" and A.STATUS>=0");
                    sql.Append(" and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", cardEncMobile_);
                    dr = dbCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatSendVerifyCodeBacklist dataStruct = new WeChatSendVerifyCodeBacklist();
                        dataStruct.hycode = DbUtils.GetString(dr, 0);
                        dataStruct.hykjf = 0;
                        returnData.item.Add(dataStruct);
                    }
                    dr.Close();
                    dbCmd.Parameters.Clear();
                    // Falls back to the CRM record, whose mobile and valid points fill the single
                    // item.
                    if (returnData.item.Count == 0)
                    {
                        ICrmBLL crmBll = new ICrmBLL();
                        VipCardInfo crmCardInfo = null;
                        Boolean isCrmOk = crmBll.GetVipCardInfoByMobile(mobile, out crmCardInfo, out msg);
                        if (isCrmOk && crmCardInfo != null && crmCardInfo.vipId > 0)
                        {
                            WeChatSendVerifyCodeBacklist dataStruct = new WeChatSendVerifyCodeBacklist();
                            dataStruct.hycode = crmCardInfo.mobile;
                            dataStruct.hykjf = crmCardInfo.validPoint;
                            returnData.item.Add(dataStruct);
                        }
                    }
                }

                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                int DbTimestamp = CrmPubUtils.ConvertDateTimeInt(dateTime);
                DateTime DbDate = DateTime.MinValue;
                string erm1 = string.Empty;
                // Default lifetime in seconds, replaced by VerifyTime from the WeChat
                // configuration.
                int nowVerifyTime = 120;
                CrmConfig configStruct = CrmPubUtils.GetWechatBfconfig(dbCmd);
                nowVerifyTime = configStruct.VerifyTime;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                sql.Append(" SJHM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" order by JYBH desc");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                // WX_SENDVERIGYCODE is searched by the plain mobile, which is how the insert below
                // stores it.
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "SJHM", mobile);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    DbDate = DbUtils.GetDateTime(dr, 0);
                    erm1 = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                int timestamp = CrmPubUtils.ConvertDateTimeInt(DbDate);
                string verify_code = "";
                RandomNumberGenerator rand = RandomNumberGenerator.Create();
                // Same six-digit construction as in WeChatSendVerifycodeAL: two digits from each
                // of three random numbers.
                string rand1 = NextSecureInt(rand, 10, 1000).ToString();
                string rand2 = NextSecureInt(rand, 1000, 5000).ToString();
                verify_code += rand1.Substring(0, 2);
                verify_code += rand2.Substring(0, 2);
                verify_code += NextSecureInt(rand, 0, 100).ToString("D2");
                if (timestamp < 0) timestamp = 10000;
                // Same rate limit: only when more than nowVerifyTime seconds lie between the last
                // stored code and the database time.
                if (DbTimestamp - timestamp > nowVerifyTime)
                {
                    System.Data.Common.DbTransaction dbtr_2 = conn.BeginTransaction();
                    try
                    {
                        dbCmd.Transaction = dbtr_2;
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" insert into WX_SENDVERIGYCODE");
                        sql.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        sql.Append(" values");
                        sql.Append(" (");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "YZM", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "PUBLICID", "");
                        sql.Append(" )");
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", submitData.unionid);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "YZM", verify_code);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", submitData.openid);
                        DbUtils.AddIntInputParameterAndValue(dbCmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        dbCmd.ExecuteNonQuery();
                        //发送短信验证码
                        string templateCode = CrmAppServerPlatform.CrmConfig.msg_templateCode;
                        #region 发送短信
                        // msg is always assigned by the send call and is cleared on success, so
                        // only a failure rolls back the stored code.
                        bool isOk_ = CrmPubUtils.SendShortMessage(templateCode, mobile, verify_code, out msg);
                        if (isOk_) { msg = string.Empty; }
                        #endregion
                        if (msg.Length > 0)
                        {                            
                            dbtr_2.Rollback();
                        }
                        else
                        {
                            dbtr_2.Commit();
                            erm1 = verify_code;
                            // The commit keeps the stored code, and life reports its lifetime in
                            // seconds to the client.
                            returnData.life = nowVerifyTime;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        msg = "微信服务处理出错";
                        dbtr_2.Rollback();
                        Log_Error.Error("发送验证短信-DB", "WeChatSendVerifyCode", submitData, ex.ToString(), dbCmd.CommandText);
                    }
                }
                else
                {
                    msg = nowVerifyTime.ToString() + "秒内，您发过验证码了，请稍后再试！";
                }

            }
            catch (System.Exception ex)
            {
                msg = "微信服务处理出错";
                Log_Error.Error("发送验证短信-ALL", "WeChatSendVerifyCode", submitData, ex.ToString(), dbCmd.CommandText);
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            AppInterfaceData.data = returnData;
        }
        /// <summary>
        /// 注册&绑卡页面背景/信息
        /// </summary>
        public static void WeChatGetRegisterBindBackGround(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the registration and binding page images and brief texts configured in the
            // public account's WX_PUBLIC row. A missing row returns an empty
            // WeChatRegisterBindImage as success.
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatRegisterBindImage returnData = new WeChatRegisterBindImage();
            string getException = string.Empty;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // A failed open is rethrown as a MyDbException instead of being reported in
                // AppInterfaceData.
                throw new EVVONEX.Pub.MyDbException(ex.Message, true);
            }
            try
            {
                int publicid = AppHtml5InterfaceData.publicid;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select REG_IMG,BIND_IMG,REG_BFIEF,BAND_BRIEF from WX_PUBLIC where PUBLICID=").Append(publicid);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    returnData.registerImg = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    returnData.bindImg = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    returnData.registerBrief = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    returnData.bindBrief = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + e.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetRegisterBindBackGround:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                returnData = null;
            }
            AppInterfaceData.data = returnData;
        }

        /// <summary>
        /// [微信链接开卡接口]
        /// 1.根据身份证号、手机号检查是否已有会员卡
        /// 2.写微信库操作( WX_HYKHYXX , WX_UNION,  HYK_HYXX , HYK_GKDA)
        ///     WX_BINDCARDJL
        /// </summary>
        public static void WeChatOpenCardAPP(out CrmAppInterface AppInterfaceData, WeChatOpenCardAPP submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Opens a card entirely in the local database, without the CRM service. It chooses the
            // card type for the store and rejects ID numbers and mobiles that already have an
            // active card of that type. It then draws new member-id and card-number sequences and,
            // in one transaction, writes the WeChat links, HYK_HYXX, HYK_JFZH, HYK_GKDA and
            // WX_BINDCARDJL and issues the opening gift. It returns the new card number, an
            // encrypted QR payload and any WeChat card template id.
            string msg = string.Empty;
            string ReturnXML = string.Empty;
            int storeId = submitData.storeId;
            AppInterfaceData = new CrmAppInterface();
            WeChatAppOpenCard returnData = new WeChatAppOpenCard();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string getException = string.Empty;
            //[unionid,openid] 是绑定时确认的身份所以用对照关系确认身份而unionid所属信息的的真实性以wechat回传的为准
            string unionid_ = AppHtml5InterfaceData.unionid;
            int publicid = AppHtml5InterfaceData.publicid;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            try
            {
                //获取公众号对应配置信息
                WXZFConfig wXZFConfig = new WXZFConfig();
                // Copies the payment configuration of the matching public account. With no match,
                // wXZFConfig keeps its default values, and the template lookup below uses its
                // default appId.
                for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                {
                    if (AppHtml5InterfaceData.publicid == CrmAppServerPlatform.WXZFConfigs[i].publicid)
                    {
                        wXZFConfig.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                        wXZFConfig.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                        wXZFConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                        wXZFConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                        wXZFConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                        wXZFConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                        wXZFConfig.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                        break;
                    }
                }
                DateTime dateTime = DbUtils.GetDbServerTime(dbCmd);
                // t1 is the database time as an integer timestamp; it is embedded in the QR
                // payload at the end.
                int t1 = CrmPubUtils.ConvertDateTimeInt(dateTime);

                //公司号 
                AppInterfaceData.isVip = 0; //获取VIP绑定
                // gsh_ is the account's company number, and ybgdd_ the issuing location written as
                // YBGDD. gsh_ feeds the FXDW column whenever no store-specific distribution unit
                // applies.
                string gsh_ = CrmPubUtils.GetOpenCardCompony(dbCmd, publicid);
                int mdid_ = 0;
                string ybgdd_ = CrmPubUtils.GetOpenCardLocation(dbCmd, publicid);//发卡门店编号
                int openstroeid = 0;
                string openstoreid1 = string.Empty;
                string openstroeidname = string.Empty;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select MDID from WX_UNION where UNIONID=");
                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                sql.Append(" and OPENID=");
                DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                dr = dbCmd.ExecuteReader();
                // The store comes from the session's WX_UNION row, or else from the
                // OpenCardStoreId setting. int.Parse throws on a non-numeric setting, which ends
                // in the outer catch.
                if (dr.Read())
                {
                    openstroeid = DbUtils.GetInt(dr, 0);
                }
                else
                {
                    openstoreid1 = System.Configuration.ConfigurationManager.AppSettings["OpenCardStoreId"];
                    if (openstoreid1 != null)
                        openstroeid = int.Parse(openstoreid1);
                }
                dr.Close();
                int cardtype = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Card type: the submitted store's entry in WX_OPENCARDKLXDY when a store was
                // sent, else the entry of the store found above, else the account's default
                // opening card type.
                if (storeId != 0)// 如果微信有门店编号则采用微信门店编号查找           
                    sql.Append(" select HYKTYPE from WX_OPENCARDKLXDY where MDID=").Append(storeId);
                else
                    sql.Append(" select HYKTYPE from WX_OPENCARDKLXDY where MDID=").Append(openstroeid);//开卡等级
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    cardtype = DbUtils.GetInt(dr, 0);
                }
                else
                {
                    // The reader is closed before GetOpenCardType runs its own query on the same
                    // command.
                    dr.Close();
                    cardtype = CrmPubUtils.GetOpenCardType(dbCmd, publicid);
                }
                dr.Close();

                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select HYKNAME from HYKDEF where HYKTYPE = ").Append(cardtype);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    openstroeidname = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                }
                dr.Close();
                // tonday is the account's card-number prefix, used when the card number is built.
                string tonday = CrmPubUtils.GetOpenCardLeadingCode(dbCmd, publicid);//开卡码前缀
                // With no submitted store, the account's default opening store is used. With a
                // store, its distribution unit is read into mdid_ for the FXDW column.
                if (storeId == 0)
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select Open_MDID from WX_PUBLIC where PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        storeId = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }
                else
                {
                    dbCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select FXDWID from MDFXDW where MDID=").Append(submitData.storeId);
                    dbCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        mdid_ = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }

                string hasMemberCode = string.Empty;
                int recommandId_ = 0;

                dbCmd.Parameters.Clear();
                sql.Length = 0;
                // Duplicate checks are limited to the opening card type, so a card of another type
                // does not block this one. recommandId_ temporarily holds the member id found
                // here.
                sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A ,HYK_GRXX B where A.HYID=B.HYID and B.SFZBH=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SFZBH", "");
                sql.Append(" and A.HYKTYPE=").Append(cardtype);
                sql.Append(" and A.STATUS>=0 order by HYK_NO");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "SFZBH", submitData.IDNumber);
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    recommandId_ = DbUtils.GetInt(dr, 0);
                    hasMemberCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                if (hasMemberCode != "")
                {
                    string vipCode = "****" + hasMemberCode.Substring(hasMemberCode.Length - 4, 4);
                    msg = "已有贵宾卡(" + vipCode + ")请返回选择绑定会员卡！eg:身份证重复";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" and A.HYKTYPE=").Append(cardtype);
                sql.Append(" and A.STATUS>=0 order by HYK_NO");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                // HYK_GRXX stores the encrypted mobile, so the lookup encrypts it. An exception
                // from EncSJHM is not caught here and ends in the outer handler.
                DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", CrmEnCryptUtils.EncSJHM(submitData.mobile, dbCmd));
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    recommandId_ = DbUtils.GetInt(dr, 0);
                    hasMemberCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                if (hasMemberCode != "")
                {
                    string vipCode = "****" + hasMemberCode.Substring(hasMemberCode.Length - 4, 4);
                    msg = "已有贵宾卡(" + vipCode + ")请选择绑定！eg:手机号码重复";
                    AppInterfaceData.info = msg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                int closevipjd = 0;
                dbCmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select BJ_CDNRJM from HYKDEF where HYKTYPE=").Append(cardtype);
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    closevipjd = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // msg is still empty on every path that reaches here, because each duplicate
                // branch returned.
                if (msg.Length == 0)
                {
                    string msg_1 = string.Empty;
                    #region 检查是否绑卡活动
                    WeiXinOpenCardRuleBill wxRuleBill = null;
                    WeiXinOpenCardRuleBillItem wxRuleBillItem = null;
                    // Looks up the opening promotion (mode 1) for the chosen card type and store,
                    // and checks its limits before the transaction starts.
                    bool isMet = PromRuleSearcher.LookupPromOpenCardRule(out wxRuleBill, out wxRuleBillItem, dbCmd, 1, cardtype, dateTime, 2, storeId, AppHtml5InterfaceData.m_authId);
                    if (isMet)
                        isMet = PromProc.CardcheckLimit(out msg_1, dbCmd, recommandId_, unionid_, dateTime, wxRuleBill);
                    #endregion

                    // From here recommandId_ is the new member id, and every write below uses it
                    // as HYID. The card-number sequence and the binding number are also drawn
                    // before the transaction, so a rollback leaves gaps.
                    recommandId_ = SeqGenerator.GetSeq("CRMDB", "HYK_HYXX", 1);
                    int cardjyls = SeqGenerator.GetSeq("CRMDB", "HYK_NO", 1);
                    int bindjlbh = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);
                    System.Data.Common.DbTransaction dbtr = conn.BeginTransaction();
                    try
                    {
                        dbCmd.Transaction = dbtr;
                        #region 更新或者保存unionid与openid的关系
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        // Same WX_UNION update-then-insert as in the other methods, without the
                        // store column.
                        sql.Append("update WX_UNION set UNIONID=UNIONID");
                        sql.Append(" where UNIONID = ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        sql.Append(" and OPENID = ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "OPENID", "");
                        sql.Append(" and PUBLICID = ").Append(AppHtml5InterfaceData.publicid);
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID)");
                            sql.Append(" values (");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                            sql.Append(",").Append(AppHtml5InterfaceData.publicid).Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            dbCmd.ExecuteNonQuery();
                        }
                        #endregion
                        #region 绑定微信逻辑
                        #region 更新微信HYK表
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" update WX_HYKHYXX set UNIONID=UNIONID");
                        sql.Append(" where UNIONID = ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        sql.Append(" and HYID=").Append(recommandId_);
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        #endregion
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("insert into WX_HYKHYXX(UNIONID,HYID)");
                            sql.Append(" values (");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            sql.Append(",").Append(recommandId_).Append(")");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            dbCmd.ExecuteNonQuery();
                            string batchno = string.Empty;
                            string endno = string.Empty;
                            int num = 0;
                            // Expiry date from the card type's rules. Get_HYK_YXQ assigns msg, and
                            // any text it leaves makes the commit check roll back the new card.
                            DateTime exceddate = CrmPubUtils.Get_HYK_YXQ(out msg, out batchno, out endno, out num, cardtype, AppHtml5InterfaceData.m_authId);
                            // The card number is the account prefix followed by the card sequence,
                            // left-padded with zeros to 13 digits. Example: sequence 57 gives the
                            // prefix followed by 0000000000057.
                            string cardcode = tonday + cardjyls.ToString().PadLeft(13, '0');//会员编号（会员号）
                            string cardtrack = string.Empty;
                            if (closevipjd == 0)
                            {
                                // The track data written to CDNR is the card number DES-encrypted
                                // with the shared key; both branches build it the same way.
                                cardtrack = CrmEnCryptUtils.DesEncryptCardTrack15(cardcode, CrmPubUtils.DesKey);
                            }
                            else
                            {
                                cardtrack = CrmEnCryptUtils.DesEncryptCardTrack15(cardcode, CrmPubUtils.DesKey);
                            }
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into HYK_HYXX");
                            sql.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                            sql.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,FXDW,HY_NAME,YBGDD,WX_CARD)");
                            sql.Append(" values");
                            sql.Append(" (").Append(recommandId_).Append(",").Append(cardtype).Append(",").Append(storeId);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "HYK_NO", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "CDNR", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "JKRQ", "");
                            sql.Append(" ,0");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "YXQ", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJRMC", "");
                            sql.Append(" ,0,0,0");
                            // FXDW value: the company number when no store was submitted or the
                            // store has no distribution unit, the store's distribution unit
                            // otherwise, and SQL null when the company number is empty.
                            // Convert.ToInt32 throws on a non-numeric company number.
                            if (gsh_ != "")
                            {
                                if (submitData.storeId == 0)
                                {
                                    sql.Append(" ,").Append(Convert.ToInt32(gsh_));
                                }
                                else
                                {
                                    if (mdid_ != 0)
                                    {
                                        sql.Append(" ,").Append(mdid_);//关联门店，取门店所属分销单位
                                    }
                                    else
                                    {
                                        sql.Append(" ,").Append(Convert.ToInt32(gsh_));
                                    }
                                }
                            }
                            else
                            {
                                sql.Append(" ,null");
                            }
                            DbUtils.SpellSqlParameter(conn, sql, ",", "HY_NAME", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "YBGDD", "");//发卡门店
                            // WX_CARD is set to 1 for cards opened here.
                            sql.Append(" ,1");
                            sql.Append(" )");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "HYK_NO", cardcode);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 200, "CDNR", cardtrack);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "JKRQ", dateTime.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "YXQ", exceddate.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "HY_NAME", submitData.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "YBGDD", ybgdd_);
                            dbCmd.ExecuteNonQuery();
                            #region 更新HYK交易积分账户表
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            // Creates the member's points account row with every balance at 0.
                            sql.Append(" insert into HYK_JFZH");
                            sql.Append(" (HYID, WCLJF,XFJE, ZKJE,BQJF)");
                            sql.Append(" values");
                            sql.Append(" (").Append(recommandId_).Append(",0,0,0,0)");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbCmd.ExecuteNonQuery();
                            #endregion

                            #region 更新顾客档案表(包含身份证号、手机号、性别等信息)
                            string registerno = submitData.IDNumber;
                            // Birthday derived from characters 6 to 13 of the ID number, as in
                            // WeChatOpenCard. This method always needs an ID number of at least 14
                            // characters; a null one throws and rolls back.
                            registerno = registerno.Substring(6, 4) + "-" + registerno.Substring(10, 2) + "-" + registerno.Substring(12, 2);
                            string mon = string.Empty;
                            // Sex is stored as the submitted text, not derived from the ID number.
                            mon = submitData.sex;
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into HYK_GKDA");
                            sql.Append(" (HYID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,CSRQ,SEX,SJHM,SFZBH)");
                            sql.Append(" values");
                            sql.Append(" (").Append(recommandId_);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");/*（登记时间）*/
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJRMC", "");/*（登记人名称）*/
                            DbUtils.SpellSqlParameter(conn, sql, ",", "GXSJ", "");/*（更新时间）*/
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "GXRMC", "");/*（更新人名称）*/
                            DbUtils.SpellSqlParameter(conn, sql, ",", "CSRQ", "");/*（出生日期）*/
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SEX", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SFZBH", "");
                            sql.Append(" )");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "GXSJ", dateTime);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "CSRQ", Convert.ToDateTime(registerno));
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 10, "SEX", mon);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "SJHM", submitData.mobile);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 20, "SFZBH", submitData.IDNumber);
                            dbCmd.ExecuteNonQuery();
                            #endregion
                            // Binding log row with LX 1. Unlike WeChatOpenCard, it stores no
                            // referrer columns.
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into WX_BINDCARDJL");
                            sql.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID)");
                            sql.Append(" values");
                            sql.Append(" (").Append(bindjlbh);
                            sql.Append(" ,").Append(recommandId_);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                            DbUtils.SpellSqlParameter(conn, sql, ",", "UNIONID", "");
                            sql.Append(" ,").Append(cardtype);
                            sql.Append(" ,").Append(1);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");//手机号码
                            sql.Append(" ,").Append(storeId);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                            sql.Append(" )");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", submitData.mobile);
                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dateTime);
                            dbCmd.ExecuteNonQuery();
                            ReturnXML = "微信开卡成功！";
                            #region 发劵
                            WeChatMemberCardInfo memberCard = new WeChatMemberCardInfo();
                            memberCard.vipId = recommandId_;
                            memberCard.vipType = cardtype;
                            memberCard.cardCode = cardcode;
                            // Opening gift as in WeChatOpenCard, using the new member id, the card
                            // type and the new card number.
                            if (isMet)
                            {
                                isMet = PromProc.CardconformLimit(out msg, dbCmd, wxRuleBillItem, AppHtml5InterfaceData, recommandId_, cardtype, dateTime, wxRuleBill);
                                if (isMet)
                                {
                                    AppPrize prize = new AppPrize();
                                    prize.Inx = -1;
                                    prize.GiftGroupId = wxRuleBillItem.giftGroupId;
                                    isMet = PromProc.WeChatSubmitGiftGroupNoLimit(out msg, prize, 5, storeId, dbCmd, bindjlbh,
                                    wxRuleBill.prizeValidDate, 4, "微信开卡", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, memberCard);
                                    if (isMet)
                                    {
                                        ReturnXML = wxRuleBill.billNote;
                                    }
                                    else
                                    {
                                        AppInterfaceData.apiStatus = 1;
                                        AppInterfaceData.info = msg;
                                    }
                                }
                            }
                            #endregion

                            //绑定会员卡成功后，更新unionid到wx_choicehyk里
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" update WX_CHOICEHYK set HYID=").Append(recommandId_);
                            sql.Append(" where UNIONID=");
                            DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            if (dbCmd.ExecuteNonQuery() == 0)
                            {
                                dbCmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                                sql.Append("values(");
                                DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                                sql.Append(",").Append(recommandId_);
                                sql.Append(")");
                                dbCmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                dbCmd.ExecuteNonQuery();
                            }
                            dbCmd.Parameters.Clear();
                            sql.Length = 0;
                            // When a WeChat card template exists for this card type and the
                            // account's appId, its id is returned as card_id, with iswxcard 1.
                            sql.Append(" select TEMPLATEID from ALIPAY_CARDTEMPLATE where HYKTYPE=").Append(cardtype);
                            sql.Append(" and FROMSOURE='WeChat'");
                            sql.Append(" and APPID=");
                            DbUtils.SpellSqlParameter(conn, sql, "", "APPID", "");
                            dbCmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbCmd, 100, "APPID", wXZFConfig.appId);
                            dr = dbCmd.ExecuteReader();
                            if (dr.Read())
                            {
                                returnData.card_id = DbUtils.GetString(dr, 0);
                                returnData.iswxcard = 1;
                            }
                            dr.Close();
                            returnData.note = ReturnXML;
                            returnData.hykno = cardcode;
                            // QR payload: the project code, the database timestamp t1 and the
                            // encrypted track are joined, then DES-encrypted again with the same
                            // key. The payload therefore differs from call to call as t1 changes.
                            returnData.qrcode = CrmEnCryptUtils.DesEncryptCardTrack15(CrmAppServerPlatform.Config.ProjectCode + t1.ToString() + cardtrack, CrmPubUtils.DesKey);
                            returnData.hyid = recommandId_;
                            returnData.vipType = cardtype;
                            returnData.vipTypeName = openstroeidname;
                        }
                        else
                        {
                            msg = "该微信号已绑定过!";
                            AppInterfaceData.isVip = 1; //已开卡绑卡
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                        #endregion
                        // Commit gate: any text left in msg by the expiry or gift helpers rolls
                        // back all writes of the call.
                        if (msg.Length > 0)
                            dbtr.Rollback();
                        else
                            dbtr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back every write of this call and logs the exception.
                        dbtr.Rollback();
                        msg = "微信处理出错";
                        if (ex is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            getException = msg + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    getException = msg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + getException + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            else
                AppInterfaceData.data = returnData;
        }

        /// <summary>
        /// 转换会员库中手机号的加密方式
        /// 根据数据报对应的会员SJHMJM转换加密方式
        /// </summary>
        public static void WeChatHYxxMobileENC()
        {
            // Batch job that encrypts mobiles still stored as 11-character text in hyk_gkda. It
            // loads all GKID and SJHM pairs first, closes the reader, then rewrites each row with
            // EncSJHM's result. The updates run without a transaction, so each row is saved on its
            // own, and an interruption leaves the earlier rows converted. Every exception,
            // including a failed open, ends silently in the empty catch.
            string getMsg = string.Empty;
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand dbCmd = conn.CreateCommand();
            System.Data.Common.DbDataReader dr = null;
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            string getException = string.Empty;

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    getException = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        getMsg = getException + " " + ex.Message;
                    }
                    else
                    {
                        getMsg = getException + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                }
                Dictionary<int,string> decodemobile = new Dictionary<int,string>();
                sql.Length = 0;
                // LENGTH(SJHM) = 11 selects rows still holding a plain mobile. Rows rewritten by
                // this job drop out of the selection as long as their encrypted form has a
                // different length.
                sql.Append("select GKID, SJHM from hyk_gkda WHERE LENGTH(SJHM) = 11");
                dbCmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                while (dr.Read())
                {
                    // GKID is the dictionary key, so a duplicate GKID makes Add throw and ends the
                    // whole job.
                    decodemobile.Add(DbUtils.GetInt(dr, 0), DbUtils.GetString(dr, 1));
                }
                // The reader must be closed before the updates, because they reuse the same
                // command and connection.
                dr.Close();
                if (decodemobile.Count > 0)
                {
                    string headerMobile_ = string.Empty;
                    //循环转换数据库中的手机号
                    string strIDNO_ = string.Empty;
                    foreach (var item in decodemobile)
                    {
                        headerMobile_ = item.Value;
                        strIDNO_ = string.Empty;
                        try
                        {
                            // Encryption is tried twice; a second failure ends the whole job in
                            // the outer catch.
                            strIDNO_ = CrmEnCryptUtils.EncSJHM(item.Value, dbCmd);
                        }
                        catch
                        {
                            strIDNO_ = CrmEnCryptUtils.EncSJHM(headerMobile_, dbCmd);
                        }
                        // A row whose encryption yields nothing is logged and left unchanged.
                        if (string.IsNullOrEmpty(strIDNO_))
                        {
                            CrmPubUtils.WriteErrorLog("WeChatHYxxMobileENC:sjhm=" + headerMobile_ + ",sjhmjm=" + strIDNO_ + "\r\n" + getMsg + "\r\n");
                            continue;
                        }
                        //写入新的数据
                        dbCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" update hyk_gkda set SJHM=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                        sql.Append(" where GKID=").Append(item.Key);
                        dbCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCmd, 60, "SJHM", strIDNO_);
                        // An update that matches no row is only logged, and the loop goes on with
                        // the next GKID.
                        if (dbCmd.ExecuteNonQuery() == 0)
                        {
                            CrmPubUtils.WriteErrorLog("\r\nWeChatHYxxMobileENC 失败:\r\n GKID=" + item.Key.ToString() + "sjhm=" + headerMobile_ + ",sjhmjm=" + strIDNO_ + "\r\n" + getMsg + "\r\n");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
