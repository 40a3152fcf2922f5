/*
 * Resolves a WeChat user, keyed by unionid, to a member card and rewards members with coupons or
 * points. FindVipBaseInformation finds the member and records the user's unionid for the public
 * account in WX_UNION. It then picks a card, loads it from the remote CRM or falls back to the
 * local tables, and validates it. IsNotVipMakeFans gives a non-member a generated fan code.
 * GetPromPrimaryKey pre-allocates sequence numbers that SetPromGift or SetPromGiftByCrm then pass
 * to the coupon, points and code-coupon routines. Every method shares the caller's DbCommand and
 * clears its parameters before and after each statement, so calls can follow one another on the
 * same command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Security.Cryptography;
using BravaLia.Pub;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// Fills AppInterfaceData with an error text and apiStatus 1 when the user is not a member,
        /// the card cannot be found, or the card is abnormal or expired. Otherwise it leaves the
        /// default status and returns the card in cardInfo. cardInfo stays null for non-members and
        /// for missing cards. Database errors during the WX_UNION write are rethrown as
        /// MyDbException after a rollback.
        /// </summary>
        public static void FindVipBaseInformation(out CrmAppInterface AppInterfaceData, out WeChatMemberCardInfo cardInfo, AppHtml5Interface AppHtml5InterfaceData, DbCommand cmd)
        {
            // Both out values are set first, so every return path, including the non-member one,
            // hands back a fresh result object and a null card.
            AppInterfaceData = new CrmAppInterface();
            cardInfo = null;
            StringBuilder SqlCmd = new StringBuilder();
            DbDataReader Rd = null;
            int vipId = 0;
            string unionId = AppHtml5InterfaceData.unionid;

            // The command is reused from the caller, so parameters left over from earlier calls
            // must be dropped before this query binds UNIONID.
            cmd.Parameters.Clear();

            SqlCmd.Length = 0;
            SqlCmd.Append("select HYID from WX_HYKHYXX where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
            cmd.CommandText = SqlCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

            DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
            Rd = cmd.ExecuteReader();
            // Only the first matching row is read; a HYID of zero or a missing row both count as
            // "not a member" below.
            if (Rd.Read())
            {
                vipId = DbUtils.GetInt(Rd, 0);
            }
            Rd.Close();

            cmd.Parameters.Clear();

            // isVip is set to 2 only on this branch; the member branch leaves it at whatever
            // CrmAppInterface defaults to.
            if (vipId <= 0)
            {
                AppInterfaceData.info = "您还不是会员!";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.isVip = 2;
            }
            else
            {
                //本地
                bool isHaveWx_Union = false;
                // Checks whether this unionid already has a WX_UNION row for the current public
                // account; the write below runs only when it does not.
                cmd.Parameters.Clear();
                SqlCmd.Length = 0;
                SqlCmd.Append("select OPENID from WX_UNION where UNIONID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                // publicid is an int appended directly into the SQL, while UNIONID goes through a
                // bound parameter.
                SqlCmd.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                cmd.CommandText = SqlCmd.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                Rd = cmd.ExecuteReader();
                if (Rd.Read())
                {
                    isHaveWx_Union = true;
                }
                Rd.Close();
                cmd.Parameters.Clear();
                if (!isHaveWx_Union)
                {
                    // The update-then-insert pair runs in its own transaction on the shared
                    // connection, so the row is either fully added or rolled back before the
                    // exception is rethrown.
                    DbTransaction Tran = cmd.Connection.BeginTransaction();
                    try
                    {
                        cmd.Transaction = Tran;
                        cmd.Parameters.Clear();
                        SqlCmd.Length = 0;
                        // The update changes nothing (it sets OPENID to itself); it serves only to
                        // report through its row count whether the row exists inside the
                        // transaction.
                        SqlCmd.Append(" update WX_UNION set OPENID=OPENID");
                        SqlCmd.Append(" where UNIONID =").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                        SqlCmd.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        cmd.CommandText = SqlCmd.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                        // Zero affected rows means no row for this unionid and public account, so
                        // one is inserted with the caller's openid.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            SqlCmd.Length = 0;
                            SqlCmd.Append(" insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                            SqlCmd.Append(" values(");
                            SqlCmd.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                            SqlCmd.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            SqlCmd.Append(",").Append(AppHtml5InterfaceData.publicid);
                            SqlCmd.Append(",4)");//!!!!!总部
                            cmd.CommandText = SqlCmd.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid);
                            cmd.ExecuteNonQuery();
                        }
                        cmd.Parameters.Clear();
                        Tran.Commit();
                    }
                    catch (Exception e)
                    {
                        // After a rollback the original exception message is wrapped, so callers
                        // see MyDbException rather than the provider's exception type.
                        Tran.Rollback();
                        throw new MyDbException(e.Message,true);
                    }
                }

                //商城按主卡去查找微信按unionid选择的卡
                int vipIdTmp = 0;
                // A card chosen explicitly in WX_CHOICEHYK takes priority over the default pick
                // below.
                cmd.Parameters.Clear();
                SqlCmd.Length = 0;
                SqlCmd.Append("select HYID from WX_CHOICEHYK where UNIONID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                cmd.CommandText = SqlCmd.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                Rd = cmd.ExecuteReader();
                if (Rd.Read())
                {
                    vipIdTmp = DbUtils.GetInt(Rd, 0);
                }
                Rd.Close();
                cmd.Parameters.Clear();
                // Example: if WX_HYKHYXX gave HYID 10 and WX_CHOICEHYK holds 25, card 25 is used;
                // if WX_CHOICEHYK has no row, the ordered query below decides.
                if (vipIdTmp > 0)
                    vipId = vipIdTmp;
                else
                {
                    cmd.Parameters.Clear();
                    SqlCmd.Length = 0;
                    // Falls back to the member's first card whose type is listed in WX_SHOW_KLX,
                    // ordered by INX. If this finds nothing, vipId keeps the value from the first
                    // lookup.
                    SqlCmd.Append("select a.HYID from HYK_HYXX a,WX_SHOW_KLX b, WX_HYKHYXX c where c.UNIONID= ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                    SqlCmd.Append(" and c.HYID=a.HYID and a.HYKTYPE=b.HYKTYPE order by INX");
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                    Rd = cmd.ExecuteReader();
                    if (Rd.Read())
                    {
                        vipId = DbUtils.GetInt(Rd, 0);
                    }
                    Rd.Close();
                    cmd.Parameters.Clear();
                }
                VipCardInfo vipInfo = null;
                bool getInfoFromLineServer = true;
                ICrmBLL Ibll = new ICrmBLL();
                string msgIbll = string.Empty;
                // A false return from the remote CRM call selects the local-table path. A true
                // return with a null or zero-id vipInfo leaves cardInfo null, which becomes the
                // "card does not exist" reply.
                getInfoFromLineServer = Ibll.GetVipCardInfoById(vipId, out vipInfo, out msgIbll);
                if (!getInfoFromLineServer)
                {
                    //本地
                    SqlCmd.Length = 0;
                    // Columns 9 (server time) and 10 are selected, but only the ordinals read
                    // below are copied into cardInfo.
                    SqlCmd.Append("select H.HYID,H.HYKTYPE,H.HYK_NO,H.HY_NAME,H.CDNR,H.YXQ,H.MDID,H.STATUS,H.JKRQ,")
                        .Append(CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(",H.FXDW,K.HYKNAME from HYK_HYXX H,HYKDEF K where H.HYKTYPE=K.HYKTYPE AND  H.HYID=").Append(vipId);
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    Rd = cmd.ExecuteReader();
                    // On this local path status comes straight from the STATUS column, and fields
                    // such as balance, points and qrCode are not filled.
                    if (Rd.Read())
                    {
                        cardInfo = new WeChatMemberCardInfo();

                        cardInfo.vipId = DbUtils.GetInt(Rd, 0);
                        cardInfo.vipType = DbUtils.GetInt(Rd, 1);
                        cardInfo.cardCode = DbUtils.GetString(Rd, 2);
                        // The name and type-name reads pass the charset flag and a length of 40 to
                        // DbUtils.GetString.
                        cardInfo.name = DbUtils.GetString(Rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese,40);
                        cardInfo.trackContent = DbUtils.GetString(Rd, 4);
                        cardInfo.validTime = DbUtils.GetDateTime(Rd, 5);
                        cardInfo.storeId = DbUtils.GetInt(Rd, 6);
                        cardInfo.status = DbUtils.GetInt(Rd, 7);
                        cardInfo.bookTime = DbUtils.GetDateTime(Rd, 8);
                        cardInfo.vipTypeName = DbUtils.GetString(Rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                    }
                    Rd.Close();
                }
                else
                {
                    // Only a remote record with a positive vipId produces a card; other results
                    // fall through with cardInfo still null.
                    if (vipInfo != null&& vipInfo.vipId>0)
                    {
                        cardInfo = new WeChatMemberCardInfo();

                        cardInfo.vipId = vipInfo.vipId;
                        cardInfo.vipType = vipInfo.vipCardType;
                        cardInfo.cardCode = vipInfo.vipCode;
                        cardInfo.name = vipInfo.vipName;
                        cardInfo.trackContent = vipInfo.vipCode;//打印优惠券卡号条码！！！！！！！！！！！
                        // Empty dates are skipped and leave the field unset. A non-empty string
                        // that DateTime.Parse cannot read throws out of this method.
                        if (!string.IsNullOrEmpty(vipInfo.validDate))
                        {
                            cardInfo.validTime = DateTime.Parse(vipInfo.validDate);

                        }
                        cardInfo.storeId = vipInfo.storeid;
                        cardInfo.validCent = vipInfo.validPoint;
                        cardInfo.mobile = vipInfo.mobile;
                        if (!string.IsNullOrEmpty(vipInfo.registerDate))
                        {
                            cardInfo.bookTime =DateTime.Parse(vipInfo.registerDate);

                        }
                  
                        // Remote status starts at -1 and becomes 1 only when the CRM status text
                        // is exactly "有效卡". Any other text later triggers the abnormal-card reply.
                        cardInfo.status = -1;
                        cardInfo.invalidCent = vipInfo.invalidcent;
                        cardInfo.invalidCentData = vipInfo.invalidCentDate;
                        cardInfo.balance = vipInfo.balance;
                        cardInfo.couponNum = vipInfo.couponNum;
                        cardInfo.vipbirthday = vipInfo.birthday;
                        if (!string.IsNullOrEmpty(vipInfo.status) && vipInfo.status.Equals("有效卡"))
                        {
                            cardInfo.status = 1;
                        }
                        cardInfo.vipTypeName = vipInfo.vipCardTypeName;
                        string qrCode = string.Empty;
                        // The QR code is fetched with the chosen vipId. Its message output is
                        // ignored, and qrCode keeps whatever the call returns, starting from
                        // empty.
                        Ibll.GetVipQrcode(vipId, out qrCode, out msgIbll);
                        cardInfo.qrCode = qrCode;

                        cardInfo.needpoint = vipInfo.needpoint;
                        cardInfo.nextvipType = vipInfo.nextvipType;
                        cardInfo.nextvipTypeName = vipInfo.nextvipTypeName;
                        cardInfo.upgradeMode = vipInfo.upgradeMode;//升级方式，0 累计消费金额积分，1 冲值金额，2 购物积分
                        cardInfo.VipCardTypeList =vipInfo.VipCardTypeList;
                        cardInfo.idCardList = vipInfo.idCardLists;
                        cardInfo.MessageTypeInfos = vipInfo.MessageTypeInfos;

                        cardInfo.PointsTypeInfoList = vipInfo.PointsTypeInfoList;
                        cardInfo.isPremium = vipInfo.isPremium;
                        cardInfo.cardCost = vipInfo.cardCost;
                        cardInfo.payValidDate = vipInfo.payValidDate;
                        cardInfo.payDate = vipInfo.payDate;
                        cardInfo.curPeriodMoney = vipInfo.curPeriodMoney;
                    }
                }

                // A null card here covers both a local query with no row and a remote reply
                // without a usable vipId.
                if (cardInfo == null)
                {
                    AppInterfaceData.info = "该会员卡不存在!";
                    AppInterfaceData.apiStatus = 1;
                }
                else
                {
                    string storecode = string.Empty;
                    cmd.Parameters.Clear();
                    SqlCmd.Length = 0;

                    // Looks up the store code for the card's store, but only when that store is a
                    // bound store of some WX_PUBLIC row. storeId is concatenated as an int.
                    SqlCmd.Append("SELECT M.MDDM FROM WX_PUBLIC A,WX_MDDY M WHERE A.BAND_MDID = M.MDID AND M.MDID = " + cardInfo.storeId.ToString());
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    Rd = cmd.ExecuteReader();
                    if (Rd.Read())
                    {
                        storecode = DbUtils.GetString(Rd, 0); 
                    }
                    Rd.Close();
                    cmd.Parameters.Clear();
                    // storecode stays empty when the join finds no row, and cardInfo.storecode is
                    // then left untouched.
                    if (storecode != "")
                    {
                        cardInfo.storecode = storecode;
                    }
                    // The status check runs before the expiry check, so an abnormal card reports
                    // only the status message, even if it has also expired.
                    if (cardInfo.status < 0)
                    {
                        AppInterfaceData.info = "您的会员卡状态异常，请联系客服！您的卡号为:" + cardInfo.cardCode;
                        AppInterfaceData.apiStatus = 1;

                    }
                    else if (cardInfo.validTime < DateTime.Now.Date)
                    {
                        // The comparison is against today's date at midnight, so a card whose
                        // validTime falls on today still passes.
                        AppInterfaceData.info = "您的会员卡已过有效期，请联系客服！您的卡号为:" + cardInfo.cardCode;
                        AppInterfaceData.apiStatus = 1;
                    }
                }
            }
        }

        //没有创建会员就创建粉丝
        public static void IsNotVipMakeFans(out CrmAppInterface AppInterfaceData, out FansInfo fansInfo, AppHtml5Interface AppHtml5InterfaceData, DbCommand cmd)
        {
            // Returns the existing fan code for the unionid, or creates and stores a new one.
            // fansInfo stays null when the insert transaction fails, because the exception is
            // swallowed after rollback. AppInterfaceData is only initialised and never given a
            // status here.
            AppInterfaceData = new CrmAppInterface();
            fansInfo = null;
            StringBuilder SqlCmd = new StringBuilder();
            DbDataReader Rd = null;
            string unionId = AppHtml5InterfaceData.unionid;
            string openid = AppHtml5InterfaceData.openid;
            int publicid = AppHtml5InterfaceData.publicid;
            string fansCode = string.Empty;

            cmd.Parameters.Clear();

            SqlCmd.Length = 0;
            SqlCmd.Append("select FANCODE from WX_FANS where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
            cmd.CommandText = SqlCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
            Rd = cmd.ExecuteReader();
            if (Rd.Read())
            {
                fansCode = DbUtils.GetString(Rd, 0);
            }
            Rd.Close();

            cmd.Parameters.Clear();

            // A non-empty FANCODE means the fan already exists, and no sequence number is taken.
            if (fansCode != "")
            {
                fansInfo = new FansInfo();
                fansInfo.fansCode = fansCode;
            }
            else
            {
                string msg = string.Empty;
                // The sequence is drawn before the transaction, so a rolled-back insert still
                // consumes a number.
                int seq = SeqGenerator.GetSeq_CD("CRMDB", "HYK_HYXX_FANS",1);
                string code = "8";
                // The code is "8" followed by the sequence padded to seven digits; for example,
                // seq 123 gives "80000123". PadLeft does not truncate, so seq 12345678 gives the
                // nine-character "812345678".
                fansCode = code + seq.ToString().PadLeft(7, '0');
                DbTransaction Tran = cmd.Connection.BeginTransaction();
                try
                {
                    cmd.Transaction = Tran;
                    cmd.Parameters.Clear();
                    SqlCmd.Length = 0;
                    // Same no-op update pattern as for WX_UNION: a zero row count inside the
                    // transaction is the signal to insert.
                    SqlCmd.Append(" update WX_FANS set FANCODE=FANCODE");
                    SqlCmd.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        SqlCmd.Length = 0;
                        SqlCmd.Append(" insert into WX_FANS(UNIONID,FANCODE)");
                        SqlCmd.Append(" values(");
                        SqlCmd.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                        // fansCode contains only digits built above, so it is quoted straight into
                        // the SQL rather than bound.
                        SqlCmd.Append(",'").Append(fansCode).Append("'");
                        SqlCmd.Append(")");
                        cmd.CommandText = SqlCmd.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                        cmd.ExecuteNonQuery();
                    }
                    cmd.Parameters.Clear();
                    Tran.Commit();
                    fansInfo = new FansInfo();
                    fansInfo.fansCode = fansCode;
                }
                catch
                {
                    // The catch swallows the exception, so callers detect failure only by fansInfo
                    // being null.
                    Tran.Rollback();
                }
            }
        }

        /// <summary>
        /// 生成账户变更所需的编号
        /// </summary>
        /// <param name="giftRule">规则详情</param>
        /// <param name="seqProc">账户变更所需的编号：优惠券号，积分记录号，积分交易号</param>
        public static void GetPromPrimaryKey(WeiXinOpenCardRuleBillItem giftRule, out WeChatBillPrimaryKey seqProc)
        {
            // Gift types other than 1 and 2 get no numbers, so every id in seqProc stays at its
            // default.
            seqProc = new WeChatBillPrimaryKey(); 
            // With projectVersion above zero only the coupon id or the point id is drawn. The
            // other branch also draws a point-detail id, which SetPromGift later uses as seqJYBH.
            if (CrmAppServerPlatform.Config.projectVersion > 0)
            {
                //crm库预生成编码
                if (giftRule.giftType == 1)
                {
                    seqProc.seqCouponId = SeqGenerator.GetSeq("CRMDB", "HYK_YHQCLJL", 1);
                }
                if (giftRule.giftType == 2)
                {
                    seqProc.seqPointId = SeqGenerator.GetSeq("CRMDB", "HYK_JFBDD", 1);
                }
            }
            else
            {
                //商城库预生成编码
                if (giftRule.giftType == 1)
                {
                    seqProc.seqCouponId = SeqGenerator.GetSeq("CRMDB", "HYK_YHQCLJL", 1);
                }
                if (giftRule.giftType == 2)
                {
                    seqProc.seqPointId = SeqGenerator.GetSeq("CRMDB", "HYK_JFBDD", 1);
                    seqProc.seqPointDetailId = SeqGenerator.GetSeq("CRMDB", "HYK_JFBDJLMX", 1);
                }
            }    
        }

        /// <summary>
        /// 【商城库】优惠券、积分、电子优惠券账户变更操作
        /// </summary>
        /// <param name="msg">出错提示信息</param>
        /// <param name="cmd"></param> 
        /// <param name="giftRule">规则详情</param>
        /// <param name="seqProc">账户变更所需的编号：优惠券号，积分记录号，积分交易号</param>
        /// <param name="parameter">参数</param>
        public static void SetPromGift(out string msg,DbCommand cmd, WeiXinOpenCardRuleBillItem giftRule, WeChatBillPrimaryKey seqProc, WeChatChangeAccoutParameters parameter)
        {
            // Dispatches one gift by giftType: 1 coupon, 2 points, 4 code coupon. Any other type
            // does nothing and returns an empty msg. msg is whatever the called routine reports.
            msg = string.Empty;
            if (giftRule.giftType == 1)//优惠券
            {
                // The pre-allocated coupon id replaces parameter.seq only when one was generated;
                // otherwise the caller's seq feeds the order number in ProcCrmUpdateCoupon.
                if (seqProc.seqCouponId > 0) parameter.seq = seqProc.seqCouponId;
                ProcCrmUpdateCoupon(out msg, giftRule, parameter, cmd);
            }
            else if (giftRule.giftType == 2)//积分
            {
                // seqJLBH is always overwritten, even with 0, while seqJYBH keeps the caller's
                // value unless a detail id was allocated.
                parameter.seqJLBH = seqProc.seqPointId;
                if (seqProc.seqPointDetailId > 0) parameter.seqJYBH = seqProc.seqPointDetailId;
                ProcCrmUpdateCent(out msg, giftRule, parameter, cmd);
            }
            else if (giftRule.giftType == 4)
            {
                ProcSaveCrmCodeCoupon(out msg, giftRule, parameter, cmd);
            }
        }

        /// <summary>
        /// 【普通库】生成优惠券编码
        /// </summary>
        /// <param name="msg">出错提示信息</param>
        /// <param name="giftRule">规则详情</param>
        /// <param name="parameter">参数</param>
        /// <param name="unionId">微信unionid</param>
        /// <param name="cmd"></param>
        public static void ProcSetCodeCoupon(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter, string unionId, DbCommand cmd)
        {
            // Issues one code coupon in the local tables: it reads the definition by BMQID,
            // generates the code, inserts YHQCODE, optionally adds the balance account, and logs
            // the issue in YHQCODE_CLJL. A failed insert sets msg, but the method carries on to
            // the next statement, and msg ends up holding the last failure.
            msg = string.Empty;
            StringBuilder SqlCmd = new StringBuilder();
            DbDataReader Rd = null;
            cmd.Parameters.Clear();
            WeChatCodeCoupon codeCoupons = null;
            SqlCmd.Length = 0;
            SqlCmd.Append("select a.YHQMC,a.ISCODED,a.CODELEN,a.CODEPRE,a.CODESUF,a.YHQID,B.BMQFFGZID,B.BJ_JEZH from YHQDEF a,BMQDEF b ");
            // giftId is used as the BMQID key and is appended as a number; the YHQID of the joined
            // definition becomes CouponType.
            SqlCmd.Append(" where a.YHQID = b.YHQID and b.BMQID= ").Append(giftRule.giftId);
            cmd.CommandText = SqlCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            Rd = cmd.ExecuteReader();
            if (Rd.Read())//把优惠券编码暴露给外界
            {
                codeCoupons = new WeChatCodeCoupon();
                codeCoupons.CouponType = DbUtils.GetInt(Rd, 5);
                codeCoupons.CouponTypeName = DbUtils.GetString(Rd, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                codeCoupons.CodeLength = DbUtils.GetInt(Rd, 2);
                codeCoupons.CodePrefix = DbUtils.GetString(Rd, 3);
                codeCoupons.CodeSuffix = DbUtils.GetString(Rd, 4);
                codeCoupons.Balance = giftRule.couponMoney;
                codeCoupons.useBeginDate = giftRule.couponBeginDate.Date;
                codeCoupons.useEndDate = giftRule.couponValidDate.Date;
                // A positive rule-level BMQFFGZID wins over the value stored on the definition.
                if (giftRule.bmqffgzId > 0)
                {
                    codeCoupons.bmqffgzid = giftRule.bmqffgzId;
                }
                else
                {
                    codeCoupons.bmqffgzid = DbUtils.GetInt(Rd, 6);
                }
                codeCoupons.bj_jezh = DbUtils.GetInt(Rd, 7);
            }
            Rd.Close();
            cmd.Parameters.Clear();
            // No matching definition means the gift rule points at a coupon that does not exist,
            // and nothing is written.
            if (codeCoupons == null)
            {
                msg = "规则设置有误";
            }
            else
            {
                // The code is the prefix, the YHQCODE sequence zero-padded, two random digits and
                // the suffix.
                int seqYHQCODE = SeqGenerator.GetSeqYHQCODE("CRMDB", 1);
                byte[] randomBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // The modulo keeps the random part between 0 and 98, so the D2 format always
                // yields exactly two digits.
                int randomPart = (int)(BitConverter.ToUInt32(randomBytes, 0) % 99);
                // Two characters are reserved for the random part, and the sequence width never
                // drops below 6. Example: prefix "AB", no suffix, CodeLength 12 gives 12-2-0-2 =
                // 8, so seq 4521 and random 7 give "AB0000452107". A D format widens rather than
                // truncates, so an overlong sequence makes the code longer than CodeLength.
                int seqLength = codeCoupons.CodeLength - codeCoupons.CodePrefix.Length - codeCoupons.CodeSuffix.Length - 2;
                if (seqLength < 6) seqLength = 6;
                string code = string.Format("{0}{1:D" + seqLength.ToString() + "}{2:D2}{3}", codeCoupons.CodePrefix, seqYHQCODE, randomPart, codeCoupons.CodeSuffix);

                codeCoupons.codes.Add(code);
                if (codeCoupons.codes != null)
                {
                    SqlCmd.Length = 0;
                    // The coupon is stored with STATUS 1, tied to the member, the BMQ issue bill
                    // and the caller's unionid. Dates go through named parameters bound after the
                    // SQL is built.
                    SqlCmd.Append("insert into YHQCODE(YHQCODE,YHQID,YHQMZ,BEGINDATE,ENDDATE,CXID,MDID_FQ,FQSJ,STATUS,HYID,BMQID,BMQFFDH,BMQFFGZID,UNIONID) ");
                    SqlCmd.Append("  values('").Append(codeCoupons.codes[0]);
                    SqlCmd.Append("',").Append(codeCoupons.CouponType);
                    SqlCmd.Append(",").Append(codeCoupons.Balance.ToString("f2"));

                    // This SpellSqlParameter overload appends the separator and placeholder
                    // directly into SqlCmd. The matching values are added after CommandText is
                    // set.
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "BEGINDATE", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "ENDDATE", "");

                    SqlCmd.Append(",").Append(giftRule.promId);
                    SqlCmd.Append(",").Append(parameter.storeId);  
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "FQSJ", "");
                    SqlCmd.Append(",1"); 
                    SqlCmd.Append(",").Append(parameter.vipId); 

                    SqlCmd.Append(",").Append(giftRule.giftId);
                    SqlCmd.Append(",").Append(giftRule.billId);
                    SqlCmd.Append(",").Append(codeCoupons.bmqffgzid);
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "UNIONID", "");//回传微信unionid
                    SqlCmd.Append(")");
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "BEGINDATE", codeCoupons.useBeginDate);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "ENDDATE", codeCoupons.useEndDate);            
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "FQSJ", parameter.serverTime);
                    // A null unionid is stored as an empty string instead of passing null to the
                    // parameter helper.
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId ?? string.Empty);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = cmd.CommandText + "失败";
                    }
                    cmd.Parameters.Clear();
                    // Amount-tracked coupons also get a YHQCODE_JEZH row with the full balance and
                    // zero used, plus a computed ciphertext. The balance returned from the
                    // encryption call is not used afterwards.
                    if (codeCoupons.bj_jezh == 1)
                    {
                        SqlCmd.Length = 0;
                        SqlCmd.Append("insert into YHQCODE_JEZH(YHQCODE,YE,JYDJJE) ");
                        SqlCmd.Append("  values('").Append(codeCoupons.codes[0]);
                        SqlCmd.Append("',").Append(codeCoupons.Balance.ToString("f2"));
                        SqlCmd.Append(",").Append(0);
                        SqlCmd.Append(")");
                        cmd.CommandText = SqlCmd.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        //计算密文
                        double balance = codeCoupons.Balance;
                        WeChatCodeCouponProc.EncryptBalanceOfCodeCoupon(cmd, SqlCmd, codeCoupons.codes[0], parameter.serverTime, out balance);
                    }
                    // The log record takes its own YHQCODE_CLJL sequence number; CLLX records the
                    // WeChat operation type from the parameters.
                    int seqJYBH = SeqGenerator.GetSeq("CRMDB", "YHQCODE_CLJL", 1);
                    SqlCmd.Length = 0;
                    cmd.Parameters.Clear();
                    SqlCmd.Append("insert into YHQCODE_CLJL(JYBH,CLLX,CLSJ,MDID,SKYDM,YHQCODE,JFJE,DFJE,ZY,YHQMZ,JZRQ,JYID,LMSHID,BMQID,JLBH,YE,BJ_JEZH)");
                    SqlCmd.Append("values(").Append(seqJYBH);
                    SqlCmd.Append(",").Append(parameter.WeChatType);
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "CLSJ", "");
                    SqlCmd.Append(",").Append(parameter.storeId);//门店代码
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "SKYDM", "");
                    SqlCmd.Append(",'").Append(codeCoupons.codes[0]).Append("'");
                    SqlCmd.Append(",").Append(codeCoupons.Balance.ToString("f2"));
                    // The debit column is 0 and the credit column equals the face value, so the
                    // log records the whole amount as issued.
                    SqlCmd.Append(",0");
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "ZY", "");
                    SqlCmd.Append(",").Append(codeCoupons.Balance.ToString("f2"));
                    DbUtils.SpellSqlParameter(cmd.Connection, SqlCmd, ",", "JZRQ", "");
                    SqlCmd.Append(",0");
                    SqlCmd.Append(",0");//优惠券流水号没有
                    SqlCmd.Append(",").Append(giftRule.giftId);//优惠券类型
                    SqlCmd.Append(",").Append(parameter.billId);//微信优惠券流水号
                    SqlCmd.Append(",").Append(codeCoupons.Balance.ToString("f2"));
                    if (codeCoupons.bj_jezh == 1)
                        SqlCmd.Append(",1");
                    else
                        SqlCmd.Append(",0");
                    SqlCmd.Append(")");
                    cmd.CommandText = SqlCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", parameter.serverTime); 
                    // The cashier code is always bound as an empty string with length 10.
                    DbUtils.AddStrInputParameterAndValue(cmd, 10, "SKYDM", "");
                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", parameter.note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JZRQ", parameter.serverTime.Date);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = cmd.CommandText + "失败";
                    }
                }
            }
        }

        //更新crm优惠券账户变更账户
        public static void ProcCrmUpdateCoupon(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter, DbCommand cmd)
        {
            // Records the coupon grant in WX_ORDERTOCRM as pending, calls the remote CRM, and
            // deletes the pending row only after success. A failed remote call therefore leaves
            // the row in place with STATUS 0.
            msg = string.Empty;
            string crmServerUrl;
            crmServerUrl = string.Empty;
            cmd.Parameters.Clear();
            Crm_UpdateCoupon_P value = new Crm_UpdateCoupon_P();
            // Example: WeChatType 3 with code "ABC" gives "wx03_ABC". With no code, seq 42 at a
            // time of 2401151030 gives "wx0324011510300000000042".
            if (!string.IsNullOrEmpty(parameter.code))
            {
                value.orderNo = "wx" + parameter.WeChatType.ToString().PadLeft(2,'0') + "_" + parameter.code;
            }
            else
            {
                value.orderNo = "wx" + parameter.WeChatType.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyMMddHHmm") + parameter.seq.ToString().PadLeft(10, '0');
            }
            value.vipId = parameter.vipId;
            value.couponType = giftRule.giftId;
            value.promotionId = 0;
            // The total is the face value times the quantity, with quantity floored at 1: 20 with
            // quantity 0 gives 20, and with quantity 3 gives 60.
            value.couponMoney = giftRule.couponMoney * Math.Max(1, giftRule.giftQuantity);
            value.couponEndTime = giftRule.couponValidDate.ToString("yyyy-MM-dd");
            value.storecode = parameter.storeCode;
            value.cashier = string.Empty;
            value.brief = parameter.note;

            StringBuilder SqlCmd = new StringBuilder();
            SqlCmd.Length = 0;
            SqlCmd.Append("INSERT INTO WX_ORDERTOCRM(BILLID,ORDERNO,VIPID,COUPONTYPE,PROMOTIONID,COUPONMONEY,COUPONENDTIME,STORECODE,CASHIER,BRIEF,STATUS,LX)");
            SqlCmd.Append("  values(").Append(parameter.billId);
            SqlCmd.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "ORDERNO"));
            SqlCmd.Append(",").Append(value.vipId);
            SqlCmd.Append(",").Append(value.couponType);
            SqlCmd.Append(",").Append(value.promotionId);
            SqlCmd.Append(",").Append(value.couponMoney.ToString("f2"));
            // End date, store code and cashier are quoted directly into the SQL, while the order
            // number and brief are bound parameters.
            SqlCmd.Append(",'").Append(value.couponEndTime);
            SqlCmd.Append("','").Append(value.storecode);
            SqlCmd.Append("','").Append(value.cashier);
            SqlCmd.Append("',").Append(DbUtils.SpellSqlParameter(cmd.Connection, "BRIEF"));
            SqlCmd.Append(",0,1)");
            cmd.CommandText = SqlCmd.ToString();
            DbUtils.AddStrInputParameterAndValue(cmd, 60, "ORDERNO", value.orderNo);
            DbUtils.AddStrInputParameterAndValue(cmd, 100, "BRIEF", value.brief ?? string.Empty);
            if (cmd.ExecuteNonQuery() == 0)
            {
                // Returning here skips both the remote call and the parameter clear, so the
                // command still holds ORDERNO and BRIEF.
                msg = cmd.CommandText + "WX_ORDERTOCRM插入记录失败"; return;
            }
            cmd.Parameters.Clear();

            ICrmBLL Ibll = new ICrmBLL();
            bool isSuccess = Ibll.UpdateVipCoupon(value, out msg);//可打印的优惠券
            // A default message is supplied only when the CRM reports failure without one; a
            // message returned on success is kept as is.
            if (!isSuccess && string.IsNullOrEmpty(msg))
            {
                msg = "crm电子优惠券账户变更失败!";
            }
            if (isSuccess)
            {
                SqlCmd.Length = 0;
                SqlCmd.Append("delete from WX_ORDERTOCRM where orderno=");
                SqlCmd.Append(DbUtils.SpellSqlParameter(cmd.Connection, "ORDERNO"));
                SqlCmd.Append(" and BILLID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "BILLID"));
                SqlCmd.Append(" and COUPONTYPE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "COUPONTYPE"));
                cmd.CommandText = SqlCmd.ToString();
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "ORDERNO", value.orderNo);
                DbUtils.AddIntInputParameterAndValue(cmd, "BILLID", parameter.billId);
                DbUtils.AddIntInputParameterAndValue(cmd, "COUPONTYPE", value.couponType);
                // The delete matches on order number, bill id and coupon type together, so only
                // the row inserted above is removed.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = cmd.CommandText + "WX_ORDERTOCRM记录删除失败";
                }
                cmd.Parameters.Clear();               
            }
        }
        //更新crm优惠券账户变更账户
        public static void SetPromGiftByCrm(out string msg, DbCommand cmd, WeiXinOpenCardRuleBillItem giftRule, WeChatBillPrimaryKey seqProc, WeChatChangeAccoutParameters parameter)
        {
            // Same routing as SetPromGift, but the type-1 and type-2 checks are independent ifs.
            // Type 4 sits in the else of the points check.
            msg = string.Empty;
            if (giftRule.giftType == 1)//优惠券
            {
                if (seqProc.seqCouponId > 0) parameter.seq = seqProc.seqCouponId;
                ProcCrmUpdateCoupon(out msg, giftRule, parameter, cmd);
            }
            if (giftRule.giftType == 2)//积分
            {
                parameter.seqJLBH = seqProc.seqPointId;
                if (seqProc.seqPointDetailId > 0) parameter.seqJYBH = seqProc.seqPointDetailId;
                ProcCrmUpdateCent(out msg, giftRule, parameter, cmd);
            }
            else if (giftRule.giftType == 4)
            {
                ProcSaveCrmCodeCoupon(out msg, giftRule, parameter, cmd);
            }
        }
        /// <summary>
        /// Sends one code-coupon grant to the remote CRM through SaveVipCouponCode and writes
        /// nothing to the local database. The result is reported only through msg and the CRM's
        /// return value.
        /// </summary>
        public static void ProcSaveCrmCodeCoupon(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter, DbCommand cmd)
        {
            msg = string.Empty;
            StringBuilder SqlCmd = new StringBuilder();
            DbDataReader Rd = null;
            cmd.Parameters.Clear();
            List<Crm_CouponCodeInfo> couponCodeInfos = null;
            Crm_SaveCouponCode_P value = new Crm_SaveCouponCode_P();
            value.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
            value.vipId = parameter.vipId;
            if (!string.IsNullOrEmpty(parameter.code))
            {
                // With a code, the order number has no "wx" prefix. Example: WeChatType 3 and code
                // "ABC" give "03_ABC".
                value.orderNo = parameter.WeChatType.ToString().PadLeft(2, '0') + "_" + parameter.code;
            }
            else
            {
                // Without a code, a YHQCODE_CLJL sequence number is consumed only to build a
                // unique order number, in the same "wx" + type + time + 10-digit form as
                // ProcCrmUpdateCoupon.
                int seqJYBH = SeqGenerator.GetSeq("CRMDB", "YHQCODE_CLJL", 1);
                value.orderNo = "wx" + parameter.WeChatType.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyMMddHHmm") + seqJYBH.ToString().PadLeft(10, '0');
            }

            value.storeCode = parameter.storeCode;
            int billId = giftRule.billId;           
            // One list entry carries the whole grant: quantity, face value per coupon and the date
            // range trimmed to whole days. wxjlbh repeats the rule's bill id.
            value.couponCodeList.Add(new Crm_SaveCouponCodeItem_P { codeCouponId = giftRule.giftId, useBeginDate = giftRule.couponBeginDate.Date.ToString("yyyy-MM-dd"),
                useEndDate = giftRule.couponValidDate.Date.ToString("yyyy-MM-dd"), balance = giftRule.couponMoney, offerQuantity = giftRule.giftQuantity,promId=giftRule.promId,wxjlbh= giftRule.billId});


            ICrmBLL Ibll = new ICrmBLL();
            bool isSuccess = Ibll.SaveVipCouponCode(value, out couponCodeInfos, out msg);
            // As in ProcCrmUpdateCoupon, a fallback message is set only when the failure came back
            // with none.
            if (!isSuccess&& string.IsNullOrEmpty(msg))
            {
                msg = "crm电子优惠券账户变更失败!";
            }
        }
    }
}
