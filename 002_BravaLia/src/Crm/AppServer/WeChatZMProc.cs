/*
 * Handles WeChat membership requests against the CRMDB database and the outside CRM, POS and
 * flight services: opening or binding a member card, reading card types, identity documents,
 * messages, coupons, groups and flights, updating identity and e-mail data, and sending SMS
 * verification codes. Each request method follows the same shape. It creates a CrmAppInterface
 * result, opens one connection, and reuses a single DbCommand whose parameters and text are reset
 * before each statement, closing the connection in a finally block. Failure is reported by setting
 * apiStatus to 1 and info to a message, and success fills data. Most member-facing methods first
 * call PromProc.FindVipBaseInformation, which replaces the result object and ends the method when
 * no member is bound to the caller. WeChatRegister is the largest path: it checks existing
 * bindings, resolves the store, then either binds an existing card or registers a new one, writing
 * the local WeChat tables inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;
using System.Data.Common;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.IO;
using System.Configuration;
using BravaLia.ZT.TelvoTix;
using Newtonsoft.Json;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Every member is static, so requests share no state here; each method opens, uses and closes
    /// its own connection and builds its own result object.
    /// </summary>
    public class WeChatZMProc
    {

/// <summary>
/// 微信绑卡注册接口
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="submitData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatRegister(out CrmAppInterface AppInterfaceData,
            WeChatOpenCardZCF submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Besides carrying the message for the caller, errmsg acts as the commit flag at the
            // end of the new-card path: any text left in it there makes the transaction roll back
            // and the response report failure.
            string errmsg = string.Empty;
            string strRet = string.Empty;
            //微信绑卡开卡默认门店由接口传入，未传时取公众号配置
            int mdId = submitData.storeId;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is stamped once when the result object is created; the paths below
            // only change apiStatus, info, isVip and data on this same object.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtBz = DateTime.Now;
            string msg = string.Empty;
            // newUnionId and vipOpenId hold the caller's WeChat identity and are bound into every
            // WX_* row written below.
            string newUnionId = submitData.unionid;
            string vipOpenId = submitData.openid;
            int publicId = AppHtml5InterfaceData.publicid;
            // Copying the submitted identity into AppHtml5InterfaceData matters because later
            // steps read it from there: the bind request, one WX_UNION insert, the WX_CHOICEHYK
            // update, the gift sending calls and the error logs.
            AppHtml5InterfaceData.unionid = newUnionId;
            AppHtml5InterfaceData.openid = vipOpenId;
            // One connection and one command serve the whole registration; each statement clears
            // Parameters and empties sb before it is rebuilt, so values from a previous statement
            // are never bound to the wrong placeholder.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();

            // Opening the connection is wrapped on its own so that a connection failure is logged
            // and returned before any query runs; CommandText is still empty here, so the
            // non-MyDbException log line only gains a trailing space.
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + newUnionId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                // serverTime comes from the database server and is reused for every registration
                // timestamp (DJSJ, JKRQ, GXSJ), for the open-card rule lookup and for matching the
                // referral campaign dates, so all rows of one registration carry the same time.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                // isVip starts at 0 and is raised to 1 only on the early exits that mean this
                // WeChat identity or store setup blocks a new card.
                AppInterfaceData.isVip = 0;
                //根据unionid 判断是否已绑卡
                int searchflag = 0;
                cmd.Parameters.Clear();
                sb.Length = 0;
                // First guard: if this unionid already has a row in WX_HYKHYXX the request stops
                // before any store, member or referee lookup.
                sb.Append("select 1 from WX_HYKHYXX where UNIONID=");
                // SpellSqlParameter appends the placeholder for the named parameter in the
                // connection's syntax; the value itself is bound only after the SQL text is
                // logged, so the SQL log shows the placeholder, not the unionid.
                DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", submitData.unionid);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    searchflag = 1;
                }
                dr.Close();
                // A matching row returns with apiStatus 1 and isVip 1, telling the caller the
                // WeChat account already holds a card.
                if (searchflag == 1)
                {
                    errmsg = "该微信号已绑定";
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1;
                    return;
                }
                // When the caller passed storeId 0, the store falls back to OPEN_MDID of the
                // public account; if WX_PUBLIC has no row for publicId, mdId stays 0.
                if (mdId == 0)
                {
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append(" select OPEN_MDID from WX_PUBLIC where PUBLICID=").Append(publicId);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        mdId = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }
                string mdcode = string.Empty;
                // Any mdId from 0 upward is looked up in WX_MDDY; a negative storeId from the
                // caller skips the lookup, leaves mdcode empty and ends at the missing-store error
                // below.
                if (mdId >= 0)
                {
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append("SELECT  MDID,MDDM FROM WX_MDDY WHERE MDID=").Append(mdId);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        // Column 1 is MDDM; only the store code is kept, and it later becomes
                        // storecode in the CRM registration request.
                        mdcode = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                }
                // A store that has no WX_MDDY row, or whose code is empty, stops the request with
                // isVip 1 and an error log entry carrying mdId and publicId.
                if (mdcode == null || mdcode == "")
                {
                    msg = "开卡门店代码缺失";
                    errmsg = "开卡门店不存在！";
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 1;
                    Log_Error.Error("会员注册开卡", "WeChatOpenCard", new object[] { mdId, publicId });
                    return;
                }

                //判断是否有会员
                int vipid = 0;
                string vipcode = string.Empty;
                int tjrid = 0;
                //是否需要绑定会员卡
                string birthDay = submitData.birthDay;
                int gender = submitData.gender;
                string cph = submitData.cph;
                string mobile = submitData.mobile;

                // The HYK_GRXX mobile column is matched against the encrypted form of the mobile,
                // so the plain number from the request is encrypted first.
                string sjhmjm = string.Empty;
                try
                {
                    // If encryption throws, the error is logged and sjhmjm stays empty, so the
                    // member query below runs with an empty mobile value instead of stopping the
                    // request.
                    sjhmjm = CrmEnCryptUtils.EncSJHM(mobile, cmd);//加密后会员账号
                }
                catch(Exception ee)
                {
                    msg = ee.Message;
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + mobile + ",sjhmjm=" + sjhmjm + "\r\n" + msg + "\r\n");
                }
                
                bool hasvip = false;
                string oldvipCode = string.Empty;
                cmd.Parameters.Clear();
                sb.Length = 0;
                // Finds an active card (STATUS>=0) for this mobile; ordering by HYK_NO means that
                // when several cards share the number, the first row read, the lowest card number,
                // supplies vipid and vipcode.
                sb.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                DbUtils.SpellSqlParameter(conn, sb, "", "SJHM", "");
                sb.Append(" and A.STATUS>=0 order by HYK_NO");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 200, "SJHM", sjhmjm);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    vipid = DbUtils.GetInt(dr, 0);
                    vipcode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                // vipcode is non-empty only when the query returned a row with a card number; that
                // alone is enough to route the request into the bind-existing-card path.
                if (vipcode != "")
                {
                    // The masked code keeps the last four characters, e.g. vipcode "88001234"
                    // gives "****1234"; Substring needs at least four characters, and a shorter
                    // code throws into the outer catch.
                    string strsecure = "****" + vipcode.Substring(vipcode.Length - 4, 4);
                    //已有会员卡，则进行重新绑定
                    errmsg = "已有会员卡(" + strsecure + ")请选择绑定！eg:手机号码重复";
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    hasvip = true;
                }

                // tjrid holds the referrer's member id; 0 means no referrer and is written as such
                // into WX_HYKHYXX and WX_BINDCARDJL.
                tjrid = 0;
                //判断是否有推荐人
                if (!string.IsNullOrEmpty(submitData.refereeMobile))
                {
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // Same member query as above, but here the referee's mobile is bound as
                    // submitted, without the EncSJHM step used for the registering member's own
                    // mobile.
                    sb.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "SJHM", "");
                    sb.Append(" and A.STATUS>=0 order by HYK_NO");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", submitData.refereeMobile);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        tjrid = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                    // A referee mobile that is given but matches no active card ends the request,
                    // so a wrong referee number never produces a registration without a referrer.
                    if (tjrid <= 0)
                    {
                        errmsg = "推荐人手机号码不存在，请重新填写！";
                        AppInterfaceData.info = errmsg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                // recommandId is only consulted when no referee was resolved, and since an
                // unresolved referee mobile already returned above, this fallback in practice
                // applies only when refereeMobile is empty.
                if(tjrid <=0 && submitData.recommandId > 0)
                {
                    tjrid = submitData.recommandId;
                }

                //查询手机号码是否在会员系统中
                ICrmBLL myCrmActBLL = new ICrmBLL();
                VipCardInfo vipcardinfo = null;
                bool isOK = false;
                // Second membership check, this time through the CRM business layer by plain
                // mobile; a failed call (isOK false) ends the request with the layer's message.
                isOK = myCrmActBLL.GetVipCardInfoByMobile(mobile, out vipcardinfo, out errmsg);
                if (isOK)
                {
                    // A CRM member with a positive vipId forces the bind path; the local query's
                    // vipid and vipcode win when both sources found a card, and the CRM values are
                    // taken only when the local query found none.
                    if (vipcardinfo != null && vipcardinfo.vipId > 0)
                    {
                        string strcode = string.Empty;
                        if (!string.IsNullOrEmpty(vipcardinfo.vipCode))
                        {
                            // Same masking rule as above, e.g. vipCode "60009876" shows as
                            // "(****9876)"; an empty CRM code leaves strcode empty so the message
                            // shows no card number.
                            strcode = "(****" + vipcardinfo.vipCode.Substring(vipcardinfo.vipCode.Length - 4, 4) + ")";
                        }
                        hasvip = true;
                        if (vipid <= 0)
                        {
                            vipid = vipcardinfo.vipId;
                            vipcode = vipcardinfo.vipCode;
                        }
                        errmsg = "已有会员卡" + strcode + "请选择绑定！eg:手机号码重复";
                        AppInterfaceData.info = errmsg;
                        AppInterfaceData.apiStatus = 1;
                    }
                }
                else
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                //已有会员卡
                if (hasvip)
                {
                    ICrmBLL crmbll = new ICrmBLL();
                    bool isBindOK = false;
                    BindVipCard_R callback = null;
                    // The bind request ties the WeChat unionid to the existing card code; plate
                    // number and mobile are passed through from the request.
                    BindVipCard_P bindcondition = new BindVipCard_P();
                    bindcondition.unionId = AppHtml5InterfaceData.unionid;
                    bindcondition.mobile = submitData.mobile;
                    bindcondition.vipCode = vipcode;
                    bindcondition.plateNo = submitData.cph;
                    // The CRM-side binding is done first and outside the local transaction; if it
                    // fails, nothing has been written to the local tables and the response carries
                    // the CRM message with isVip 0.
                    isBindOK = crmbll.SubmitBindVipCard(bindcondition, out callback, out errmsg);
                    if (!isBindOK)
                    {
                        AppInterfaceData.info = errmsg;
                        msg = errmsg;
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.isVip = 0;
                        return;
                    }
                    //拉取会员卡信息
                    DbTransaction tranbindcard = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = tranbindcard;
                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        // UNIONID=UNIONID leaves the key unchanged, so the statement's effect is
                        // to set MDID on an existing row, and its affected-row count doubles as
                        // the existence test that decides whether to insert.
                        sb.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(mdId);
                        sb.Append(" where UNIONID = ");
                        DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sb, " and OPENID = ", "OPENID", "");
                        sb.Append(" and PUBLICID = ").Append(publicId);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", vipOpenId);
                        // Zero rows updated means this unionid/openid/public account triple has no
                        // WX_UNION row yet, so one is inserted with the resolved store.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                            sb.Append(" values (");
                            DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "OPENID", "");
                            sb.Append(",").Append(AppHtml5InterfaceData.publicid).Append(",");
                            sb.Append(mdId).Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            // AppHtml5InterfaceData.unionid and openid hold the same values as
                            // newUnionId and vipOpenId, because they were copied from the request
                            // at the start of the method.
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            cmd.ExecuteNonQuery();
                        }

                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        // This update is keyed by HYID only, so it refreshes TJRID on whatever
                        // WX_HYKHYXX row the member already has; UNIONID is left as it is.
                        sb.Append("update WX_HYKHYXX set UNIONID=UNIONID,TJRID=").Append(tjrid);
                        sb.Append(" where HYID=").Append(vipid);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // Only a member without any WX_HYKHYXX row gets the binding row, the
                        // WX_BINDCARDJL record and the WX_CHOICEHYK row; when a row already exists
                        // only TJRID changes, strRet stays empty and the response data is an empty
                        // string.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into WX_HYKHYXX(UNIONID,HYID,TJRID)");
                            sb.Append(" values (");
                            DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                            sb.Append(",").Append(vipid).Append(",");
                            sb.Append(tjrid).Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                            cmd.ExecuteNonQuery();
                            // The sequence value becomes JYBH, the record number of the binding
                            // history row.
                            int bindId = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);//绑定卡记录
                            
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" insert into WX_BINDCARDJL");
                            sb.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID,TJRSJHM,TJRID)");
                            sb.Append(" values");
                            sb.Append(" (").Append(bindId);
                            sb.Append(" ,").Append(vipid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "OPENID", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "UNIONID", "");
                            // Card type and store of the history row come from the CRM member
                            // info; LX is written as 2 here, whereas the new-card path below
                            // writes 1.
                            sb.Append(" ,").Append(vipcardinfo.vipCardType);
                            sb.Append(" ,2");//微信渠道注册
                            DbUtils.SpellSqlParameter(conn, sb, ",", "SJHM", "");
                            sb.Append(" ,").Append(vipcardinfo.storeid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                            sb.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "TJRSJHM", "");
                            sb.Append(" ,").Append(tjrid);
                            sb.Append(" )");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", vipOpenId);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "TJRSJHM", submitData.refereeMobile);
                            cmd.ExecuteNonQuery();
                            // strRet is the success text returned as data after commit; it is set
                            // only on this branch.
                            strRet = "微信绑卡成功！";

                            //绑定卡类型
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" update WX_CHOICEHYK set HYID=").Append(vipid);
                            sb.Append(" where UNIONID=");
                            DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            // WX_CHOICEHYK keeps the chosen card per unionid: an existing row is
                            // pointed at this member, otherwise a new row is inserted.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                // Parameters are not cleared here on purpose: the UNIONID value
                                // bound for the update above stays on the command and is reused by
                                // this insert.
                                sb.Length = 0;
                                sb.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                                sb.Append("values(");
                                DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                                sb.Append(",").Append(vipid);
                                sb.Append(")");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // Commit makes all WX_* writes of the bind path visible together;
                        // apiStatus 0 and an empty info overwrite the "已有会员卡" message set earlier
                        // when the card was detected.
                        tranbindcard.Commit();
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.info = string.Empty;
                        AppInterfaceData.data = strRet;
                        return;
                    }
                    catch(Exception e)
                    {
                        // Any failure inside the bind transaction undoes all its local writes; the
                        // non-database variant also logs the SQL text that was running.
                        tranbindcard.Rollback();
                        errmsg = "微信处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            msg = errmsg + " \r\n" + e.ToString();
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            msg = errmsg + " \r\n" + e.ToString()+ " \r\n" + cmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatOpenCardandBind:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                        return;
                    }
                }
                //无会员卡，添加会员卡（会员基本信息，卡，积分帐户只需调注册会员）
                if (vipcardinfo == null || vipcardinfo.vipId <= 0)
                {
                    isOK = false;
                    vipcardinfo = null;
                    RegisterVipCard_R callback = null;
                    // The CRM registration request carries the member's personal data, the WeChat
                    // identity, the resolved store code and the referrer id, so the CRM creates
                    // the member, card and point account in one call.
                    RegisterVipCardZCF_P condition = new RegisterVipCardZCF_P();
                    condition.mobile = mobile;
                    condition.vipName = submitData.vipName;
                    condition.birthday = birthDay;
                    condition.cph = cph;
                    condition.gender = gender;
                    condition.address = string.Empty;
                    condition.idcard_code = submitData.IDNumber;
                    condition.e_mail = string.Empty;
                    condition.unionid = newUnionId;
                    condition.openid = vipOpenId;
                    condition.storecode = mdcode;
                    condition.vipfromId = 3; //3微信，4H5
                    condition.tjrid = tjrid;
                    condition.xxfs = submitData.xxfs;
                    condition.typeid = submitData.typeid;
                    condition.engName = submitData.engName;
                    condition.idbegintime = submitData.idbegindate;
                    condition.idvaliddate = submitData.cardValidDate;
                    
                    // The referee mobile is sent only when one was given; otherwise tjrmobile
                    // keeps its default.
                    if (!string.IsNullOrEmpty(submitData.refereeMobile))
                    {
                        condition.tjrmobile = submitData.refereeMobile;
                    }
                    // A failed CRM registration ends the request with the CRM message before any
                    // local table is touched.
                    isOK = myCrmActBLL.SubmitRegisterVipCardZCF(condition, out callback, out errmsg);
                    if (!isOK)
                    {
                        AppInterfaceData.info = errmsg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                    else
                    {
                        // The call can report success yet return no positive vipId; that case is
                        // treated as a failed registration.
                        if (callback.vipId <= 0)
                        {
                            errmsg = "会员注册,CRM处理失败！";
                            msg = "会员注册失败,Crm注册接口失败！";
                            AppInterfaceData.info = errmsg;
                            AppInterfaceData.apiStatus = 1;
                            return;
                        }
                        //查询会员信息
                        isOK = myCrmActBLL.GetVipCardInfoById(callback.vipId, out vipcardinfo, out errmsg);
                        // If the re-read fails after a successful CRM registration, the member
                        // exists in CRM but no local WeChat rows are written for it.
                        if (!isOK || vipcardinfo == null || callback.vipId <= 0)
                        {
                            errmsg = "会员注册失败！";
                            msg = "会员注册失败,Crm注册成功，查询接口失败！";
                            AppInterfaceData.info = errmsg;
                            AppInterfaceData.apiStatus = 1;
                            return;
                        }
                    }
                }
                //注册卡

                //如果微信号wx_hykhyxx表里已经绑定了一个卡类型，那其他类型的卡不能绑定
                searchflag = 0;
                cmd.Parameters.Clear();
                sb.Length = 0;
                // Guard against a member already bound to some WeChat account: any WX_HYKHYXX row
                // for this HYID ends the request.
                sb.Append("select 1 from WX_HYKHYXX where HYID=").Append(vipcardinfo.vipId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    searchflag = 1;
                }
                dr.Close();
                if (searchflag == 1)
                {
                    AppInterfaceData.info = "该会员已绑定过微信!";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 0;
                    return;
                }
                bool hasOpen = false;
                cmd.Parameters.Clear();
                sb.Length = 0;
                // hasOpen records whether the local HYK_HYXX row for this member already exists;
                // it decides below whether the card, customer and plate rows must be inserted
                // locally.
                sb.Append("select 1 from HYK_HYXX where HYID=").Append(vipcardinfo.vipId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    hasOpen = true;
                }
                dr.Close();
                
                vipid = vipcardinfo.vipId;
                int vipType = vipcardinfo.vipCardType;
                // The CDNR column receives the card code as well, through this variable.
                string validDate = vipcardinfo.vipCode;
                string strcardno = vipcardinfo.vipCode; //会员卡卡面号
                DateTime beginTime = DateTime.MinValue;
                // If validDate does not parse, TryParse leaves beginTime at DateTime.MinValue, and
                // that date is what goes into YXQ.
                DateTime.TryParse(vipcardinfo.validDate, out beginTime);

                string secureMsg = string.Empty;

                WeiXinOpenCardRuleBill prizeRule1 = null;
                WeiXinOpenCardRuleBillItem prizeRuleItem1 = null;
                // The open-card promotion rule is looked up before the transaction starts, using
                // the member's card type, server time, public account, store and auth id;
                // prizeRule1 and prizeRuleItem1 are used only when a rule was found.
                bool hasOpenrule = PromRuleSearcher.LookupPromOpenCardRule(out prizeRule1, out prizeRuleItem1, cmd, 1, vipType, serverTime, AppHtml5InterfaceData.publicid, mdId,AppHtml5InterfaceData.m_authId);
                if (hasOpenrule)
                {
                    // A found rule can still be switched off by the per-card limit check for this
                    // member and unionid at this time.
                    hasOpenrule = PromProc.CardcheckLimit(out secureMsg, cmd, vipid, newUnionId, serverTime, prizeRule1);
                }
                
                // yxqId is taken before the transaction; it becomes JYBH of the WX_BINDCARDJL row
                // and is also passed as the record reference when the open-card gift is sent.
                int yxqId = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);
                int gkId = 0;
                // gkId is allocated only under the IsBFCRM10 setting, where it becomes GKID on
                // HYK_HYXX and the key of the HYK_GKDA customer row; otherwise it stays 0 and is
                // not written.
                if (CrmAppServerPlatform.Config.IsBFCRM10)
                {
                    gkId = SeqGenerator.GetSeq("CRMDB", "HYK_GKDA", 1);
                }
                // All local writes of the new-card path, the open-card gift and the referral
                // reward share this transaction; whether it commits is decided at the end by
                // errmsg.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = tran;

                    //会员unionid写进行wx_union
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // Same existence test as in the bind path: the UNIONID=UNIONID update only
                    // changes MDID, and zero affected rows triggers the insert.
                    sb.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(mdId);
                    sb.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                    DbUtils.SpellSqlParameter(conn, sb, " and OPENID=", "OPENID", "");
                    sb.Append(" and PUBLICID=").Append(publicId);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", vipOpenId);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // The UNIONID and OPENID values bound for the update are still on the
                        // command and are reused by this insert, which is why Parameters is not
                        // cleared.
                        sb.Length = 0;
                        sb.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                        sb.Append(" values (");
                        DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "OPENID", "");
                        sb.Append(",").Append(publicId).Append(",");
                        sb.Append(mdId).Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }

                    //会员unionid,会员号写进行wx_hykhyxx
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // Because the HYID check above returns on any existing WX_HYKHYXX row for this
                    // member, this update normally affects zero rows and the insert branch runs.
                    sb.Append(" update WX_HYKHYXX set UNIONID=UNIONID,TJRID=").Append(tjrid);
                    sb.Append(" where UNIONID = ");
                    DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                    sb.Append(" and HYID=").Append(vipid);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        sb.Append("insert into WX_HYKHYXX(UNIONID,HYID,TJRID)");
                        sb.Append(" values (");
                        DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                        sb.Append(",").Append(vipid).Append(",");
                        sb.Append(tjrid).Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                        cmd.ExecuteNonQuery();
                        // Local card, customer and plate rows are written only when HYK_HYXX had
                        // no row for this member before the transaction.
                        if (!hasOpen)
                        {
                            //把原始卡开到hyk_hyxx
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" insert into HYK_HYXX ");
                            // Values are appended positionally, so the column list and the value
                            // list must stay in the same order, including the optional GKID at the
                            // end of both.
                            sb.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                            sb.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,HY_NAME,WX_CARD,TJRSJHM");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sb.Append(",GKID");
                            }
                            sb.Append(" ) ");
                            sb.Append(" values");
                            sb.Append(" (").Append(vipid).Append(",").Append(vipType).Append(",").Append(mdId);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "HYK_NO", ""); //vip_code
                            DbUtils.SpellSqlParameter(conn, sb, ",", "CDNR", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "JKRQ", "");
                            // BJ_PSW is written as 0.
                            sb.Append(" ,0");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "YXQ", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                            sb.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "DJRMC", "");
                            // STATUS, FFSX and KHID are written as 0 in that order, followed by
                            // HY_NAME and then WX_CARD as 1.
                            sb.Append(",0,0,0");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "HY_NAME", "");
                            sb.Append(" ,1");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "TJRSJHM", "");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sb.Append(",").Append(gkId);
                            }
                            sb.Append(" )");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", strcardno);
                            DbUtils.AddStrInputParameterAndValue(cmd, 200, "CDNR", validDate);
                            // JKRQ takes only the date part of the server time, while DJSJ keeps
                            // the full timestamp.
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", serverTime.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", beginTime.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                            //名称用解密的否则当写入空白的时候报错！
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "HY_NAME", vipcardinfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", submitData.refereeMobile);
                            cmd.ExecuteNonQuery();

                            //添加顾客信息
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            // The IsBFCRM10 setting selects the customer table: HYK_GKDA keyed by
                            // the new gkId, or HYK_GRXX keyed by the member id.
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sb.Append(" insert into HYK_GKDA");
                                sb.Append(" (GKID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH");
                            }
                            else
                            {
                                sb.Append(" insert into HYK_GRXX");
                                sb.Append(" (HYID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH");
                            }
                            // CSRQ is added only when a birthday was supplied; the same test
                            // guards the placeholder and the parameter below, keeping columns,
                            // values and bound parameters aligned.
                            if (birthDay != null && birthDay.Length > 0)
                            {
                                sb.Append(",CSRQ)");
                            }
                            else
                            {
                                sb.Append(" )");
                            }
                            sb.Append(" values");
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                sb.Append(" (").Append(gkId);
                            }
                            else
                            {
                                sb.Append(" (").Append(vipid);
                            }
                            DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                            sb.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "DJRMC", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "GXSJ", "");
                            sb.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "GXRMC", "");
                            // Gender comes from the CRM member info read after registration, not
                            // from the request.
                            sb.Append(" ,").Append(vipcardinfo.gender);
                            DbUtils.SpellSqlParameter(conn, sb, ",", "SJHM", "");
                            DbUtils.SpellSqlParameter(conn, sb, ",", "SFZBH", "");
                            if (birthDay != null && birthDay.Length > 0)
                            {
                                DbUtils.SpellSqlParameter(conn, sb, ",", "CSRQ", "");//出生日期
                            }
                            sb.Append(" )");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", serverTime);
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", mobile);
                            DbUtils.AddStrInputParameterAndValue(cmd, 20, "SFZBH", submitData.IDNumber);
                            if (birthDay != null && birthDay.Length > 0)
                            {
                                // Convert.ToDateTime throws on a birthday string it cannot parse;
                                // the exception reaches the outer catch of this transaction and
                                // rolls back every local row of the registration.
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "CSRQ", Convert.ToDateTime(birthDay));//出生日期
                            }
                            cmd.ExecuteNonQuery();

                            // A plate row is written only for a non-empty plate number, linked to
                            // the unionid rather than the member id.
                            if (cph != null && cph.Length > 0)
                            {
                                cmd.Parameters.Clear();
                                sb.Length = 0;
                                sb.Append(" insert into WX_PLATENO");
                                sb.Append(" (UNIONID,PLATENO) values(");
                                DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                                DbUtils.SpellSqlParameter(conn, sb, ",", "PLATENO", "");
                                sb.Append(")");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                                DbUtils.AddStrInputParameterAndValue(cmd, 40, "PLATENO", submitData.cph);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // History row of the new binding; TJRID is written first here, and LX is 1
                        // rather than the 2 used in the bind path.
                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        sb.Append(" insert into WX_BINDCARDJL");
                        sb.Append(" (TJRID,JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID,TJRSJHM)");
                        sb.Append(" values");
                        sb.Append(" (").Append(tjrid).Append(",").Append(yxqId);
                        sb.Append(" ,").Append(vipid);
                        DbUtils.SpellSqlParameter(conn, sb, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "UNIONID", "");
                        sb.Append(" ,").Append(vipType);
                        sb.Append(" ,1");//微信渠道注册
                        DbUtils.SpellSqlParameter(conn, sb, ",", "SJHM", "");
                        sb.Append(" ,").Append(mdId);
                        DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                        sb.Append(" ,").Append(publicId);
                        DbUtils.SpellSqlParameter(conn, sb, ",", "TJRSJHM", "");
                        sb.Append(" )");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", vipOpenId);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "TJRSJHM", submitData.refereeMobile);
                        cmd.ExecuteNonQuery();
                        // Default success text; it is replaced by the rule's bill note when an
                        // open-card gift is sent.
                        strRet = "微信开卡成功！";
                        // memberCardInfo identifies the newly registered member as the receiver of
                        // the open-card gift.
                        WeChatMemberCardInfo memberCardInfo = new WeChatMemberCardInfo();
                        memberCardInfo.vipId = vipid;
                        memberCardInfo.vipType = vipType;
                        memberCardInfo.cardCode = strcardno;

                        if (hasOpenrule)
                        {
                            bool bSend = false;
                            //开户券
                            bool conformLimit = PromProc.CardconformLimit(out errmsg, cmd, prizeRuleItem1, AppHtml5InterfaceData, vipid, vipType, serverTime, prizeRule1);
                            if (conformLimit)
                            {
                                BravaLia.Crm.AppRule.AppPrize vipEdInfo = new BravaLia.Crm.AppRule.AppPrize();
                                vipEdInfo.Inx = -1;
                                vipEdInfo.GiftGroupId = prizeRuleItem1.giftGroupId;
                                vipEdInfo.GiftGroupNumber = 1;
                                // Sends one unit of the rule item's gift group to the new member
                                // through the same command and transaction, with yxqId as the
                                // record reference and the rule's prize validity date.
                                bSend = PromProc.WeChatSubmitGiftGroupNoLimit(out errmsg, vipEdInfo, 5, mdId, cmd, yxqId, prizeRule1.prizeValidDate, 4, "微信开卡", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, memberCardInfo);
                                if(bSend)
                                {
                                    strRet = prizeRule1.billNote;
                                }
                                // A failed gift send marks the response as failed; since errmsg
                                // then holds the send error, the whole registration is rolled back
                                // at the end.
                                if(!bSend)
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = errmsg;
                                }
                            }
                        }
                        // Same choose-card upsert as in the bind path: point the unionid's
                        // WX_CHOICEHYK row at the new member, or insert one.
                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        sb.Append(" update WX_CHOICEHYK set HYID=").Append(vipid);
                        sb.Append(" where UNIONID=");
                        DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", newUnionId);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // The insert reuses the UNIONID parameter bound for the update just
                            // above.
                            sb.Length = 0;
                            sb.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                            sb.Append("values(");
                            DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                            sb.Append(",").Append(vipid);
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // This branch runs only when the WX_HYKHYXX update found a row for this
                        // unionid and member, which the earlier HYID check normally prevents.
                        errmsg = "该微信号已绑定过!";
                        AppInterfaceData.isVip = 1;
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errmsg;
                        return;
                    }
                    //2019拉新
                    try
                    {
                        int gzJlbh = 0;
                        // The campaign is looked up only when both a referrer id and a referee
                        // mobile exist, so a referrer set through recommandId alone earns no
                        // referral reward.
                        if (tjrid > 0 && !string.IsNullOrEmpty(submitData.refereeMobile))
                        {
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            // Picks the highest JLBH among campaigns with STATUS 2 whose
                            // KSRQ..JSRQ range contains today's server date; gzJlbh stays 0 when
                            // none matches and the block does nothing.
                            sb.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                            DbUtils.SpellSqlParameter(cmd.Connection, sb, " and ", "SJ", "");
                            sb.Append(" between KSRQ and JSRQ order by JLBH desc");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", serverTime.Date);
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                gzJlbh = DbUtils.GetInt(dr, 0);
                            }
                            dr.Close();
                        }
                        if (tjrid > 0 && !string.IsNullOrEmpty(submitData.refereeMobile) && gzJlbh > 0)
                        {
                            // The campaign's rule comes from the in-memory rule pool by record
                            // number and auth id; a null rule or one without items skips the
                            // reward.
                            var shareRule = PromRuleSearcher.ShareRulePool.GetRule(gzJlbh, AppHtml5InterfaceData.m_authId);

                            WeChatShareRuleBillItem Giftinfo = new WeChatShareRuleBillItem();
                            int hysl = 0;
                            if (shareRule != null && shareRule.item != null && shareRule.item.Count > 0)
                            {
                                //查询已拉到新会员总数，该会员领取规则详情，没领评论活动
                                sb.Length = 0;
                                cmd.Parameters.Clear();
                                // hysl is the number of members this referrer has already brought
                                // in under this campaign, counted before the new member's log row
                                // is inserted.
                                sb.Append(" select count(*) from  MOBLE_CARD_LXJL where LXHYID=").Append(tjrid);
                                sb.Append(" and GZJLBH=").Append(gzJlbh);
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    hysl = DbUtils.GetInt(dr, 0);
                                }
                                dr.Close();
                                // Only the first item of the rule is used for the reward.
                                Giftinfo = shareRule.item[0];
                            //领取了没
                            sb.Length = 0;
                            cmd.Parameters.Clear();
                            int Sgyfsl = 0;
                            // Sgyfsl is the number of rewards already issued for this rule item;
                            // it stays 0 when no row exists.
                            sb.Append("select  YFFSL from MOBILE_CARDLXZX  where JLBH=").Append(shareRule.item[0].ruleId);
                            sb.Append(" and XH =").Append(shareRule.item[0].inx);
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                Sgyfsl = DbUtils.GetInt(dr, 0);
                            }
                            dr.Close();

                            // zfsygs is the remaining reward quota, e.g. limitPeople 100 with
                            // Sgyfsl 98 leaves 2, so the reward continues; with Sgyfsl 100 it is 0
                            // and the block stops.
                            int zfsygs = shareRule.item[0].limitPeople - Sgyfsl;
                            if (zfsygs > 0)
                            {
                                // The per-referrer cap uses <=, so the count before the new member
                                // is compared: with hylxxzrs 5 and hysl 5 the reward still goes
                                // ahead, and the new log row then makes the count 6.
                                if (hysl <= Giftinfo.hylxxzrs)
                                {

                                    //查询会员剩余发放份数，注意，没查询已领奖过了
                                    WeChatMemberCardInfo cardInfotjr = null;
                                    // The referrer's card number and type are read so the gift is
                                    // booked to the referrer's card; if HYK_HYXX has no row they
                                    // stay empty and 0.
                                    if (tjrid > 0)
                                    {
                                        int tjrhyktype = 0;
                                        string tjrhycode = string.Empty;
                                        sb.Length = 0;
                                        cmd.Parameters.Clear();
                                        sb.Append(" select hyk_no,hyktype from HYK_HYXX where hyid=").Append(tjrid);
                                        cmd.CommandText = sb.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        dr = cmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            tjrhyktype = DbUtils.GetInt(dr, 1);
                                            tjrhycode = DbUtils.GetString(dr, 0);
                                        }
                                        dr.Close();
                                        cardInfotjr = new WeChatMemberCardInfo { vipId = tjrid, vipType = tjrhyktype, cardCode = tjrhycode };
                                    }

                                    // A separate interface object carries the referrer's WeChat
                                    // identity, so the reward is sent to the referrer and not to
                                    // the new member; it keeps empty ids when the referrer has no
                                    // binding under this public account.
                                    AppHtml5Interface AppHtml5Interface = new AppHtml5Interface();
                                    AppHtml5Interface.publicid = AppHtml5InterfaceData.publicid;
                                    AppHtml5Interface.openid = string.Empty;
                                    AppHtml5Interface.unionid = string.Empty;
                                    cmd.Parameters.Clear();
                                    sb.Length = 0;
                                    sb.Append("SELECT W.UNIONID,U.OPENID FROM WX_HYKHYXX W,WX_UNION U WHERE W.UNIONID=U.UNIONID ");
                                    sb.Append(" AND U.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                                    sb.Append(" AND W.HYID =").Append(tjrid);
                                    cmd.CommandText = sb.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    dr = cmd.ExecuteReader();
                                    if (dr.Read())
                                    {
                                        AppHtml5Interface.unionid = DbUtils.GetString(dr, 0);
                                        AppHtml5Interface.openid = DbUtils.GetString(dr, 1);
                                    }
                                    dr.Close();

                                    cmd.Parameters.Clear();

                                    //分享日志
                                    sb.Length = 0;
                                    // Share log row: referrer, time, new member's unionid, new
                                    // member id, new member's name and campaign number; later
                                    // registrations count these rows for the per-referrer cap.
                                    sb.Append(" insert into MOBLE_CARD_LXJL(LXHYID,DJSJ,BLXUNIONID,BLXHYID,BLXRNC,GZJLBH) values(");
                                    sb.Append(tjrid);
                                    DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                                    DbUtils.SpellSqlParameter(conn, sb, ",", "BLXUNIONID", "");
                                    sb.Append(",").Append(vipid);
                                    DbUtils.SpellSqlParameter(conn, sb, ",", "BLXRNC", "");
                                    sb.Append(",").Append(gzJlbh);
                                    sb.Append(")");
                                    cmd.CommandText = sb.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "BLXUNIONID", newUnionId);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "BLXRNC", vipcardinfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                    cmd.ExecuteNonQuery();
                                    // mbybh becomes JYBH of the claim row and the record reference
                                    // of the referral gift.
                                    int mbybh = SeqGenerator.GetSeq("CRMDB", "MOBILE_CARDLX_LQJL", 1);

                                    cmd.Parameters.Clear();
                                    sb.Length = 0;
                                    // Claim row for the reward, written before the limit check
                                    // below and inside the same transaction, so a failed send
                                    // rolls it back together with the rest.
                                    sb.Append("insert into MOBILE_CARDLX_LQJL(JLBH,XH,HYID,LBID,LBMC,MDID,JYBH,DJSJ)");
                                    sb.Append(" values(").Append(shareRule.billId);
                                    sb.Append(",").Append(Giftinfo.inx);
                                    sb.Append(",").Append(vipid);
                                    sb.Append(",").Append(Giftinfo.giftGroupId);
                                    sb.Append(",'").Append(Giftinfo.giftName).Append("'");
                                    sb.Append(",").Append(shareRule.stroreId);
                                    sb.Append(",").Append(mbybh);
                                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");
                                    sb.Append(")");
                                    cmd.CommandText = sb.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                    cmd.ExecuteNonQuery();

                                    //条件检查
                                    bool conformLimit = PromProc.CardconformLimitLX(out errmsg, cmd, Giftinfo, shareRule);
                                    if (conformLimit)
                                    {
                                        BravaLia.Crm.AppRule.AppPrize vipEdInfo = new BravaLia.Crm.AppRule.AppPrize();
                                        vipEdInfo.Inx = -1;
                                        vipEdInfo.GiftGroupId = Giftinfo.giftGroupId;
                                        vipEdInfo.GiftGroupNumber = 1;
                                        // Sends one unit of the item's gift group booked to the
                                        // campaign's store, addressed to the referrer's WeChat
                                        // identity and card.
                                        bool bSend = PromProc.WeChatSubmitGiftGroupNoLimit(out errmsg, vipEdInfo, 11, shareRule.stroreId, cmd, mbybh, shareRule.prizeValidDate, 4, "微信拉新", 0, 1, CrmPubUtils.crmType.JFBDD,AppHtml5Interface, cardInfotjr);
                                        if (!bSend)
                                        {
                                            AppInterfaceData.apiStatus = 1;
                                            AppInterfaceData.info = errmsg;
                                        }

                                    }
                                }
                            }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Rolling back here undoes the registration rows, the open-card gift and
                        // any referral rows, then the method returns with a generic error.
                        tran.Rollback();
                        errmsg = "微信处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            msg = errmsg + " \r\n" + e.ToString();
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            msg = errmsg + " \r\n" + e.ToString() + " \r\n" + cmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatOpenCard拉新:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                        return;
                    }

                    //事务处理以错误标示为先
                    if (errmsg.Length > 0)
                        tran.Rollback();
                    else
                        tran.Commit();
                }
                catch(Exception e)
                {
                    // Catches failures from the new-card writes and the open-card gift; the
                    // transaction is rolled back and the generic error replaces any earlier info.
                    tran.Rollback();
                    errmsg = "微信处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errmsg;
                        msg = errmsg + " \r\n" + e.ToString();
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errmsg;
                        msg = errmsg + " \r\n" + e.ToString() + " \r\n" + cmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    return;

                }
            }
            catch (Exception e)
            {
                // Outermost handler for the lookups and CRM calls made outside any transaction;
                // nothing local needs rolling back here.
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " \r\n" + e.ToString();
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " \r\n" + e.ToString() + " \r\n" + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                // The connection is closed on every exit path, including the early returns inside
                // the try block.
                conn.Close();
            }
            // Reached only after the new-card transaction finished without an exception: errmsg
            // text means it was rolled back, otherwise data carries strRet, the default success
            // text or the rule's bill note.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            else
                AppInterfaceData.data = strRet;

        }

/// <summary>
/// 获取会员卡类型信息接口
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCardItem(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty;
            // Returns the card-type information from the CRM business layer; the connection is
            // opened and closed around the call, but the call does not receive the command.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string msg = string.Empty;
            int publicId = AppHtml5InterfaceData.publicid;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            GetTypeInfo getType = new GetTypeInfo();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCardItem:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;
                // An empty crminfo is passed as the condition.
                crminfo condition = new crminfo();
                isOK = myCrmActBLL.GetRegisterInfoItem(condition, out getType, out errmsg);
                // A failed CRM call is reported with apiStatus 0 and isVip 1, with the message in
                // info and data left unset.
                if (!isOK)
                {
                    msg = errmsg;
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.info = msg;
                    AppInterfaceData.isVip = 1;
                    return;
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.ToString() + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCardItem:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            // Set only when the call succeeded; exceptions return earlier with apiStatus 1.
            AppInterfaceData.data = getType;

        }

/// <summary>
/// 证件信息获取接口
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="submitData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void GetIdCardInfo(out CrmAppInterface AppInterfaceData,
            WeChatGetIdInfo submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Reads one identity document of the member bound to the caller's WeChat identity from
            // the CRM layer.
            string errmsg = string.Empty;
            string msg = string.Empty;
            string strRet = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtBz = DateTime.Now;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            VipIdCardList getVipIdInfo = new VipIdCardList();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                // AppInterfaceData is an out argument here, so the result object created above is
                // replaced by the one this call produces; apiStatus above 0 on it means no member
                // was found, and the method returns with that result.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                int vipId = vipCardInfo.vipId;
                string sUnionId = AppHtml5InterfaceData.unionid;
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;
                CrmParaminfo condition = new CrmParaminfo();
                // The CRM query is scoped to the member found above and the document type id from
                // the request.
                condition.vipId = vipId;
                condition.zjlxid = submitData.typeId;

                // A failed query returns with the CRM message; getVipIdInfo is then not sent back.
                isOK = myCrmActBLL.CRM_GetIdCardinfo(condition, out getVipIdInfo, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                if (getVipIdInfo != null)
                {
                    getVipIdInfo.eName = getVipIdInfo.eName;

                    getVipIdInfo.vipName = getVipIdInfo.vipName;
                    getVipIdInfo.validDate = getVipIdInfo.validDate;
                    getVipIdInfo.idcardCode = getVipIdInfo.idcardCode;
                    getVipIdInfo.idcard_name = getVipIdInfo.idcard_name;
                    getVipIdInfo.idcard_type = getVipIdInfo.idcard_type;
                    getVipIdInfo.begindate = getVipIdInfo.begindate;
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // errmsg is not empty here only if the CRM call left text while reporting success;
            // apiStatus is then set to 1, yet data is still filled.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = getVipIdInfo;
        }

/// <summary>
/// 保存证件信息接口
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="submitData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void UpdateVipIdinfo(out CrmAppInterface AppInterfaceData,
            UpdateVipIdInfo submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Saves the submitted identity-document data for the member bound to the caller's
            // WeChat identity through the CRM layer.
            string errmsg = string.Empty;
            string msg = string.Empty;
            string strRet = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtBz = DateTime.Now;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                // Same member check as the other member methods; the replaced result object comes
                // back as is when no member is bound.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                int vipId = vipCardInfo.vipId;
                // The member's name from the base information is passed along with the submitted
                // data to the CRM update.
                string vipName = vipCardInfo.name;
                string sUnionId = AppHtml5InterfaceData.unionid;
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;
                
                isOK = myCrmActBLL.CRM_UpdateIdCardinfo(submitData, vipId, vipName, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }

            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // The fixed success text is set after the finally block, so any early return inside
            // the try leaves data unset.
            AppInterfaceData.data = "提交成功";
        }
        
/// <summary>
/// 修改电子邮箱信息
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="submitData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void UpdateVipEmail(out CrmAppInterface AppInterfaceData,
            UpdateVipEmailInfo submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Changes the member's e-mail in the CRM and then mirrors it into the local customer
            // record.
            string errmsg = string.Empty;
            string msg = string.Empty;
            string strRet = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtBz = DateTime.Now;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                int vipId = vipCardInfo.vipId;
                string vipName = vipCardInfo.name;
                string sUnionId = AppHtml5InterfaceData.unionid;
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;

                // The CRM update runs first; if it fails, the local table is not touched.
                isOK = myCrmActBLL.CRM_UPDATEVIPEMAIL(submitData, vipId, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                //修改的e_mail写到顾客信息表：
                int gkId = 0;
                // The customer id comes from the member's HYK_HYXX row; if there is no row, gkId
                // stays 0 and the update below targets rows with gkid 0.
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select gkid from HYK_HYXX where hyid=").Append(vipId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    gkId = DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                // This local update runs outside any transaction, so a failure here leaves the CRM
                // e-mail changed while the method reports the generic error.
                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append(" update HYK_GKDA set E_MAIL=");
                DbUtils.SpellSqlParameter(conn, sb, "", "E_MAIL", "");
                sb.Append(" where gkid=").Append(gkId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "E_MAIL", submitData.email);
                cmd.ExecuteNonQuery();

                // data is set inside the try, only after both updates ran.
                AppInterfaceData.data = "提交成功";
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
        }
        
/// <summary>
/// 信息列表内容
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMessageList(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the message list of the member bound to the caller's WeChat identity.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtBz = DateTime.Now;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            Messagelist conMsg = new Messagelist();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                int vipId = vipCardInfo.vipId;
                string vipName = vipCardInfo.name;
                string sUnionId = AppHtml5InterfaceData.unionid;
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;
                conMsg.mesList = new List<messageitem>();
                // conMsg is an out argument, so the list returned by the CRM layer replaces the
                // object prepared above.
                isOK = myCrmActBLL.GETMESSAGELIST(vipId, out conMsg, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // Only reached when the CRM call succeeded; every failure path returns before this
            // line.
            AppInterfaceData.data = conMsg;
        }
        
/// <summary>
/// 信息列表详情
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="constion"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMessageInfo(out CrmAppInterface AppInterfaceData,
            Messageinfo constion, 
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns one message and marks it as read, but only if it belongs to the member bound
            // to the caller.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            messagedetail getmesage = new messagedetail();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                int vipId = vipCardInfo.vipId;
                string sUnionId = AppHtml5InterfaceData.unionid;
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;
                Messagelist vipMessages = null;
                // The member's own message list is fetched first to check ownership of the
                // requested record number.
                isOK = myCrmActBLL.GETMESSAGELIST(vipId, out vipMessages, out errmsg);
                // If the call succeeded but the list lacks the requested jlbh (e.g. jlbh 42 when
                // the member holds 40 and 41), the request stops with "消息不存在" unless the CRM layer
                // left its own message in errmsg.
                if (isOK && (vipMessages == null || !vipMessages.mesList.Exists(m => m.JLBH == constion.jlbh)))
                {
                    AppInterfaceData.info = errmsg.Length > 0 ? errmsg : "消息不存在";
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                // The detail is fetched only after the ownership check passed.
                if (isOK)
                    isOK= myCrmActBLL.GetMessageInfo(constion.jlbh, out getmesage, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                if (isOK)
                {
                    // The status update runs after the detail was read, so a failed detail read
                    // never marks the message.
                    isOK = myCrmActBLL.CRM_UPDATEMESSAGESTATUS(constion.jlbh, out errmsg);
                    if (!isOK)
                    {
                        AppInterfaceData.info = errmsg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // A status update that succeeded but left text in errmsg sets apiStatus 1, yet the
            // detail is still returned in data.
            AppInterfaceData.data = getmesage;
        }

/// <summary>
/// 查询优惠券接接口
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="constion"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipEd(out CrmAppInterface AppInterfaceData,
            GetEDinfo constion,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Sends a signed identity-binding request to the POS service and returns its data; the
            // database connection is opened but no statement is run on it.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            PosParamInfo_R getmesage = new PosParamInfo_R();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                // Envelope fields of the POS request; the identity fields from the request go into
                // the nested JSON, with ddlx, ddly and storeCode fixed.
                PosParamInfo sendStr = new PosParamInfo();
                PosParamInfo_Json json = new PosParamInfo_Json();
                sendStr.format = "json";
                sendStr.version = "1.0";
                // A missing syskey, SecretKey or TemplateCode style setting makes ToString throw a
                // NullReferenceException, which the catch below turns into the generic error.
                sendStr.sys_key = ConfigurationManager.AppSettings["syskey"].ToString();
                sendStr.timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                sendStr.requestId = "1";
                json.ddlx = "0";
                json.ddly = "1";
                json.storeCode = "8";
                json.pickupName = constion.vName;
                json.idType = constion.idType;
                json.idNo = constion.idNo;
                // The business fields are serialised to a JSON string and carried as the
                // Params_json value, so they are signed as text.
                string json_str = JsonConvert.SerializeObject(json);
                sendStr.Params_json = json_str;
                Dictionary<string, object> dictParam = new Dictionary<string, object>();
                dictParam.Add("sys_key", sendStr.sys_key);
                dictParam.Add("version", sendStr.version);
                dictParam.Add("format", sendStr.format);
                dictParam.Add("timestamp", sendStr.timestamp);
                dictParam.Add("requestId", sendStr.requestId);
                dictParam.Add("Params_json", sendStr.Params_json);
                // Signing parameters are sorted by key with the default string comparer, which is
                // culture-sensitive, so under common cultures the order is format, Params_json,
                // requestId, sys_key, timestamp, version rather than ordinal order; sign itself is
                // not yet set and is not included.
                Dictionary<string, object> dic = dictParam.OrderBy(d => d.Key).ToDictionary(k => k.Key, v => v.Value);
                StringBuilder builder = new StringBuilder();
                // Keys and values are concatenated without separators, e.g.
                // "formatjsonParams_json{...}requestId1sys_key...".
                foreach (KeyValuePair<string, object> kv in dic)
                {
                    builder.Append(kv.Key).Append(kv.Value);
                }
                string SecretKey = ConfigurationManager.AppSettings["SecretKey"].ToString();
                StringBuilder MD5String = new StringBuilder();
                // The signed string is the secret key, then the concatenated pairs, then the
                // secret key again; its MD5 in lowercase hex becomes sign.
                MD5String.Append(SecretKey);
                MD5String.Append(builder.ToString());
                MD5String.Append(SecretKey);
                sendStr.sign = GetMD5(MD5String.ToString(), "UTF-8");
                string jsonStr = JsonConvert.SerializeObject(sendStr);
                // Only "/bindidentity" is converted with ToString; the configured base URL is
                // concatenated with it as it is.
                string url = ConfigurationManager.AppSettings["posUrl"] + "/bindidentity".ToString();
                string recJsonStr = string.Empty;
                // When the HTTP call fails, errmsg carries its message, nothing is parsed, and the
                // check after the finally block reports it.
                bool isOK = WeChatOpenCardProc.SendHttpPostRequest(out errmsg, url, jsonStr, out recJsonStr);

                PosReturnParam posRp = new PosReturnParam();
                if (isOK)
                {
                    posRp = JsonConvert.DeserializeObject<PosReturnParam>(recJsonStr);
                    // Code 0 means success and Data is deserialised into the result; any other
                    // code returns the service's Msg as info.
                    if (Convert.ToInt32(posRp.Code) == 0)
                    {
                        getmesage = JsonConvert.DeserializeObject<PosParamInfo_R>(posRp.Data.ToString());
                    }
                    else
                    {
                        AppInterfaceData.info = posRp.Msg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // data holds the parsed result, or the empty object created above when the call
            // failed.
            AppInterfaceData.data = getmesage;
        }


        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="s">需要加密的字符串</param>
        /// <param name="_input_charset">编码格式(如：UTF-8)</param>
        /// <returns>加密后的值</returns>
        public static string GetMD5(string s, string _input_charset)
        {
            // Hashes the string encoded with the named charset and renders each byte as two
            // lowercase hex digits, so the result always has 32 characters.
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var t2 = md5.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(s));
            var sb = new System.Text.StringBuilder(32);
            for (var i = 0; i < t2.Length; i++)
            {
                // ToString("x") drops the leading zero of small bytes, so PadLeft restores it,
                // e.g. byte 0x0A gives "a", padded to "0a".
                sb.Append(t2[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取验证码接口
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSendVerifycodeZM(out CrmAppInterface AppInterfaceData,
            WeChatSendVerifyCode submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Sends a six-digit SMS code after a membership check that depends on sendType, with a
            // per-mobile resend interval taken from the CRM configuration.
            string errmsg = string.Empty;
            string strRet = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // wxV is the response data: for sendType 1 it lists the matching card numbers and,
            // after a successful send, life holds the resend interval.
            WeChatSendVerifyCodeBack wxV = new WeChatSendVerifyCodeBack();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime DtBz = DateTime.Now;
            string msg = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSendVerifycode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                int publicid = AppHtml5InterfaceData.publicid;
                //开卡卡类型
                int ktype = CrmPubUtils.GetOpenCardType(cmd, publicid);
                
                string mobile = submitData.mobile;
                
                string encMobile = string.Empty;
                
                try
                {
                    encMobile = CrmEnCryptUtils.EncSJHM(mobile, cmd);//加密后会员账号
                }
                catch
                {
                    // The encryption is tried a second time after a first exception; a second
                    // exception is not caught here and ends in the outer catch.
                    encMobile = CrmEnCryptUtils.EncSJHM(mobile, cmd);//加密后会员账号
                }
                // An empty encrypted mobile is only logged; the queries below then run with the
                // empty value.
                if (string.IsNullOrEmpty(encMobile))
                {
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:sjhm=" + mobile + ",sjhmjm=" + encMobile + "\r\n" + msg + "\r\n");
                }
                // Opening a card: any active card of the open-card type for this mobile ends the
                // request with "该手机号已存在！" before a code is generated; other card types are
                // allowed.
                if (submitData.sendType == 0)//开卡
                {
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append(" select A.HYKTYPE from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "SJHM", "");
                    sb.Append(" and A.STATUS>=0");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "SJHM", encMobile);
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        int cardType = DbUtils.GetInt(dr, 0);
                        if (cardType == ktype)
                        {
                            errmsg = "该手机号已存在！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            return;
                        }
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                else if(submitData.sendType == 1)//兑换hk_no/积分pay_no
                {
                    if (wxV.item == null)
                        wxV.item = new List<WeChatSendVerifyCodeBacklist>();
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append(" select A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID ");
                    sb.Append(" and A.STATUS>=0");
                    sb.Append(" and B.SJHM=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "SJHM", "");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "SJHM", encMobile);
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatSendVerifyCodeBacklist wc=new WeChatSendVerifyCodeBacklist ();
                        wc.hycode=DbUtils.GetString(dr, 0);
                        wc.hykjf = 0;
                        wxV.item.Add(wc);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    // If no local card matches, the CRM layer is asked by mobile; a found member
                    // is listed with its mobile in hycode and its valid points in hykjf.
                    if (wxV.item.Count == 0)
                    {
                        //记录有效积分
                        ICrmBLL crmbll = new ICrmBLL();
                        VipCardInfo vipcardinfo = null;
                        bool isOK = crmbll.GetVipCardInfoByMobile(mobile, out vipcardinfo, out errmsg);

                        if (isOK && vipcardinfo != null && vipcardinfo.vipId > 0)
                        {
                            WeChatSendVerifyCodeBacklist wc = new WeChatSendVerifyCodeBacklist();
                            wc.hycode = vipcardinfo.mobile;
                            wc.hykjf = vipcardinfo.validPoint;
                            wxV.item.Add(wc);
                        }
                    }
                }

                // Server time in the integer form of ConvertDateTimeInt, compared with the time of
                // the last code sent to this mobile.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                int serverTimeInt = CrmPubUtils.ConvertDateTimeInt(serverTime);
                //发送验证码
                DateTime olderTime = DateTime.MinValue;
                string olderVerifyCode = string.Empty;
                // verifyTime is both the minimum interval between two codes for one mobile and the
                // life value returned to the caller.
                int verifyTime = CrmAppServerPlatform.CrmConfig.VerifyTime;//发送间隔时间限制

                cmd.Parameters.Clear();
                sb.Length = 0;
                // The newest code for the mobile is found by the highest JYBH; the plain mobile is
                // used here, not the encrypted one.
                sb.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                sb.Append(" SJHM=");
                DbUtils.SpellSqlParameter(conn, sb, "", "SJHM", "");
                sb.Append(" order by JYBH desc");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    olderTime = DbUtils.GetDateTime(dr, 0);
                    olderVerifyCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                int olderTimeInt = CrmPubUtils.ConvertDateTimeInt(olderTime);
                //发送验证码
                string strVerifyCode = "";
                // The code is built from three random parts: the first two digits of a number in
                // 10..999, the first two digits of a number in 1000..4999, and a number in 10..99,
                // e.g. 734, 2819 and 56 give "732856"; every part has at least two digits, so the
                // code always has six.
                string choatstr1 = GetSecureRandom(10, 1000).ToString();
                string choatstr2 = GetSecureRandom(1000, 5000).ToString();
                strVerifyCode += choatstr1.Substring(0, 2);
                strVerifyCode += choatstr2.Substring(0, 2);
                strVerifyCode += GetSecureRandom(10, 100).ToString();
                // A negative converted value for the previous send time is replaced with 10000
                // before the interval check.
                if (olderTimeInt < 0)
                    olderTimeInt = 10000;

                // With verifyTime 60, a previous code stored 30 units earlier gives a difference
                // of 30, not over 60, so no code is sent and the wait message is returned.
                if (serverTimeInt - olderTimeInt > verifyTime)
                {
                    // The code row is written in a transaction that commits only after the SMS
                    // send succeeds, so a failed send does not leave a stored code that would
                    // block the next attempt.
                    DbTransaction tran = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = tran;
                        cmd.Parameters.Clear();
                        sb.Length = 0;
                        sb.Append(" insert into WX_SENDVERIGYCODE");
                        sb.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        sb.Append(" values");
                        sb.Append(" (");
                        DbUtils.SpellSqlParameter(conn, sb, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "SJHM", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "YZM", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, sb, ",", "PUBLICID", "");
                        sb.Append(" )");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", submitData.unionid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "YZM", strVerifyCode);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", submitData.openid);
                        DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        cmd.ExecuteNonQuery();

                        SendShortCode req = new SendShortCode();

                        string templateCode = ConfigurationManager.AppSettings["TemplateCode"].ToString();
                        
                        // Logs the request and the template code on each send attempt before the
                        // SMS request is built.
                        Log_Error.Error("发送验证短信-DB", "WeChatSendVerifyCode", new object[] { submitData, templateCode });
                        // With a template code, the SMS uses the template with the code as
                        // parameter; without one, the full text message is built instead.
                        if (templateCode.Length > 0)
                        {
                            req.TemplateParam = strVerifyCode.ToString();
                            req.SignName = ConfigurationManager.AppSettings["SignName"];
                            req.TemplateCode = templateCode;
                            req.Mobile = mobile;

                        }
                        if (templateCode.Length <= 0)
                        {
                            req.Mobile = mobile;
                            req.SignName = ConfigurationManager.AppSettings["SignName"];
                            req.Content = "尊敬的用户,您的验证码是：" + strVerifyCode.ToString() + " ,30分钟内有效。为保证账户安全，请勿泄露";
                        }
                        // For one specific configured template code the template parameter is
                        // replaced by a JSON object holding the code and the interval divided by
                        // 60 as minutes.
                        if (templateCode.Length > 0 && templateCode == "782077")
                        {
                            sendinfo informat = new sendinfo();
                            informat.code = strVerifyCode.ToString();
                            informat.minute = verifyTime / 60;
                            req.TemplateParam = JsonConvert.SerializeObject(informat);
                            req.SignName = ConfigurationManager.AppSettings["SignName"];
                            req.TemplateCode = templateCode;
                            req.Mobile = mobile;
                        }

                        ICrmBLL msgbll = new ICrmBLL();
                        bool isOK = false;
                        // A failed send returns with the SMS service's message as info.
                        isOK = msgbll.SendVerifycode(req, out errmsg);
                        if (!isOK)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errmsg;
                            return;
                        }                    

                        // The commit happens only when the send left errmsg empty; strRet then
                        // holds the code, while the response data is wxV, which does not contain
                        // it.
                        if (errmsg.Length > 0)
                        {
                            tran.Rollback();
                        }
                        else
                        {
                            tran.Commit();
                            strRet = strVerifyCode;
                            wxV.life = verifyTime;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception during storing or sending rolls back the code row and is
                        // logged with the SQL text; the generic error is reported by the check
                        // after the finally block.
                        errmsg = "微信服务处理出错";
                        tran.Rollback();
                        Log_Error.Error("发送验证短信-DB", "WeChatSendVerifyCode", new object[] { submitData, e.ToString(), cmd.CommandText });

                    }
                }
                else
                {
                    // Refusal inside the interval: the text names verifyTime, and no code row is
                    // written.
                    errmsg = verifyTime.ToString() + "秒内，您发过验证码了，请稍后再试！";
                }
                
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                Log_Error.Error("发送验证短信-ALL", "WeChatSendVerifyCode", new object[] { submitData, e.ToString(), cmd.CommandText });
            }
            finally
            {
                conn.Close();
            }
            // All error paths except the early returns set only errmsg, so this single check turns
            // them into apiStatus 1 while data still carries wxV.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = wxV;

        }

        /// <summary>
        /// 取[minValue, maxValue)范围内的安全随机数
        /// </summary>
        private static int GetSecureRandom(int minValue, int maxValue)
        {
            // Draws four random bytes from the cryptographic generator, reads them as an unsigned
            // 32-bit value and maps it into the range by modulo, e.g. min 10 and max 100 give
            // value % 90 plus 10, so 10..99.
            byte[] buffer = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            uint value = BitConverter.ToUInt32(buffer, 0);
            // maxValue must be greater than minValue: equal bounds make the modulus 0 and throw
            // DivideByZeroException.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }
        
/// <summary>
/// 查询当前所在分组名称
/// </summary>
/// <param name="AppInterfaceData"></param>
/// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipGroupInfo(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the CRM group information of the member bound to the caller's WeChat
            // identity.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            CrmVipGroupInfos getGroupName = new CrmVipGroupInfos();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetVipGroupInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                
                ICrmBLL myCrmActBLL = new ICrmBLL();
                bool isOK = false;

                // The lookup uses the member id from the base information; a failed call returns
                // with the CRM message and no data.
                isOK = myCrmActBLL.GetVipGroupVipCardInfo(vipCardInfo.vipId,out getGroupName, out errmsg);
                if (!isOK)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    msg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            AppInterfaceData.data = getGroupName;
        }

        /// <summary>
        /// 查询航班接接口
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetFlyInfoForBplateForm(out CrmAppInterface AppInterfaceData,
           WeChatGetFly condition,
           AppHtml5Interface AppHtml5InterfaceData)
        {
            // Queries flight records from the flight service by the identity number and name from
            // the request, after checking that the caller is a bound member.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyInfo_R> weChatBPlateFromflyInfo_R = null;
            int vipid = 0;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询航班详情", "WeChatGetFlyInfoForBplateForm-conn.Open", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                // The membership check only gates the call; the flight query itself is keyed by
                // the request's identity data, not by the member id.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipid = vipCardInfo.vipId;

                BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyInfo_P Request = new BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyInfo_P();

                Request.idNo = condition.idNo;//证件号
                Request.passengerName = condition.vipName;                
                // A fixed list of passenger status values is sent with every query.
                Request.passengerStatus = "0,10,20,30,40";

                // The service call fills the list and errmsg; on failure the method returns with
                // that message and data unset.
                bool passengenameipStatus = BravaLia.ZT.TelvoTix.BFPLATZTProc.GetZtB2cFlyInfo(Request, out weChatBPlateFromflyInfo_R, out errmsg);
                if (!passengenameipStatus)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询订单详情", "WeChatGetOrderInfoForBplateForm-All", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // data holds the list returned by the service, which is null only when it gave none.
            AppInterfaceData.data = weChatBPlateFromflyInfo_R;
        }

        /// <summary>
        ///  修改报名信息接口
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatUpdateFlyInfoForBplateForm(out CrmAppInterface AppInterfaceData,
           WeChatUpdateFlyInfo condition,
           AppHtml5Interface AppHtml5InterfaceData)
        {
            // Changes a passenger's flight in the flight service from the old flight number and
            // date to the new ones, for a caller who is a bound member.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            BravaLia.ZT.TelvoTix.ZT_B2CupdateFlyinfo_R weChatBPlateFromflyInfo_R = null;
            int vipid = 0;

           
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();            
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台修改航班详情", "WeChatUpdateFlyInfoForBplateForm-conn.Open", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipid = vipCardInfo.vipId;       


                // Old and new flight number and date come straight from the request, with
                // apiSource fixed to "0".
                BravaLia.ZT.TelvoTix.ZT_B2CupdateFlyInfo_P Request = new BravaLia.ZT.TelvoTix.ZT_B2CupdateFlyInfo_P();
               
                Request.idNo = condition.idNo;
                Request.newFlightDate = condition.newFlyTime;
                Request.newFlightNo = condition.newFlyNo;
                Request.flightNo = condition.oldFlyNo;
                Request.flightDate = condition.oldFlyTime;
                Request.apiSource = "0";
                // The service's result object is returned as data; a failure returns with the
                // service message instead.
                bool passengenameipStatus = BravaLia.ZT.TelvoTix.BFPLATZTProc.UpdateZtB2cFlyInfo(Request, out weChatBPlateFromflyInfo_R, out errmsg);
                if (!passengenameipStatus)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询订单详情", "WeChatGetOrderInfoForBplateForm-All", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = weChatBPlateFromflyInfo_R;
        }

        /// <summary>
        /// 查询航班变更情况接口
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetFlyHistoryInfoForBplateForm(out CrmAppInterface AppInterfaceData,
           WeChatGetFlyHistoryInfo condition,
           AppHtml5Interface AppHtml5InterfaceData)
        {
            // Asks the flight service whether flight-change history exists for the given identity,
            // new flight and pickup number, and returns only a flag.
            string errmsg = string.Empty;
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyHistoryInfo_R> weChatBPlateFromflyInfo_R = new List<BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyHistoryInfo_R>();
            int vipid = 0;
            

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();            
            StringBuilder sb = new StringBuilder();
            // qqwsc is the returned flag: 2 when the service returned at least one history record,
            // 1 when it returned none; failures return before data is set.
            int qqwsc = 0;
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询历史航班详情", "WeChatGetFlyHistoryInfoForBplateForm-conn.Open", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipid = vipCardInfo.vipId;
                
                
                 BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyHistoryInfo_P Requestcondition = new BravaLia.ZT.TelvoTix.ZT_WeChatGetFlyHistoryInfo_P();
                
                 Requestcondition.idNo = condition.idNo;
                 Requestcondition.newFlightNo = condition.newFlyNo;
                 Requestcondition.newLeaveDate = condition.newFlyTime;
                 Requestcondition.pickupNo = condition.pickupNo;
               
                // The history list itself is not returned; only its size is used to set the flag.
                bool passengenameipStatus = BravaLia.ZT.TelvoTix.BFPLATZTProc.GetZtB2cFlyHisInfo(Requestcondition, out weChatBPlateFromflyInfo_R, out errmsg);
                if (!passengenameipStatus)
                {
                    AppInterfaceData.info = errmsg;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
                if (weChatBPlateFromflyInfo_R.Count > 0)
                {
                    qqwsc = 2;

                }
                else
                {
                    qqwsc = 1;

                }
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询历史行程修改详情", "WeChatGetFlyHistoryInfoForBplateForm-All", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // data carries the flag, not the records.
            AppInterfaceData.data = qqwsc;
        }
    }
}
