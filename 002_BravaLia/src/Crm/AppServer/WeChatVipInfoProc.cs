/*
 * Serves the WeChat member pages of the CRM. Each public static method answers one request by
 * reading or writing member, card, coupon and profile rows, and hands back a CrmAppInterface
 * through an out parameter. Most methods share one shape: stamp a fresh CrmAppInterface, open a
 * connection from DbConnManager, and resolve the caller through PromProc.FindVipBaseInformation.
 * They then run a chain of SQL statements through one reused DbCommand and StringBuilder, logging
 * each with CrmPubUtils.WriteDataSQLLog. Card updates, coupon lists and upgrades go to ICrmBLL,
 * and member lookup and point grants go to PromProc. Failures become apiStatus 1 with a short info
 * text and a logged trace, and a finally block closes the connection. Several methods share
 * tables, so rows one writes, such as the WX_HYXXGXJL update log, change what another returns or
 * allows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using EVVONEX.Pub;
using BFLogFactory;
using BravaLia.Pub;

using SqlDbType = System.Data.SqlDbType;
using System.Data.SqlClient;
using System.Configuration;

using System.Timers;
using System.Data;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// The class holds no fields. Every request builds its own connection, command, reader, SQL
    /// buffer and result object inside the called method. Calls therefore share nothing in memory,
    /// and state passes from one request to the next only through the database tables they read and
    /// write.
    /// </summary>
    public class WeChatVipInfoProc
    {
        /// <summary>
        /// 功能：微信公众号中获取卡会员信息
        /// <param name="AppInterfaceData">输出参数</param>
        /// <param name="interfaceType">请求接口类型 0--个人专区首页面会员卡信息 1--会员绑定/切换卡成功后跳转的会员卡首页信息 2--微信端首页会员卡样式数据源 3--完善会员信息 4--获取会员卡信息 5--会员专区 
        /// 6--优惠券列表</param>
        /// </summary>
        public static void WeChatGetVipCardInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, int interfaceType)
        {
            // Builds one WeChatGetVipInfo for the page chosen by interfaceType. After the member
            // is resolved, card fields are copied from the WeChatMemberCardInfo the lookup
            // returns. The switch then runs the extra queries for that type: card-type name and
            // image for 0, 1, 2, 3 and 5; mobile for 1; coupons and names for 2; profile and
            // region ids for 3; coupon lists for 4, 5 and 6. A value outside 0 to 6 matches no
            // case, so the reply holds only the copied fields.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            // Read only in cases 5 and 6, where it selects the show-number setting through
            // CrmPubUtils.GetIsShowNumber. That value is copied onto every code coupon those cases
            // return.
            int publicId = AppHtml5InterfaceData.publicid; //公众号ID
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            // One connection, one command and one SQL buffer serve every statement in this method.
            // Each block resets sql.Length to 0, replaces CommandText, reads, then closes its
            // reader and clears parameters before the next block reuses the command. A new query
            // added to any case has to follow the same reset, run, close and clear order, or it
            // would inherit stale text or parameters.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                // A failure to open is not turned into an apiStatus reply here. It is rethrown as
                // MyDbException, so the caller receives an exception instead of a filled
                // CrmAppInterface and must handle that case itself.
                conn.Open();
            }
            catch (Exception eDb)
            {
                throw new MyDbException(eDb.Message, true);
            }
            try
            {
                int appVipId = 0;
                int appVipType = 0;
                WeChatMemberCardInfo normalVipCardInfo = null;
                // AppInterfaceData is passed as out, so this call assigns a new reply object in
                // place of the one built above. Member data comes back separately in
                // normalVipCardInfo, which every later step reads.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                // A positive apiStatus from the lookup ends the request here. The finally block
                // still closes the connection, and data is never assigned on this path.
                if (AppInterfaceData.apiStatus > 0) return;

                // Types 4 and 6 choose the member id their coupon queries use. Any isVip other
                // than 2 takes the card's id and type. An isVip of 2 clears the lookup status to 0
                // so the request continues, and sets appVipType to -1 and appVipId to 0. The
                // shorter copy below is then skipped, and the coupon steps run against member id
                // 0.
                if (interfaceType == 4 || interfaceType == 6)
                {
                    if (AppInterfaceData.isVip != 2)
                    {
                        if (AppInterfaceData.apiStatus > 0) return;
                        appVipId = normalVipCardInfo.vipId;
                        appVipType = normalVipCardInfo.vipType;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 0;
                        appVipType = -1;
                        appVipId = 0;
                    }
                }

                // Every type other than 4 and 6 copies the full card record into the reply first.
                // The later cases only add fields or overwrite some of these, such as vipTypeName,
                // point and mobile.
                if (interfaceType != 4 && interfaceType != 6)
                {
                    appWeChatGetVipInfo.vipNo = normalVipCardInfo.cardCode;
                    appWeChatGetVipInfo.vipName = normalVipCardInfo.name;
                    appWeChatGetVipInfo.vipType = normalVipCardInfo.vipType;
                    appWeChatGetVipInfo.validDate = normalVipCardInfo.validTime;
                    appWeChatGetVipInfo.qrCode = normalVipCardInfo.qrCode;
                    appWeChatGetVipInfo.bookTime = normalVipCardInfo.bookTime;
                    appWeChatGetVipInfo.foundTime = normalVipCardInfo.foundTime;
                    appWeChatGetVipInfo.distributionCompany = normalVipCardInfo.distributionCompany;
                    appWeChatGetVipInfo.storeId = normalVipCardInfo.storeId;
                    appWeChatGetVipInfo.HYID = normalVipCardInfo.vipId;
                    appWeChatGetVipInfo.point = normalVipCardInfo.validCent;
                    appWeChatGetVipInfo.vipTypeName = normalVipCardInfo.vipTypeName;
                    appWeChatGetVipInfo.mobile = normalVipCardInfo.mobile;
                    appWeChatGetVipInfo.inxvalidCent = normalVipCardInfo.invalidCent;
                    appWeChatGetVipInfo.invalidCentData = normalVipCardInfo.invalidCentData;
                    appWeChatGetVipInfo.balance = normalVipCardInfo.balance;
                    appWeChatGetVipInfo.couponNum = normalVipCardInfo.couponNum;
                    // The birthday string is converted only when present. Text that
                    // Convert.ToDateTime cannot read throws FormatException, and the generic catch
                    // below then reports the whole request as a service error.
                    if (!string.IsNullOrEmpty(normalVipCardInfo.vipbirthday))
                    {
                        appWeChatGetVipInfo.birthday = Convert.ToDateTime(normalVipCardInfo.vipbirthday);
                    }

                    appWeChatGetVipInfo.needpoint = normalVipCardInfo.needpoint;
                    appWeChatGetVipInfo.nextvipType = normalVipCardInfo.nextvipType;
                    appWeChatGetVipInfo.nextvipTypeName = normalVipCardInfo.nextvipTypeName;
                    
                    appWeChatGetVipInfo.upgradeMode = normalVipCardInfo.upgradeMode; //升级模式
                    appWeChatGetVipInfo.VipCardTypeLists = normalVipCardInfo.VipCardTypeList;
                    appWeChatGetVipInfo.IdCardList = normalVipCardInfo.idCardList;
                    appWeChatGetVipInfo.MessageTypeInfo = normalVipCardInfo.MessageTypeInfos;
                    appWeChatGetVipInfo.PointsTypeInfoList = normalVipCardInfo.PointsTypeInfoList;
                    appWeChatGetVipInfo.isPremium = normalVipCardInfo.isPremium;
                    // In this branch bj_ffk is not read from the card record. It repeats
                    // isPremium, so both fields carry the same value in every reply built here.
                    appWeChatGetVipInfo.bj_ffk = appWeChatGetVipInfo.isPremium;
                    appWeChatGetVipInfo.cardCost = normalVipCardInfo.cardCost;
                    appWeChatGetVipInfo.payDate = normalVipCardInfo.payDate;
                    appWeChatGetVipInfo.payValidDate = normalVipCardInfo.payValidDate;
                    // validDay counts whole days between today and the paid-validity date, with
                    // both cut to midnight, so the time of day plays no part. Worked example: a
                    // payValidDate ten days ahead gives 10, today gives 0, yesterday gives -1. An
                    // empty payValidDate leaves validDay at its initial value, and text the
                    // converter rejects throws into the generic catch.
                    if (normalVipCardInfo.payValidDate.Length > 0)
                    {
                        TimeSpan ts = Convert.ToDateTime(appWeChatGetVipInfo.payValidDate).Date - DateTime.Now.Date;
                        appWeChatGetVipInfo.validDay = ts.Days;
                    }
                }
                else
                {
                    // Types 4 and 6 copy only the basic card fields, and only when a member id was
                    // chosen above. In the isVip 2 branch appVipId is 0, so the reply keeps its
                    // initial values except for the coupon lists the case builds.
                    if (appVipId != 0)
                    {
                        appWeChatGetVipInfo.vipNo = normalVipCardInfo.cardCode;
                        appWeChatGetVipInfo.vipName = normalVipCardInfo.name;
                        appWeChatGetVipInfo.vipType = normalVipCardInfo.vipType;
                        appWeChatGetVipInfo.validDate = normalVipCardInfo.validTime;
                        appWeChatGetVipInfo.qrCode = normalVipCardInfo.qrCode;
                        appWeChatGetVipInfo.bookTime = normalVipCardInfo.bookTime;
                        appWeChatGetVipInfo.foundTime = normalVipCardInfo.foundTime;
                        appWeChatGetVipInfo.distributionCompany = normalVipCardInfo.distributionCompany;
                        appWeChatGetVipInfo.storeId = normalVipCardInfo.storeId;
                        appWeChatGetVipInfo.point = normalVipCardInfo.validCent;
                        appWeChatGetVipInfo.vipTypeName = normalVipCardInfo.vipTypeName;
                        appWeChatGetVipInfo.mobile = normalVipCardInfo.mobile;
                        appWeChatGetVipInfo.balance = normalVipCardInfo.balance;
                        appWeChatGetVipInfo.couponNum = normalVipCardInfo.couponNum;
                    }
                }

                switch (interfaceType)
                {
                    case 0: //个人专区首页面会员卡信息
                        sql.Length = 0;
                        // Looks up the card type's display name and image in HYKDEF by the
                        // member's vipType. When a row exists, vipTypeName replaces the name
                        // copied from the card, the image path is converted by
                        // ImageMakeBuildWildeUrl, and icon repeats that URL. When no row matches,
                        // the copied name stays and the image fields remain unset.
                        sql.Append(" select HYKNAME,IMG from HYKDEF where HYKTYPE=").Append(normalVipCardInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.vipTypeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.vipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            appWeChatGetVipInfo.icon = appWeChatGetVipInfo.vipTypeImg;
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        appWeChatGetVipInfo.point = normalVipCardInfo.validCent;
                        break;
                    case 1: //会员绑定/切换卡成功后跳转的会员卡首页信息
                        sql.Length = 0;
                        // Uses the same card-type lookup as case 0. This page also needs a mobile
                        // number, which is fetched below only when the card record did not already
                        // supply one.
                        sql.Append(" select HYKNAME,IMG from HYKDEF where HYKTYPE=").Append(normalVipCardInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.vipTypeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.vipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            appWeChatGetVipInfo.icon = appWeChatGetVipInfo.vipTypeImg;
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        // SJHM is read from HYK_GRXX only for a non-zero member id and only when
                        // the copied mobile is empty. A mobile already present in
                        // normalVipCardInfo is therefore returned as it came and is not passed
                        // through decryption here.
                        if (normalVipCardInfo.vipId != 0 && string.IsNullOrEmpty(appWeChatGetVipInfo.mobile)) //手机号
                        {
                            sql.Length = 0;
                            sql.Append(" select A.SJHM from HYK_GRXX A where A.HYID=").Append(normalVipCardInfo.vipId);
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                appWeChatGetVipInfo.mobile = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            }
                            dr.Close();
                            cmd.Parameters.Clear();
                            
                            // The stored number goes to CrmEnCryptUtils.DecSJHM with the open
                            // command. The assignment happens only when decryption returns. If it
                            // throws, the error is logged with the stored value, the stored text
                            // stays in mobile, and the page still gets a normal reply.
                            if (!string.IsNullOrEmpty(appWeChatGetVipInfo.mobile)) //手机号解密
                            {
                                try
                                {
                                    appWeChatGetVipInfo.mobile = CrmEnCryptUtils.DecSJHM(appWeChatGetVipInfo.mobile, cmd);
                                }
                                catch (Exception eDec)
                                {
                                    CrmPubUtils.WriteErrorLog("WeChatGetVipCardInfo_手机号解密1:" + appWeChatGetVipInfo.mobile + "\r\n" + "+ msg=" + eDec.Message + "\r\n");
                                }
                            }
                        }
                        break;
                    case 2: //微信端首页会员卡样式数据源
                        sql.Length = 0;
                        sql.Append(" select HYKNAME,IMG from HYKDEF where HYKTYPE=").Append(normalVipCardInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.vipTypeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.vipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            appWeChatGetVipInfo.icon = appWeChatGetVipInfo.vipTypeImg;
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        // The three point fields all take validCent, so the home card shows one
                        // figure for current, period and total points. curPeriodMoney is taken
                        // from the card record, not from a query.
                        appWeChatGetVipInfo.point = normalVipCardInfo.validCent;
                        appWeChatGetVipInfo.curPeriodPoint = normalVipCardInfo.validCent;
                        appWeChatGetVipInfo.totalPoint = normalVipCardInfo.validCent;
                        appWeChatGetVipInfo.curPeriodMoney = normalVipCardInfo.curPeriodMoney;

                        // coupons is created when the reply object has none. The page then
                        // receives an empty list rather than null when no coupon passes the filter
                        // below.
                        if (appWeChatGetVipInfo.coupons == null)
                        {
                            appWeChatGetVipInfo.coupons = new List<WeChatCouponList>();
                        }
                        ICrmBLL appICrmBLL = new ICrmBLL();
                        List<Crm_CouponInfo> bllVipCouponInfo = null;
                        Crm_GetCoupon_P bllGetCoupon_P;
                        bllGetCoupon_P = new Crm_GetCoupon_P();
                        bllGetCoupon_P.condType = 1;
                        bllGetCoupon_P.condValue = normalVipCardInfo.vipId.ToString();
                        // Electronic coupons come from ICrmBLL.GetVipCoupons with condType 1 and
                        // the member id as text. Its error text goes into appErrInfo, the same
                        // variable checked at the end of this method. Any message it returns
                        // therefore turns the whole reply into apiStatus 1 with data null, even
                        // when every other query succeeded. A false return is also logged with the
                        // request object.
                        bool iscouponInfo = appICrmBLL.GetVipCoupons(bllGetCoupon_P, out bllVipCouponInfo, out appErrInfo);
                        if (!iscouponInfo)
                        {
                            Log_Error.Error("Crm调用-查询会员电子优惠券", "ICrmBLL.GetVipCoupons-Exception", new Object[] { bllGetCoupon_P, appErrInfo });
                        }
                        
                        // A null list and an empty list both skip the loop, leaving coupons empty
                        // but present.
                        if (bllVipCouponInfo != null && bllVipCouponInfo.Count != 0)
                        {
                            for (int i_num = 0; i_num < bllVipCouponInfo.Count; i_num++)
                            {
                                // A row is left out when its isexpired flag is 0 or its balance is
                                // zero or below. Only rows with a non-zero isexpired and a
                                // positive balance reach the reply. Example: balance 20 with
                                // isexpired 1 is listed, balance 20 with isexpired 0 is not, and
                                // balance 0 with isexpired 1 is not.
                                if (bllVipCouponInfo[i_num].isexpired == 0 || bllVipCouponInfo[i_num].balance <= 0)
                                {
                                    continue;
                                }

                                WeChatCouponList appWeChatCouponList = new WeChatCouponList();
                                appWeChatCouponList.couponId = bllVipCouponInfo[i_num].couponType;
                                appWeChatCouponList.couponName = bllVipCouponInfo[i_num].couponTypeName;
                                // payScope is the same fixed text for every coupon in this list.
                                // The other cases take the scope from database columns instead.
                                appWeChatCouponList.payScope = "集团";
                                appWeChatCouponList.amount = bllVipCouponInfo[i_num].balance;
                                // DateTime.Parse throws on an end time it cannot read. That
                                // exception stops the whole request through the generic catch, so
                                // one bad coupon row fails the page.
                                appWeChatCouponList.validDate = DateTime.Parse(bllVipCouponInfo[i_num].couponEndTime);
                                // couponImg starts empty, so the default logo assigned just below
                                // is the image for every coupon in this list.
                                appWeChatCouponList.couponImg = string.Empty;

                                if (string.IsNullOrEmpty(appWeChatCouponList.couponImg))
                                {
                                    appWeChatCouponList.couponImg = "../image/logo/logo_51.png";
                                }
                                appWeChatCouponList.showName = bllVipCouponInfo[i_num].couponTypeName;
                                appWeChatCouponList.brief = bllVipCouponInfo[i_num].coupondetail;
                                appWeChatGetVipInfo.coupons.Add(appWeChatCouponList);
                            }
                        }

                        // The store name is read from WX_MDDY by the card's storeId, while case 5
                        // reads the same reply field from MDDY. When no row matches, storeName
                        // stays unset.
                        sql.Length = 0;
                        sql.Append(" select MDMC from WX_MDDY where MDID=").Append(normalVipCardInfo.storeId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.storeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        sql.Length = 0;
                        // The company name is found by joining FXDWDEF to the member's HYK_HYXX
                        // row through its fxdw column. A member whose fxdw has no FXDWDEF row
                        // leaves companyName unset.
                        sql.Append(" select FXDWMC from FXDWDEF a,HYK_HYXX b where a.fxdwid=b.fxdw and b.hyid=").Append(normalVipCardInfo.vipId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.companyName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                        break;
                    case 3: //完善会员信息
                        // The profile page starts with the card-type lookup. It then reads the
                        // stored profile columns, checks whether the birthday may still be
                        // changed, and decrypts the mobile. Last, it turns the stored region id
                        // into province, city and district ids for the form's three selectors.
                        sql.Length = 0;
                        sql.Append(" select HYKNAME,IMG from HYKDEF where HYKTYPE=").Append(normalVipCardInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.vipTypeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.vipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            appWeChatGetVipInfo.icon = appWeChatGetVipInfo.vipTypeImg;
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        string youhuiqu = string.Empty;
                        string xingquyuehao = string.Empty;

                        sql.Length = 0;
                        // Values are read by column index below: 0 SEX, 1 SJHM, 2 SFZBH, 3 TXDZ, 4
                        // YZBM, 5 E_MAIL, 6 CSRQ, 7 CPH, 8 XLID, 9 JTSRID, 10 QYID, 11 CXXX, 12
                        // XXFS, 13 JHJNR. Adding or removing a column in this list shifts every
                        // later index, so both sides must change together.
                        sql.Append(" select A.SEX,A.SJHM,A.SFZBH,A.TXDZ,Y.YZBM,A.E_MAIL,A.CSRQ,A.CPH,A.XLID,A.JTSRID,");
                        // QYID is wrapped in the null-replacement function named for the connected
                        // database system. A profile with no region therefore yields -1, the value
                        // the region logic further down treats as none.
                        sql.Append(DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn))).Append("(A.QYID,-1) QYID,A.CXXX,A.XXFS,A.JHJNR");
                        // The LEFT JOIN keeps the profile row even when its QYID has no HYK_HYQYDY
                        // entry. In that case only the YZBM column comes back without a value.
                        sql.Append(" from HYK_GRXX A LEFT JOIN HYK_HYQYDY Y ON A.QYID=Y.QYID WHERE 1=1");
                        sql.Append(" and HYID=").Append(normalVipCardInfo.vipId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.sex = DbUtils.GetInt(dr, 0);
                            appWeChatGetVipInfo.mobile = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            appWeChatGetVipInfo.IDNumber = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.addr = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            appWeChatGetVipInfo.postCode = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.email = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            // Column 6 (CSRQ) is selected but not read. The birthday comes from
                            // the card record's vipbirthday instead, and only when that string is
                            // non-null and non-empty.
                            if (normalVipCardInfo.vipbirthday != null && normalVipCardInfo.vipbirthday.Length > 0)
                            {
                                appWeChatGetVipInfo.birthday = Convert.ToDateTime(normalVipCardInfo.vipbirthday);
                            }
                            appWeChatGetVipInfo.carNumber = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            appWeChatGetVipInfo.educationId = DbUtils.GetInt(dr, 8);
                            appWeChatGetVipInfo.incomeId = DbUtils.GetInt(dr, 9);
                            appWeChatGetVipInfo.regionId = DbUtils.GetInt(dr, 10);
                            // CXXX and XXFS hold semicolon-separated id lists. They are kept as
                            // text here and split into infoList and methodList after the reader is
                            // closed.
                            youhuiqu = DbUtils.GetString(dr, 11);
                            xingquyuehao = DbUtils.GetString(dr, 12);
                            appWeChatGetVipInfo.wedday = DbUtils.GetDateTime(dr, 13);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        {
                            //判断是否可更改生日
                            sql.Length = 0;
                            // Any WX_HYXXGXJL row for this member, whatever its LXID, sets
                            // isCanChangeBirthday to 0. WeChatUpdateMemberInfo writes such a row
                            // when the birthday changes, and WeChatUpdateMemberInfo2 writes one
                            // per updated field, so a record from either method sets the flag.
                            // With no row the flag is left untouched.
                            sql.Append(" select *  from WX_HYXXGXJL  where  HYID= ").Append(normalVipCardInfo.vipId);
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                appWeChatGetVipInfo.isCanChangeBirthday = 0;
                            }
                            dr.Close();
                            cmd.Parameters.Clear();
                        }

                        // The mobile here is normally the SJHM just read from HYK_GRXX. If no
                        // profile row was found, it is the value copied from the card. Either way
                        // it goes to DecSJHM whenever it is non-empty. A decryption failure is
                        // only logged, and the undecrypted text stays in the reply.
                        if (!string.IsNullOrEmpty(appWeChatGetVipInfo.mobile)) //手机号解密
                        {
                            try
                            {
                                appWeChatGetVipInfo.mobile = CrmEnCryptUtils.DecSJHM(appWeChatGetVipInfo.mobile, cmd);
                            }
                            catch (Exception eDec)
                            {
                                CrmPubUtils.WriteErrorLog("WeChatGetVipCardInfo_手机号解密3:" + appWeChatGetVipInfo.mobile + "\r\n" + "+ msg=" + eDec.Message + "\r\n");
                            }
                        }

                        // Each ';'-separated part of the CXXX text becomes one infos entry with
                        // that id. Example: "3;7" gives two entries, 3 and 7. int.Parse throws on
                        // any part that is not a number, including the empty part left by a
                        // leading, trailing or doubled ';', and the generic catch then fails the
                        // request. WeChatUpdateMemberInfo writes this column in the same format
                        // from wantId values.
                        if (youhuiqu != "")
                        {
                            if (appWeChatGetVipInfo.infoList == null)
                                appWeChatGetVipInfo.infoList = new List<infos>();
                            string[] qhT = youhuiqu.Split(new char[] { ';' });
                            for (int z = 0; z < qhT.Length; z++)
                            {
                                infos qh = new infos();
                                appWeChatGetVipInfo.infoList.Add(qh);
                                qh.infoId = int.Parse(qhT[z]);
                            }
                        }
                        // XXFS is split the same way into methodList entries. This mirrors how
                        // WeChatUpdateMemberInfo joins methodId values with ';' when it stores the
                        // column, so both sides must keep the same separator.
                        if (xingquyuehao != "")
                        {
                            if (appWeChatGetVipInfo.methodList == null)
                                appWeChatGetVipInfo.methodList = new List<infoMethods>();
                            string[] qhT = xingquyuehao.Split(new char[] { ';' });
                            for (int z = 0; z < qhT.Length; z++)
                            {
                                infoMethods qh = new infoMethods();
                                appWeChatGetVipInfo.methodList.Add(qh);
                                qh.methodId = int.Parse(qhT[z]);
                            }
                        }


                        // Region codes in HYK_HYQYDY are read by length. A two-character code is
                        // taken as a province, four as a city and six as a district. The first two
                        // or four characters of a longer code name its parents. A regionId of -1
                        // skips every lookup and reports province and city as -1.
                        if (appWeChatGetVipInfo.regionId == -1)
                        {
                            appWeChatGetVipInfo.provinceId = -1;
                            appWeChatGetVipInfo.cityId = -1;
                        }
                        else
                        {
                            {
                                //省市的查询
                                int nRet = 0;
                                int iCodeLen = 0;
                                string sCode = string.Empty;
                                appWeChatGetVipInfo.cityId = -1;
                                appWeChatGetVipInfo.provinceId = -1;
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // The third column asks the database for the code's length with
                                // length(), and that value picks the branch below. Worked example:
                                // a QYID whose code is "110105" has length 6. regionId keeps that
                                // QYID, provinceId is then found from code "11", and cityId from
                                // "1101".
                                sql.Append(" select QYID,QYDM,length(QYDM) from HYK_HYQYDY where QYID=").Append(appWeChatGetVipInfo.regionId);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    nRet = 1;
                                    iCodeLen = DbUtils.GetInt(dr, 2);
                                    sCode = DbUtils.GetString(dr, 1);
                                    // Length 2: the stored id is the province, so city and
                                    // district become -1. Length 4: the id becomes cityId and the
                                    // province is resolved afterwards. Length 6: regionId is set
                                    // again to the same id. Any other length reads the row but
                                    // sets nothing, so province and city stay -1 and regionId
                                    // keeps its stored value.
                                    if (iCodeLen == 2)
                                    {
                                        appWeChatGetVipInfo.provinceId = DbUtils.GetInt(dr, 0);
                                        appWeChatGetVipInfo.cityId = -1;
                                        appWeChatGetVipInfo.regionId = -1;
                                    }
                                    else if (iCodeLen == 4)
                                    {
                                        appWeChatGetVipInfo.cityId = DbUtils.GetInt(dr, 0);
                                    }
                                    else if (iCodeLen == 6)
                                    {
                                        appWeChatGetVipInfo.regionId = DbUtils.GetInt(dr, 0);
                                    }
                                }
                                else
                                {
                                    // When no region row matches, all three ids become -1. The
                                    // page then sees the same reply as for a profile without a
                                    // region.
                                    nRet = 0;
                                    appWeChatGetVipInfo.provinceId = -1;
                                    appWeChatGetVipInfo.cityId = -1;
                                    appWeChatGetVipInfo.regionId = -1;
                                }
                                dr.Close();
                                cmd.Parameters.Clear();
                                // nRet records whether the first lookup found a row. The reader
                                // has been closed by now, and each parent lookup needs a fresh
                                // query on the same command.
                                if (nRet == 1)
                                {
                                    // For a city code, regionId is reset to -1 only when the
                                    // province row is found. If that lookup misses, regionId still
                                    // holds the city's own id.
                                    if (iCodeLen == 4)
                                    {
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // The parent code is taken from the first two characters
                                        // of sCode and placed in the SQL text as a quoted literal.
                                        sql.Append(" select QYID from HYK_HYQYDY where QYDM='").Append(sCode.Substring(0, 2)).Append("'");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        dr = cmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            appWeChatGetVipInfo.provinceId = DbUtils.GetInt(dr, 0);
                                            appWeChatGetVipInfo.regionId = -1;
                                        }
                                        dr.Close();
                                        cmd.Parameters.Clear();
                                    }
                                    else if (iCodeLen == 6)
                                    {
                                        // A district code triggers two lookups, by its first two
                                        // and then its first four characters. Either may miss,
                                        // which leaves that parent id at -1 while the other is
                                        // still filled.
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append(" select QYID from HYK_HYQYDY where QYDM='").Append(sCode.Substring(0, 2)).Append("'");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        dr = cmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            appWeChatGetVipInfo.provinceId = DbUtils.GetInt(dr, 0);
                                        }
                                        dr.Close();
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append(" select QYID from HYK_HYQYDY where QYDM='").Append(sCode.Substring(0, 4)).Append("'");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        dr = cmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            appWeChatGetVipInfo.cityId = DbUtils.GetInt(dr, 0);
                                        }
                                        dr.Close();
                                        cmd.Parameters.Clear();
                                    }
                                }
                            } //END: 省市的查询
                        }

                        break;
                    case 4: //会员绑定/切换卡成功后跳转的会员卡首页信息 or 门店会员相关列表消息中点击跳转的会员卡首页信息
                        // Both lists are created up front, so the page receives lists even when
                        // empty. coupons gets vouchers still valid today, and couponsUnValid gets
                        // those that ended within the last 30 days.
                        if (appWeChatGetVipInfo.coupons == null) appWeChatGetVipInfo.coupons = new List<WeChatCouponList>();
                        if (appWeChatGetVipInfo.couponsUnValid == null) appWeChatGetVipInfo.couponsUnValid = new List<WeChatCouponListUnValid>();

                        // Today's date comes from the database server rather than the web server
                        // clock. The split between the valid and expired lists therefore follows
                        // the database's date.
                        DateTime currDate0 = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                        DateTime usedDateTime = DateTime.MinValue;

                        // The statement is a UNION ALL of four branches over the member's
                        // HYK_YHQZH rows, each needing a positive JE and a JSRQ on or after RQ.
                        // The branches differ only in the scope label: a blank MDFWDM gives the
                        // fixed group-wide text, and codes found in SHDY, MDDY or MDFWDM_DEF give
                        // SHMC, MDMC or MDFWMC. YHQTPSC is LEFT JOINed, so a coupon without an
                        // image row still appears.
                        sql.Length = 0;
                        sql.Append(" select A.YHQID,F.YHQMC,'集团' as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F LEFT JOIN YHQTPSC T ON F.YHQID=T.YHQID where A.YHQID=F.YHQID  and A.HYID=").Append(appVipId);
                        sql.Append(" and A.MDFWDM=' ' "); //集团可用
                        sql.Append(" and A.JE>0");
                        sql.Append(" and JSRQ>= ");
                        // SpellSqlParameter appends an RQ placeholder built for this connection.
                        // The same name is appended in all four branches, and a single RQ value is
                        // added just before the statement runs.
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                        sql.Append(" union all");

                        sql.Append(" select A.YHQID,F.YHQMC,Y.SHMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F LEFT JOIN YHQTPSC T ON F.YHQID=T.YHQID,SHDY Y where A.YHQID=F.YHQID  and A.HYID=").Append(appVipId);
                        sql.Append(" and A.MDFWDM=Y.SHDM ");
                        sql.Append(" and A.JE>0");
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                        sql.Append(" union all");

                        sql.Append(" select A.YHQID,F.YHQMC,Y.MDMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F LEFT JOIN YHQTPSC T ON F.YHQID=T.YHQID,MDDY Y where A.YHQID=F.YHQID  and A.HYID=").Append(appVipId);
                        sql.Append(" and A.MDFWDM=Y.MDDM ");
                        sql.Append(" and A.JE>0");
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                        sql.Append(" union all");
                        sql.Append(" select A.YHQID,F.YHQMC,Y.MDFWMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F LEFT JOIN YHQTPSC T ON F.YHQID=T.YHQID,MDFWDM_DEF Y where A.YHQID=F.YHQID  and A.HYID=").Append(appVipId);
                        sql.Append(" and A.MDFWDM=Y.MDFWDM ");
                        sql.Append(" and exists(select 1 from MDFWDM_DEF C where C.MDFWDM = A.MDFWDM)");
                        sql.Append(" and A.JE>0");
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // RQ is 30 days before the database date, so coupons that ended up to 30
                        // days ago are still returned and are sorted into couponsUnValid. Worked
                        // example with today as day D: an end date of D goes to coupons, D-5 goes
                        // to couponsUnValid, and D-31 is not returned at all.
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", currDate0.Date.AddDays(-30));
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            // Column 4 (JSRQ) decides the list. Only dates are compared, so a
                            // coupon ending at any time today still counts as valid.
                            usedDateTime = DbUtils.GetDateTime(dr, 4);
                            if (usedDateTime.Date >= currDate0.Date)
                            {
                                // The entry is added to the list before its fields are filled. The
                                // list holds that same object, so the values set afterwards appear
                                // in the reply.
                                WeChatCouponList ar1 = new WeChatCouponList(); appWeChatGetVipInfo.coupons.Add(ar1);
                                ar1.couponId = DbUtils.GetInt(dr, 0);
                                ar1.couponName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                                ar1.payScope = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                                ar1.amount = DbUtils.GetDouble(dr, 3);
                                ar1.validDate = DbUtils.GetDateTime(dr, 4);
                                ar1.couponImg = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                // A coupon whose YHQTPSC image is missing or empty gets the
                                // default logo path, so the page always has an image to show.
                                if (ar1.couponImg == "")
                                {
                                    ar1.couponImg = "../image/logo/logo_51.png";
                                }
                                ar1.showName = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                ar1.brief = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            }
                            else
                            {
                                WeChatCouponListUnValid ar1 = new WeChatCouponListUnValid();
                                appWeChatGetVipInfo.couponsUnValid.Add(ar1);
                                ar1.couponId = DbUtils.GetInt(dr, 0);
                                ar1.couponName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                                ar1.payScope = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                                ar1.amount = DbUtils.GetDouble(dr, 3);
                                ar1.validDate = DbUtils.GetDateTime(dr, 4);
                                ar1.couponImg = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                if (ar1.couponImg == "")
                                {
                                    ar1.couponImg = "../image/logo/logo_51.png";
                                }
                                ar1.showName = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                ar1.brief = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            }
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                        break;
                    case 5: //会员专区
                        // The member-area page gathers the card-type name and image, point and
                        // spend totals, and the stored-value balance. It also collects valid
                        // vouchers with note lines, the home store name, and code coupons with
                        // their QR strings.
                        sql.Length = 0;
                        sql.Append(" select HYKNAME,IMG from HYKDEF where HYKTYPE=").Append(normalVipCardInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.vipTypeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            appWeChatGetVipInfo.vipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            appWeChatGetVipInfo.icon = appWeChatGetVipInfo.vipTypeImg;
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        sql.Length = 0;
                        // Each total is wrapped in the null-replacement function named by
                        // CyDbSystem for this connection. A member with no values therefore gets 0
                        // instead of an empty column.
                        sql.Append(" select ").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(WCLJF,0) WCLJF,");
                        sql.Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(BQJF,0) BQJF,");
                        sql.Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(LJJF,0) LJJF,");
                        sql.Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(LJXFJE,0) LJXFJE,");
                        sql.Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(XFJE,0) XFJE");
                        sql.Append(" from HYK_JFZH where HYID=").Append(normalVipCardInfo.vipId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            // Each figure is rounded to two decimals by formatting with "f2" and
                            // converting back. Worked example: 10.126 becomes "10.13" and then
                            // 10.13. When there is no HYK_JFZH row, all five fields keep the
                            // values they had before this query.
                            appWeChatGetVipInfo.point = System.Convert.ToDouble(DbUtils.GetDouble(dr, 0).ToString("f2"));
                            appWeChatGetVipInfo.curPeriodPoint = System.Convert.ToDouble(DbUtils.GetDouble(dr, 1).ToString("f2"));
                            appWeChatGetVipInfo.totalPoint = System.Convert.ToDouble(DbUtils.GetDouble(dr, 2).ToString("f2"));
                            appWeChatGetVipInfo.totalMoney = System.Convert.ToDouble(DbUtils.GetDouble(dr, 3).ToString("f2"));
                            appWeChatGetVipInfo.curPeriodMoney = System.Convert.ToDouble(DbUtils.GetDouble(dr, 4).ToString("f2"));
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        sql.Length = 0;
                        // The stored-value balance YE comes from HYK_JEZH, with a missing value
                        // read as 0. The column alias plays no part because the value is read by
                        // index.
                        sql.Append(" select ").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(YE,0) WCLJF from HYK_JEZH where HYID=").Append(normalVipCardInfo.vipId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.balance = DbUtils.GetDouble(dr, 0);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        if (appWeChatGetVipInfo.coupons == null) appWeChatGetVipInfo.coupons = new List<WeChatCouponList>();
                        // Unlike case 4, RQ here is today's database date, so only vouchers ending
                        // today or later are returned and no expired list is built. The same date
                        // also filters the code coupons further down.
                        DateTime currDate = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                        sql.Length = 0;
                        // Three of the four branches number rows with row_number() partitioned by
                        // T.yhqid and ordered by publicid, then keep DS = 1. A coupon type with
                        // several YHQTPSC rows is therefore listed once, using the row with the
                        // lowest publicid. YHQTPSC is an inner join in this case, so a type
                        // without any YHQTPSC row is left out.
                        sql.Append(" select YHQID,YHQMC,MDFWDM,JE,JSRQ,IMG,SHOWNAME,SYSM,BJ_CXYHQ,DS from");
                        sql.Append(" (select A.YHQID,F.YHQMC,'集团' as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM,F.BJ_CXYHQ,");
                        sql.Append(" row_number() OVER(PARTITION BY T.yhqid ORDER BY T.publicid) ds ");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F,YHQTPSC T where A.YHQID=F.YHQID and F.YHQID=T.YHQID and A.HYID=").Append(normalVipCardInfo.vipId);
                        sql.Append(" and A.MDFWDM=' ' "); //集团可用
                        sql.Append(" and A.JE>0 and A.JSRQ>=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                        sql.Append(") T where DS = 1");

                        sql.Append(" union all");

                        sql.Append(" select YHQID,YHQMC,MDFWDM,JE,JSRQ,IMG,SHOWNAME,SYSM,BJ_CXYHQ,DS from");
                        sql.Append(" (select A.YHQID,F.YHQMC,Y.SHMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM,F.BJ_CXYHQ,");
                        sql.Append(" row_number() OVER(PARTITION BY T.yhqid ORDER BY T.publicid) ds ");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F,SHDY Y,YHQTPSC T where A.YHQID=F.YHQID and F.YHQID=T.YHQID and A.HYID=").Append(normalVipCardInfo.vipId);
                        // The SHDY branch takes only scope codes whose data length is 2, and the
                        // MDDY branch takes only codes of length 4 or more. The length function is
                        // the one CyDbSystem names for this connection.
                        sql.Append(" and A.MDFWDM=Y.SHDM and ").Append(CyDbSystem.GetDataLengthFuncName(conn)).Append("(A.MDFWDM)=2");
                        sql.Append(" and A.JE>0 and A.JSRQ>=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                        sql.Append(") T where DS = 1");

                        sql.Append(" union all");
                        // The MDDY branch does no numbering; it emits a constant 1 in the DS
                        // position. It joins WX_PUBLIC_MD instead, so the YHQTPSC row must belong
                        // to a public account mapped to the coupon's store with PUBLICID below
                        // 9000.
                        sql.Append(" select A.YHQID,F.YHQMC,Y.MDMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM,F.BJ_CXYHQ,1");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F,MDDY Y,YHQTPSC T,WX_PUBLIC_MD P where A.YHQID=F.YHQID and F.YHQID=T.YHQID and A.HYID=").Append(normalVipCardInfo.vipId);
                        sql.Append(" and A.MDFWDM=Y.MDDM and ").Append(CyDbSystem.GetDataLengthFuncName(conn)).Append("(A.MDFWDM)>=4");
                        sql.Append(" and T.PUBLICID= P.PUBLICID and P.MDID = Y.MDID and P.PUBLICID < 9000");
                        sql.Append(" and A.JE>0 and A.JSRQ>=");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                        sql.Append(" union all");
                        sql.Append(" select YHQID,YHQMC,MDFWDM,JE,JSRQ,IMG,SHOWNAME,SYSM,BJ_CXYHQ,DS from");
                        sql.Append(" (select A.YHQID,F.YHQMC,Y.MDFWMC as MDFWDM,").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(A.JE,0) JE,A.JSRQ,T.IMG,T.SHOWNAME,T.SYSM,F.BJ_CXYHQ,");
                        sql.Append(" row_number() OVER(PARTITION BY T.yhqid ORDER BY T.publicid) ds");
                        sql.Append(" from HYK_YHQZH A,YHQDEF F,MDFWDM_DEF Y,YHQTPSC T where A.YHQID=F.YHQID and F.YHQID=T.YHQID and A.HYID=").Append(normalVipCardInfo.vipId);
                        sql.Append(" and A.MDFWDM=Y.MDFWDM ");
                        sql.Append(" and exists(select 1 from MDFWDM_DEF C where C.MDFWDM = A.MDFWDM)");
                        sql.Append(" and A.JE>0");
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                        sql.Append(") T where DS = 1");

                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", currDate.Date);
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            WeChatCouponList ar1 = new WeChatCouponList(); appWeChatGetVipInfo.coupons.Add(ar1);
                            ar1.couponId = DbUtils.GetInt(dr, 0);
                            ar1.couponName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            ar1.payScope = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            ar1.amount = DbUtils.GetDouble(dr, 3);
                            ar1.validDate = DbUtils.GetDateTime(dr, 4);
                            ar1.couponImg = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // The default logo on this page is logo_06, while the other coupon
                            // lists in this method fall back to logo_51.
                            if (ar1.couponImg == "")
                            {
                                ar1.couponImg = "../image/logo/logo_06.png";
                            }
                            ar1.showName = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            ar1.brief = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            ar1.bj_cxyhq = DbUtils.GetInt(dr, 8);
                            if (ar1.note == null) ar1.note = new List<string>();
                            // brief is turned into note lines. When it holds a newline, it is
                            // split on the newline; every part except the last is cleaned by
                            // CrmPubUtils.GetHtmlText, and empty results are dropped. Worked
                            // example: A, newline, B, newline, C yields notes A and B, and the
                            // same text with C removed also yields A and B. With no newline, the
                            // whole brief, uncleaned, becomes the single note when it is
                            // non-empty.
                            string brief = ar1.brief;
                            int iBRIEF = brief.IndexOf("\n");
                            if (iBRIEF >= 0)
                            {
                                string[] theWords = Regex.Split(brief, "\n", RegexOptions.IgnoreCase);
                                for (int iWords = 0; iWords < theWords.Length - 1; iWords++)
                                {
                                    string Fword = CrmPubUtils.GetHtmlText(theWords[iWords]);
                                    Fword = Fword.Replace("\n", "");
                                    if (!string.IsNullOrEmpty(Fword))
                                    {
                                        ar1.note.Add(Fword);
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(ar1.brief))
                                {
                                    ar1.note.Add(ar1.brief);
                                }
                            }
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        //门店名称
                        sql.Length = 0;
                        // The store name here comes from MDDY by the card's storeId, whereas case
                        // 2 reads WX_MDDY. When no row matches, storeName is left unset.
                        sql.Append(" select MDMC");
                        sql.Append(" from MDDY ");
                        sql.Append(" where MDID=").Append(normalVipCardInfo.storeId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.storeName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        if (appWeChatGetVipInfo.codecoupons == null) appWeChatGetVipInfo.codecoupons = new List<WeChatCodeCouponAccount>();
                        // numShow is read once for the public account and copied onto every code
                        // coupon, so all of them carry the same show-number setting.
                        int numShow = CrmPubUtils.GetIsShowNumber(cmd, publicId);
                        DateTime codeusedDate = DateTime.MinValue;
                        sql.Length = 0;
                        // Code coupons come from YHQCODE in four UNION ALL branches. BJ_CHANNEL 0
                        // rows go through BMQFFDYD, with LBBJ 1 matching face value in BMQFFDYD_MZ
                        // or LBBJ 2 matching LBID in BMQFFDYD_LB. BJ_CHANNEL 1 rows use
                        // BMQGZDEF_CRM with the two _CRM detail tables the same way. STATUS -1
                        // rows are excluded, a row belongs to the caller by HYID or by UNIONID,
                        // and the last column is the database time.
                        sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,").Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection));
                        sql.Append(" from YHQCODE a,BMQDEF b,BMQFFDYD c,BMQFFDYD_MZ d");
                        sql.Append(" where a.BMQID = b.BMQID and a.BMQFFDH=c.JLBH and c.JLBH=d.JLBH and c.LBBJ=1 and a.YHQMZ=d.MZJE and a.STATUS<>-1 AND A.BJ_CHANNEL=0");
                        sql.Append(" and (a.HYID = ").Append(normalVipCardInfo.vipId).Append(" or a.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")"); //绑定优惠券关联会员
                        sql.Append(" union all");
                        sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,").Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection));
                        sql.Append(" from YHQCODE a,BMQDEF b,BMQFFDYD c,BMQFFDYD_LB d");
                        sql.Append(" where a.BMQID = b.BMQID and a.BMQFFDH=c.JLBH and c.JLBH=d.JLBH and c.LBBJ=2 and a.LBID=d.LBID and a.STATUS<>-1 AND A.BJ_CHANNEL=0");
                        sql.Append(" and (a.HYID = ").Append(normalVipCardInfo.vipId).Append(" or a.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        sql.Append(" union all");
                        sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,").Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection));
                        sql.Append(" from YHQCODE a,BMQDEF b,BMQGZDEF_CRM c,BMQFFDYD_MZ_CRM d");
                        sql.Append(" where a.BMQID = b.BMQID and a.BMQFFGZID=c.BMQFFGZID and c.BMQFFGZID=d.BMQFFGZID and c.LBBJ=1 and a.YHQMZ=d.MZJE and a.STATUS<>-1 AND A.BJ_CHANNEL=1");
                        sql.Append(" and (a.HYID = ").Append(normalVipCardInfo.vipId).Append(" or a.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        sql.Append(" union all");
                        sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,").Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection));
                        sql.Append(" from YHQCODE a,BMQDEF b,BMQGZDEF_CRM c,BMQFFDYD_LB_CRM d");
                        sql.Append(" where a.BMQID = b.BMQID and a.BMQFFGZID=c.BMQFFGZID and c.BMQFFGZID=d.BMQFFGZID and c.LBBJ=2 and a.LBID=d.LBID and a.STATUS<>-1 AND A.BJ_CHANNEL=1");
                        sql.Append(" and (a.HYID = ").Append(normalVipCardInfo.vipId).Append(" or a.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        sql.Append(" order by YHQCODE ");

                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // Parameters are cleared after CommandText is set and before the single
                        // UNIONID value is added. All four branches use that one placeholder name,
                        // so one value serves them all.
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", AppHtml5InterfaceData.unionid);
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            // Column 5 (ENDDATE) is kept aside to decide, once the entry is built,
                            // whether this coupon is shown.
                            codeusedDate = DbUtils.GetDateTime(dr, 5);
                            WeChatCodeCouponAccount codecoupon = new WeChatCodeCouponAccount();
                            codecoupon.codeCouponId = DbUtils.GetInt(dr, 0);
                            codecoupon.codeCouponName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                            codecoupon.faceValue = DbUtils.GetDouble(dr, 2);
                            codecoupon.useDetail = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            codecoupon.useBeginDate = FormatUtils.DateToString(DbUtils.GetDateTime(dr, 4).Date);
                            codecoupon.useEndDate = FormatUtils.DateToString(DbUtils.GetDateTime(dr, 5).Date);
                            codecoupon.code = DbUtils.GetString(dr, 6);
                            codecoupon.img = DbUtils.GetString(dr, 7);
                            int status = 0;
                            status = DbUtils.GetInt(dr, 8);
                            // STATUS 1 maps to isUsed 0, -1 maps to 1, and every other value maps
                            // to 2. The same mapping is used for code coupons in case 6 and in the
                            // parking-coupon method.
                            if (status == 1)
                            {
                                codecoupon.isUsed = 0;
                            }
                            else if (status == -1)
                            {
                                codecoupon.isUsed = 1;
                            }
                            else
                            {
                                codecoupon.isUsed = 2;
                            }
                            codecoupon.useRange = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            // qrCode is a fixed prefix followed by DesEncryptCardTrack15 applied
                            // to ProjectCode, the database time as an integer, and the coupon
                            // code, keyed with CrmPubUtils.DesKey. The time part comes from the
                            // query's server-time column, so the string for the same coupon
                            // changes as the server time moves on.
                            DateTime tiemget = DbUtils.GetDateTime(dr, 10);
                            int result = CrmPubUtils.ConvertDateTimeInt(tiemget);
                            codecoupon.qrCode = "88888888" + CrmEnCryptUtils.DesEncryptCardTrack15(CrmAppServerPlatform.Config.ProjectCode + result.ToString() + codecoupon.code, CrmPubUtils.DesKey);
                            codecoupon.isShowNumber = numShow;
                            
                            // Only coupons whose end date is today or later, by the database date
                            // taken for the voucher query, are added to codecoupons. Note lines
                            // are still built for skipped entries, but those objects never leave
                            // this method.
                            if (codeusedDate >= currDate.Date)
                            {
                                appWeChatGetVipInfo.codecoupons.Add(codecoupon);
                            }

                            // Note lines follow the same newline rule as the vouchers above, but
                            // are built from useRange (the SYFW column) instead of brief.
                            if (codecoupon.note == null) codecoupon.note = new List<string>();
                            string brief = codecoupon.useRange;
                            int iBRIEF = brief.IndexOf("\n");
                            if (iBRIEF >= 0)
                            {
                                string[] theWords = Regex.Split(brief, "\n", RegexOptions.IgnoreCase);
                                for (int iWords = 0; iWords < theWords.Length - 1; iWords++)
                                {
                                    string Fword = CrmPubUtils.GetHtmlText(theWords[iWords]);
                                    Fword = Fword.Replace("\n", "");
                                    if (!string.IsNullOrEmpty(Fword))
                                    {
                                        codecoupon.note.Add(Fword);
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(codecoupon.useRange))
                                {
                                    codecoupon.note.Add(codecoupon.useRange);
                                }
                            }
                        }
                        dr.Close();
                        break;
                    case 6:
                        // The coupon-list page fills three lists, couponList, couponListUsed and
                        // couponListUnValid, first from electronic coupons and then from code
                        // coupons. All three are created here, so the page receives lists even
                        // when nothing matches.
                        if (appWeChatGetVipInfo.couponList == null) appWeChatGetVipInfo.couponList = new List<WeChatCouponListNew>();
                        if (appWeChatGetVipInfo.couponListUnValid == null) appWeChatGetVipInfo.couponListUnValid = new List<WeChatCouponListNew>();
                        if (appWeChatGetVipInfo.couponListUsed == null) appWeChatGetVipInfo.couponListUsed = new List<WeChatCouponListNew>();
                        // currDate1 is the database time. Only code coupons compare against it, to
                        // decide whether a coupon can be used yet.
                        DateTime currDate1 = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                        int numShow1 = CrmPubUtils.GetIsShowNumber(cmd, publicId);
                        //1：电子优惠券

                        //增加会员电子券定制接口
                        ICrmBLL bllICrmBLL = new ICrmBLL();
                        List<Crm_CouponInfo> vipCouponInfo = null;
                        Crm_GetCoupon_P cGetCoupon_P;
                        cGetCoupon_P = new Crm_GetCoupon_P();
                        cGetCoupon_P.condType = 1;
                        cGetCoupon_P.condValue = appVipId.ToString();
                        // Electronic coupons come from GetVipCoupons keyed by appVipId, which is 0
                        // after the isVip 2 branch. As in case 2, the error text lands in
                        // appErrInfo, and a non-empty message makes the final reply an error with
                        // data null, even though the lists were built.
                        bool isvipCoupon = bllICrmBLL.GetVipCoupons(cGetCoupon_P, out vipCouponInfo, out appErrInfo);
                        if (!isvipCoupon)
                        {
                            Log_Error.Error("会员电子券查询", "WeChatGetVipCardInfo-6", new Object[] { cGetCoupon_P, appErrInfo });
                        }

                        if (vipCouponInfo != null && vipCouponInfo.Count != 0)
                        {
                            bool isexpired = false;
                            Dictionary<int, WeChatCouponListNew> dit = new Dictionary<int, WeChatCouponListNew>();
                            cmd.Parameters.Clear();

                            for (int i_num = 0; i_num < vipCouponInfo.Count; i_num++)
                            {
                                // Zero or negative balances are skipped before any lookup, so no
                                // database round trip is spent on them.
                                if (vipCouponInfo[i_num].balance <= 0)
                                {
                                    continue;
                                }

                                WeChatCouponListNew wechatcancode = new WeChatCouponListNew();
                                wechatcancode.couponId = vipCouponInfo[i_num].couponType;
                                wechatcancode.couponName = vipCouponInfo[i_num].couponTypeName;
                                wechatcancode.coupondetail = vipCouponInfo[i_num].coupondetail;
                                wechatcancode.payScope = "集团";
                                wechatcancode.amount = vipCouponInfo[i_num].balance;
                                wechatcancode.useEndDate = DateTime.Parse(vipCouponInfo[i_num].couponEndTime);

                                //获取可用门店、优惠券图片、优惠券显示名称
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // One YHQTPSC query per coupon supplies the image, the display
                                // name and SYSM, and only the first row read is used. With n
                                // listed coupons this loop runs n extra queries on the same
                                // command.
                                sql.Append("SELECT YHQID,IMG,SHOWNAME,SYSM FROM YHQTPSC WHERE YHQID IN (").Append(wechatcancode.couponId).Append(")");
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    wechatcancode.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1));
                                    wechatcancode.showName = DbUtils.GetString(dr, 2);
                                    wechatcancode.SYSM = DbUtils.GetString(dr, 3);
                                }
                                dr.Close();

                                // Missing values fall back: the image to the default logo, and
                                // showName to the coupon type name from GetVipCoupons.
                                if (string.IsNullOrEmpty(wechatcancode.couponImg))
                                {
                                    wechatcancode.couponImg = "../image/logo/logo_51.png";
                                }
                                if (string.IsNullOrEmpty(wechatcancode.showName))
                                {
                                    wechatcancode.showName = vipCouponInfo[i_num].couponTypeName;
                                }

                                wechatcancode.brief = vipCouponInfo[i_num].coupondetail;
                                wechatcancode.iscodecoupon = 0;
                                wechatcancode.canUse = 1;

                                // Electronic coupons with isexpired 1 and a positive amount go to
                                // couponList. The other branches handle the remaining combinations
                                // of isexpired and amount.
                                if (vipCouponInfo[i_num].isexpired == 1 && wechatcancode.amount > 0)
                                {
                                    appWeChatGetVipInfo.couponList.Add(wechatcancode);
                                }
                                else if (vipCouponInfo[i_num].isexpired == 1 && wechatcancode.amount <= 0)
                                {
                                    appWeChatGetVipInfo.couponListUsed.Add(wechatcancode);
                                }
                                else
                                {
                                    appWeChatGetVipInfo.couponListUnValid.Add(wechatcancode);
                                }
                            }
                        }

                        // 2:电子代码券
                        string appErrInfoa = string.Empty;
                        string xingquyuehaoa = string.Empty;
                        List<Crm_CouponCodeInfo> vipCouponCodes = null;
                        // Code coupons use their own error variable, appErrInfoa, and the boolean
                        // result is not examined. A failure here only leaves code coupons out and
                        // does not change apiStatus.
                        isvipCoupon = bllICrmBLL.GetVipCouponCodes(appVipId, xingquyuehaoa, out vipCouponCodes, out appErrInfoa);
                        if (vipCouponCodes != null && vipCouponCodes.Count != 0)
                        {
                            for (int i_num = 0; i_num < vipCouponCodes.Count; i_num++)
                            {
                                WeChatCouponListNew wechatcancode = new WeChatCouponListNew();
                                wechatcancode.couponId = vipCouponCodes[i_num].codeCouponTypeId;
                                wechatcancode.couponName = vipCouponCodes[i_num].couponTypeName;
                                wechatcancode.amount = vipCouponCodes[i_num].amount;
                                wechatcancode.payScope = string.Empty;
                                wechatcancode.useBeginDate = DateTime.Parse(vipCouponCodes[i_num].beginDate);
                                wechatcancode.useEndDate = DateTime.Parse(vipCouponCodes[i_num].endDate);
                                wechatcancode.code = vipCouponCodes[i_num].couponCode;
                                wechatcancode.couponImg = string.Empty;
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // BMQDEF supplies the image (PIC) and YQXZ. YQXZ is stored as
                                // payScope and later copied to SYSM. With no row both stay empty
                                // and the default logo is used.
                                sql.Append(" select PIC,YQXZ  from BMQDEF where BMQID=").Append(wechatcancode.couponId);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    wechatcancode.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 0));
                                    wechatcancode.payScope = DbUtils.GetString(dr, 1);
                                }
                                dr.Close();
                                if (string.IsNullOrEmpty(wechatcancode.couponImg))
                                {
                                    wechatcancode.couponImg = "../image/logo/logo_51.png";
                                }
                                if (vipCouponCodes[i_num].status == 1)
                                {
                                    wechatcancode.isUsed = 0;
                                }
                                else if (vipCouponCodes[i_num].status == (-1))
                                {
                                    wechatcancode.isUsed = 1;
                                }
                                else
                                {
                                    wechatcancode.isUsed = 2;
                                }
                                // canUse is 0 when the coupon's begin date is later than today's
                                // database date, and 1 otherwise. Only dates are compared, so a
                                // coupon starting later today is already usable.
                                if (wechatcancode.useBeginDate.Date > currDate1.Date)
                                    wechatcancode.canUse = 0;
                                else
                                    wechatcancode.canUse = 1;

                                wechatcancode.showName = wechatcancode.couponName;
                                wechatcancode.brief = vipCouponCodes[i_num].codecoupondetails;
                                wechatcancode.isShowNumber = numShow1;
                                wechatcancode.iscodecoupon = 1;
                                wechatcancode.SYSM = wechatcancode.payScope;
                                // Code coupons are placed as follows: isExpired 1 with isUsed 0
                                // goes to couponList, isUsed 1 or 2 goes to couponListUsed, and
                                // isUsed 0 with any other isExpired goes to couponListUnValid.
                                // Example: STATUS 1 with isExpired 0 gives isUsed 0 and lands in
                                // couponListUnValid, and STATUS -1 gives isUsed 1 and lands in
                                // couponListUsed.
                                if (vipCouponCodes[i_num].isExpired == 1 && wechatcancode.isUsed == 0)
                                {
                                    appWeChatGetVipInfo.couponList.Add(wechatcancode);
                                }
                                else if (wechatcancode.isUsed == 1 || wechatcancode.isUsed == 2)
                                {
                                    appWeChatGetVipInfo.couponListUsed.Add(wechatcancode);
                                }
                                else
                                {
                                    appWeChatGetVipInfo.couponListUnValid.Add(wechatcancode);
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception eApp)
            {
                {
                    // Any exception after the connection opened ends here with a fixed message and
                    // apiStatus 1. The unionid, the full exception and the last CommandText are
                    // logged, so the failing statement can be found. The return skips the data
                    // assignment below, so data stays unset.
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    Log_Error.Error("服务接口异常", "WeChatGetVipCardInfo", new Object[] { AppHtml5InterfaceData.unionid, appErrInfo, eApp.ToString(), cmd.CommandText });
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // Reached only when no exception occurred and the lookup did not stop the request.
            // appErrInfo is filled only by GetVipCoupons in cases 2 and 6. When it holds text, the
            // reply becomes an error and the assembled object is dropped.
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatGetVipInfo = null;
            }
            AppInterfaceData.data = appWeChatGetVipInfo;
        }

        /// <summary>
        /// 功能：获取会员停车优惠券
        /// <param name="AppInterfaceData">输出参数</param>
        /// <param name="interfaceType">请求接口类型 0--个人专区首页面会员卡信息 1--会员绑定/切换卡成功后跳转的会员卡首页信息 2--微信端首页会员卡样式数据源 3--完善会员信息 4--获取会员卡信息 5--会员专区 
        /// 6--优惠券列表</param>
        /// </summary>
        public static void WeChatGetParkCouPon(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, int interfaceType, WeChatCheckParkCoupon condtion)
        {
            // Parking-coupon variant of the type 6 coupon list. The same three lists are built,
            // but GetVipCoupons and GetVipCouponCodes also receive condtion.isPark. Only
            // interfaceType 6 does anything, and any other value returns an empty WeChatGetVipInfo
            // as data.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            int publicId = AppHtml5InterfaceData.publicid; //公众号ID
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                // As in WeChatGetVipCardInfo, an open failure is rethrown as MyDbException instead
                // of being reported through AppInterfaceData.
                throw new MyDbException(eDb.Message, true);
            }
            try
            {
                int appVipId = 0;
                int appVipType = 0;
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                // appVipId is taken straight from the card record, with none of the isVip 2
                // handling WeChatGetVipCardInfo applies before its type 6 list.
                appVipId = normalVipCardInfo.vipId;

                switch (interfaceType)
                {
                    case 6:
                        if (appWeChatGetVipInfo.couponList == null) appWeChatGetVipInfo.couponList = new List<WeChatCouponListNew>();
                        if (appWeChatGetVipInfo.couponListUnValid == null) appWeChatGetVipInfo.couponListUnValid = new List<WeChatCouponListNew>();
                        if (appWeChatGetVipInfo.couponListUsed == null) appWeChatGetVipInfo.couponListUsed = new List<WeChatCouponListNew>();
                        DateTime currDate1 = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                        int numShow1 = CrmPubUtils.GetIsShowNumber(cmd, publicId);
                        //1：电子优惠券

                        //增加会员电子券定制接口
                        ICrmBLL bllICrmBLL = new ICrmBLL();
                        List<Crm_CouponInfo> vipCouponInfo = null;
                        Crm_GetCoupon_P cGetCoupon_P;
                        cGetCoupon_P = new Crm_GetCoupon_P();
                        cGetCoupon_P.condType = 1;
                        cGetCoupon_P.condValue = appVipId.ToString();
                        // isPark is the only field added to the request for GetVipCoupons. Its
                        // error text again goes into appErrInfo and decides the final status at
                        // the end of the method.
                        cGetCoupon_P.isPark = condtion.isPark;
                        bool isvipCoupon = bllICrmBLL.GetVipCoupons(cGetCoupon_P, out vipCouponInfo, out appErrInfo);
                        if (!isvipCoupon)
                        {
                            Log_Error.Error("会员电子券查询", "WeChatGetVipCardInfo-6", new Object[] { cGetCoupon_P, appErrInfo });
                        }

                        if (vipCouponInfo != null && vipCouponInfo.Count != 0)
                        {
                            Dictionary<int, WeChatCouponListNew> dit = new Dictionary<int, WeChatCouponListNew>();
                            cmd.Parameters.Clear();

                            for (int i_num = 0; i_num < vipCouponInfo.Count; i_num++)
                            {
                                if (vipCouponInfo[i_num].balance <= 0)
                                {
                                    continue;
                                }

                                WeChatCouponListNew wechatcancode = new WeChatCouponListNew();
                                wechatcancode.couponId = vipCouponInfo[i_num].couponType;
                                wechatcancode.couponName = vipCouponInfo[i_num].couponTypeName;
                                wechatcancode.payScope = "集团";
                                wechatcancode.amount = vipCouponInfo[i_num].balance;
                                wechatcancode.useEndDate = DateTime.Parse(vipCouponInfo[i_num].couponEndTime);

                                //获取可用门店、优惠券图片、优惠券显示名称
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append("SELECT YHQID,IMG,SHOWNAME,SYSM FROM YHQTPSC WHERE YHQID IN (").Append(wechatcancode.couponId).Append(")");
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    // Only SYSM and the image are read from YHQTPSC here. showName
                                    // is not filled from the row, so it takes the coupon type name
                                    // in the fallback below whenever it is empty.
                                    wechatcancode.SYSM = DbUtils.GetString(dr, 3);
                                    wechatcancode.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1));
                                }
                                dr.Close();

                                if (string.IsNullOrEmpty(wechatcancode.couponImg))
                                {
                                    wechatcancode.couponImg = "../image/logo/logo_51.png";
                                }
                                // coupondetail is not copied in this variant; brief is the only
                                // description the page receives for electronic coupons.
                                if (string.IsNullOrEmpty(wechatcancode.showName))
                                {
                                    wechatcancode.showName = vipCouponInfo[i_num].couponTypeName;
                                }

                                wechatcancode.brief = vipCouponInfo[i_num].coupondetail;
                                wechatcancode.iscodecoupon = 0;
                                wechatcancode.canUse = 1;

                                if (vipCouponInfo[i_num].isexpired == 1 && wechatcancode.amount > 0)
                                {
                                    appWeChatGetVipInfo.couponList.Add(wechatcancode);
                                }
                                else if (vipCouponInfo[i_num].isexpired == 1 && wechatcancode.amount <= 0)
                                {
                                    appWeChatGetVipInfo.couponListUsed.Add(wechatcancode);
                                }
                                else
                                {
                                    appWeChatGetVipInfo.couponListUnValid.Add(wechatcancode);
                                }
                            }
                        }

                        // 2:电子代码券
                        string appErrInfoa = string.Empty;
                        string xingquyuehaoa = string.Empty;
                        List<Crm_CouponCodeInfo> vipCouponCodes = null;
                        // This overload of GetVipCouponCodes takes isPark first. Its error text
                        // goes to appErrInfoa and is not consulted, so a failure only leaves the
                        // code coupons out.
                        isvipCoupon = bllICrmBLL.GetVipCouponCodes(condtion.isPark, appVipId, xingquyuehaoa, out vipCouponCodes, out appErrInfoa);
                        if (vipCouponCodes != null && vipCouponCodes.Count != 0)
                        {
                            for (int i_num = 0; i_num < vipCouponCodes.Count; i_num++)
                            {
                                WeChatCouponListNew wechatcancode = new WeChatCouponListNew();
                                wechatcancode.couponId = vipCouponCodes[i_num].codeCouponTypeId;
                                wechatcancode.couponName = vipCouponCodes[i_num].couponTypeName;
                                wechatcancode.amount = vipCouponCodes[i_num].amount;
                                wechatcancode.payScope = string.Empty;
                                wechatcancode.useBeginDate = DateTime.Parse(vipCouponCodes[i_num].beginDate);
                                wechatcancode.useEndDate = DateTime.Parse(vipCouponCodes[i_num].endDate);
                                wechatcancode.code = vipCouponCodes[i_num].couponCode;
                                wechatcancode.couponImg = string.Empty;
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" select PIC,YQXZ  from BMQDEF where BMQID=").Append(wechatcancode.couponId);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    wechatcancode.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 0));
                                    wechatcancode.payScope = DbUtils.GetString(dr, 1);
                                }
                                dr.Close();
                                if (string.IsNullOrEmpty(wechatcancode.couponImg))
                                {
                                    wechatcancode.couponImg = "../image/logo/logo_51.png";
                                }
                                if (vipCouponCodes[i_num].status == 1)
                                {
                                    wechatcancode.isUsed = 0;
                                }
                                else if (vipCouponCodes[i_num].status == (-1))
                                {
                                    wechatcancode.isUsed = 1;
                                }
                                else
                                {
                                    wechatcancode.isUsed = 2;
                                }
                                // Same begin-date rule as the general coupon list: 0 when the
                                // coupon starts after today's database date, and 1 otherwise.
                                if (wechatcancode.useBeginDate.Date > currDate1.Date)
                                    wechatcancode.canUse = 0;
                                else
                                    wechatcancode.canUse = 1;

                                wechatcancode.showName = wechatcancode.couponName;
                                wechatcancode.brief = vipCouponCodes[i_num].codecoupondetails;
                                wechatcancode.isShowNumber = numShow1;
                                wechatcancode.iscodecoupon = 1;
                                wechatcancode.SYSM = wechatcancode.payScope;
                                // Placement matches WeChatGetVipCardInfo case 6. Unexpired unused
                                // coupons go to couponList, used ones (isUsed 1 or 2) to
                                // couponListUsed, and the rest to couponListUnValid.
                                if (vipCouponCodes[i_num].isExpired == 1 && wechatcancode.isUsed == 0)
                                {
                                    appWeChatGetVipInfo.couponList.Add(wechatcancode);
                                }
                                else if (wechatcancode.isUsed == 1 || wechatcancode.isUsed == 2)
                                {
                                    appWeChatGetVipInfo.couponListUsed.Add(wechatcancode);
                                }
                                else
                                {
                                    appWeChatGetVipInfo.couponListUnValid.Add(wechatcancode);
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    // The log entry carries the name WeChatGetVipCardInfo, so traces from both
                    // coupon methods appear under that label in the error log.
                    Log_Error.Error("服务接口异常", "WeChatGetVipCardInfo", new Object[] { AppHtml5InterfaceData.unionid, appErrInfo, eApp.ToString(), cmd.CommandText });
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // Only GetVipCoupons can fill appErrInfo in this method. Its message, when present,
            // replaces the lists with an error reply.
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatGetVipInfo = null;
            }
            AppInterfaceData.data = appWeChatGetVipInfo;
        }
        /// <summary>
        /// 功能：微信公众号中更新会员信息
        /// <param name="AppInterfaceData">输出参数</param>
        /// </summary>
        public static void WeChatUpdateMemberInfo(out CrmAppInterface AppInterfaceData, WeChatUpdateMemberInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Updates the member's own profile. It validates the request and sends the change to
            // ICrmBLL.SubmitUpdateVipCard. Only when that succeeds does it write the same values
            // into the local profile table, in one transaction, together with a WX_HYXXGXJL row
            // when the birthday changes. Unlike the read methods, an open failure is reported
            // through AppInterfaceData instead of being thrown.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间

            DateTime dtServer = DateTime.Now;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    // MyDbException messages are logged without SQL text. Other exceptions also
                    // get cmd.CommandText appended, so the failing statement can be seen in the
                    // log.
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                // The lookup replaces AppInterfaceData through its out parameter and supplies the
                // member id used by the ID-number check and the birthday record.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                int appVipId = normalVipCardInfo.vipId;
                string unionid = AppHtml5InterfaceData.unionid;

                // The request is rejected before any read or write when all of the following hold:
                // addr, mobile, email, carNumber, idNumber and ownBirthday are null or empty;
                // educateId, incomeId and regionId are all 0 or less; methods and infos are null;
                // and gender is -1.
                if ((submitData.addr == null || submitData.addr.Length == 0)
                    && (submitData.mobile == null || submitData.mobile.Length == 0)
                    && (submitData.email == null || submitData.email.Length == 0)
                    && (submitData.carNumber == null || submitData.carNumber.Length == 0)
                    && submitData.educateId <= 0
                    && submitData.incomeId <= 0
                    && submitData.regionId <= 0
                    && submitData.methods == null
                    && submitData.infos == null
                    && string.IsNullOrEmpty(submitData.idNumber)
                    && string.IsNullOrEmpty(submitData.ownBirthday)
                    && submitData.gender == -1
                    )
                {
                    appErrInfo = "修改信息不能为空";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    return;
                }
                //判断生日更新
                if (!string.IsNullOrEmpty(submitData.ownBirthday))
                {
                    // A birthday may be changed only once through this page. Any WX_HYXXGXJL row
                    // for the member, whatever its type, blocks the change with the message below.
                    // A successful change adds such a row further down, which closes the door for
                    // later requests.
                    bool isupdate = false;
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select *  from WX_HYXXGXJL  where  HYID= ").Append(appVipId);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        isupdate = true;
                    }
                    dr.Close();

                    if (isupdate)
                    {
                        appErrInfo = "顾客生日手机只能修改一次，可找客服修改！";
                        AppInterfaceData.info = appErrInfo;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }

                //校验身份证重复性
                if (!string.IsNullOrEmpty(submitData.idNumber))
                {
                    // Checks the ID number for uniqueness among cards with STATUS 0 or above. Only
                    // the first returned row is compared: if it belongs to another member the
                    // number counts as taken, and if it is the caller's own card the number is
                    // accepted.
                    bool isrepeat = false;
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID ");
                    sql.Append("  and A.STATUS>=0 ");
                    DbUtils.SpellSqlParameter(conn, sql, " and B.SFZBH=", "SFZBH", "");
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "SFZBH", submitData.idNumber);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        int my_hyid = DbUtils.GetInt(dr, 0);
                        if (my_hyid != appVipId)
                            isrepeat = true;
                    }
                    dr.Close();

                    if (isrepeat)
                    {
                        appErrInfo = "身份证号已被使用！";
                        AppInterfaceData.info = appErrInfo;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }

                    #region 根据身份证判断性别

                    // For a number longer than 17 characters, the 17th character sets gender and
                    // overrides any gender in the request: even gives 1, odd gives 0. Example: a
                    // 17th digit of 4 sets gender 1, and a 7 sets 0. Int32.Parse throws on a
                    // non-digit in that position, and the generic catch ends the request.
                    if (submitData.idNumber.Length > 17)
                    {
                        string st = submitData.idNumber.Substring(16, 1);
                        if (Int32.Parse(st) % 2 == 0)
                        {
                            //女
                            submitData.gender = 1;
                        }
                        else
                        {
                            //男
                            submitData.gender = 0;
                        }
                    }

                    #endregion
                }
                // The remote update runs first and outside the local transaction, and local tables
                // are touched only when it returns true. When it returns false, its message sits
                // in appErrInfo, and the closing check at the end of the method turns that message
                // into apiStatus 1.
                ICrmBLL iCrmBLL = new ICrmBLL();
                bool boolResult = false;
                UpdateVipCard_P iCrmBLL_UpdateVipCard_P = new UpdateVipCard_P();
                iCrmBLL_UpdateVipCard_P.vipId = appVipId;
                iCrmBLL_UpdateVipCard_P.vipName = submitData.vipName;
                iCrmBLL_UpdateVipCard_P.mobile = string.Empty;
                iCrmBLL_UpdateVipCard_P.birthday = submitData.ownBirthday;
                // Only 0 and 1 are passed on as gender. Every other value, including -1, is sent
                // as -1, which leaves the stored gender alone in the local update too.
                if (submitData.gender == 0 || submitData.gender == 1)
                {
                    iCrmBLL_UpdateVipCard_P.gender = submitData.gender;
                }
                else
                {
                    iCrmBLL_UpdateVipCard_P.gender = -1;
                }
                iCrmBLL_UpdateVipCard_P.idcard_code = submitData.idNumber;
                iCrmBLL_UpdateVipCard_P.address = submitData.addr;
                iCrmBLL_UpdateVipCard_P.cph = submitData.carNumber;
                iCrmBLL_UpdateVipCard_P.xxfs = submitData.xxfs;
                iCrmBLL_UpdateVipCard_P.mobile = submitData.mobile;
                boolResult = iCrmBLL.SubmitUpdateVipCard(iCrmBLL_UpdateVipCard_P, out appErrInfo);
                if (boolResult)
                {
                    // One database time stamps both the GXSJ column and the birthday record, so
                    // the two writes carry the same instant.
                    DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                    // The profile update and the birthday record are committed together or rolled
                    // back together. The remote update above is not part of this transaction.
                    DbTransaction transaction = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = transaction;
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // IsBFCRM10 selects the profile table: HYK_GKDA keyed by GKID, or
                        // otherwise HYK_GRXX keyed by HYID. The WHERE clause further down switches
                        // on the same flag, so the two must stay in step.
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sql.Append(" update HYK_GKDA set");
                        }
                        else
                        {
                            sql.Append(" update HYK_GRXX set");
                        }
                        // GXR, GXSJ and GXRMC are always set, and every other column is appended
                        // only when its value is present. Each conditional placeholder has a
                        // matching conditional parameter further down under the same test. When a
                        // column is added or removed, both places must change together or the
                        // statement loses a value.
                        sql.Append(" GXR=").Append(CrmAppServerPlatform.Config.userid);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXSJ", "=");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXRMC", "=");
                        if (!string.IsNullOrEmpty(submitData.idNumber)) DbUtils.SpellSqlParameter(conn, sql, ",", "SFZBH", "=");
                        // SEX and the numeric ids XLID, QYID and JTSRID are written into the SQL
                        // text as numbers rather than as parameters.
                        if (submitData.gender == 0 || submitData.gender == 1)
                        {
                            sql.Append(" ,SEX=").Append(submitData.gender);
                        }
                        if (!string.IsNullOrEmpty(submitData.ownBirthday))
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "CSRQ", "=");
                        }
                        if (submitData.addr != null && submitData.addr.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "TXDZ", "=");
                        }
                        if (submitData.email != null && submitData.email.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "E_MAIL", "=");
                        if (submitData.wedday != null && submitData.wedday.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "JHRQ", "=");
                        if (submitData.childday != null && submitData.childday.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "HZSRRQ", "=");
                        if (submitData.carNumber != null && submitData.carNumber.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "CPH", "=");
                        if (submitData.educateId > 0) sql.Append(" ,XLID=").Append(submitData.educateId);
                        if (submitData.regionId > 0) sql.Append(" ,QYID=").Append(submitData.regionId);
                        if (submitData.mobile != null && submitData.mobile.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "=");
                        }
                        if (submitData.incomeId > 0) sql.Append(" ,JTSRID=").Append(submitData.incomeId);
                        // methodId values are joined by prefixing each with ';' and dropping the
                        // first character. Worked example: methods 2 and 5 give ";2;5" and then
                        // "2;5". WeChatGetVipCardInfo case 3 splits XXFS back using the same
                        // separator.
                        if (submitData.methods != null && submitData.methods.Count > 0)
                        {
                            string infoIds = string.Empty;
                            for (int i = 0; i < submitData.methods.Count; i++)
                            {
                                infoIds = infoIds + ";" + submitData.methods[i].methodId.ToString();
                            }
                            if (infoIds != "")
                            {
                                infoIds = infoIds.Substring(1, infoIds.Length - 1).Trim();
                                sql.Append(" ,XXFS='").Append(infoIds).Append("'");
                            }
                        }
                        // infos are joined the same way, from wantId into CXXX, and read back by
                        // WeChatGetVipCardInfo case 3 as infoList.
                        if (submitData.infos != null && submitData.infos.Count > 0)
                        {
                            string infoIds = string.Empty;
                            for (int i = 0; i < submitData.infos.Count; i++)
                            {
                                infoIds = infoIds + ";" + submitData.infos[i].wantId.ToString();
                            }
                            if (infoIds != "")
                            {
                                infoIds = infoIds.Substring(1, infoIds.Length - 1).Trim();
                                sql.Append(" ,CXXX='").Append(infoIds).Append("'");
                            }
                        }
                        // The update targets every profile linked to the caller's unionid through
                        // WX_HYKHYXX. Under IsBFCRM10 that is by the GKID of the linked HYK_HYXX
                        // rows, otherwise by HYID. It does not use only the card resolved above.
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sql.Append(" where GKID in (SELECT H.GKID FROM HYK_HYXX H, WX_HYKHYXX W WHERE H.HYID = W.HYID AND W.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        }
                        else
                        {
                            sql.Append(" where HYID in (select HYID from WX_HYKHYXX where UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        }
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", serverTime);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (!string.IsNullOrEmpty(submitData.idNumber))
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "SFZBH", submitData.idNumber, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (!string.IsNullOrEmpty(submitData.ownBirthday))
                        {
                            // ownBirthday, wedday and childday are converted with
                            // Convert.ToDateTime. Unreadable text throws inside the transaction
                            // block, the catch rolls back, and the request fails.
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CSRQ", Convert.ToDateTime(submitData.ownBirthday));
                        }
                        if (submitData.addr != null && submitData.addr.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "TXDZ", submitData.addr, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (submitData.email != null && submitData.email.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "E_MAIL", submitData.email, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (submitData.wedday != null && submitData.wedday.Length > 0)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JHRQ", Convert.ToDateTime(submitData.wedday));
                        }
                        if (submitData.childday != null && submitData.childday.Length > 0)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "HZSRRQ", Convert.ToDateTime(submitData.childday));
                        }
                        if (submitData.carNumber != null && submitData.carNumber.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "CPH", submitData.carNumber, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (submitData.mobile != null && submitData.mobile.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", submitData.mobile);
                        }
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionid);
                        // Zero affected rows means no linked profile matched the unionid. The
                        // message set here leads to the rollback below.
                        if (cmd.ExecuteNonQuery() == 0) appErrInfo = "会员资料更新失败！";


                        //生日修改次数限制
                        if (!string.IsNullOrEmpty(submitData.ownBirthday))
                        {
                            // Each birthday change leaves one WX_HYXXGXJL row with GZID 0, LXID 2
                            // and JF 0, stamped with the database time and numbered by
                            // SeqGenerator. The check near the top of this method and
                            // WeChatGetVipCardInfo case 3 both look for such rows.
                            int serno = SeqGenerator.GetSeq("CRMDB", "WX_HYXXGXJL", 1);
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" insert into WX_HYXXGXJL(JLBH,HYID,UNIONID,GZID,LXID,SCXGSJ,JF)");
                            sql.Append(" VALUES(").Append(serno);
                            sql.Append(" ,").Append(normalVipCardInfo.vipId);
                            sql.Append(" ,").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                            sql.Append(" ,").Append(0);
                            sql.Append(",").Append(2);
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SCXGSJ", "");
                            sql.Append(",0");
                            sql.Append(")");
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionid);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "SCXGSJ", serverTime);
                            cmd.ExecuteNonQuery();
                        }

                        // The only message that can be collected at this point is the zero-row
                        // text. It rolls back both statements before the error is reported.
                        if (appErrInfo.Length > 0) //出错处理
                        {
                            transaction.Rollback();
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                            return;
                        }
                        transaction.Commit();
                        string appResult = "会员资料更新成功！";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = appResult;
                    }
                    catch (Exception eSql)
                    {
                        // Any exception inside the transaction rolls it back. The reply gets
                        // apiStatus 1, and the log records the exception message, with the command
                        // text added for non-MyDbException errors.
                        transaction.Rollback();
                        {
                            if (eSql is MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = appErrInfo;
                                appErrTrace = appErrInfo + " " + eSql.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = appErrInfo;
                                appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                            return;
                        }
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // Covers the path where SubmitUpdateVipCard returned false. No transaction ran, and
            // its message becomes the error reply.
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：会员电子优惠券绑定到新生成的微信会员卡
        /// </summary>
        public static void WeChatSubmitFirstBoundCard(out CrmAppInterface AppInterfaceData, WeChatChangeFirstCardCon submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Records which card the caller's unionid currently selects in WX_CHOICEHYK. The row
            // for the unionid is updated to submitData.vipId, or inserted when none exists. The
            // vipId is written as given; this method does not look up the member.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            string appData = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间

            DateTime dtServer = DateTime.Now;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitFirstBoundCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                DbTransaction transaction = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = transaction;
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" update WX_CHOICEHYK set HYID=").Append(submitData.vipId);
                    sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", AppHtml5InterfaceData.unionid);
                    // The update followed by an insert on zero rows acts as an upsert. The insert
                    // reuses the UNIONID parameter already on the command, because parameters are
                    // not cleared in between.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sql.Length = 0;
                        sql.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                        sql.Append("values(").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                        sql.Append(",").Append(submitData.vipId);
                        sql.Append(")");
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    if (appErrInfo.Length > 0) //出错处理
                    {
                        transaction.Rollback();
                        appErrInfo = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitFirstBoundCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                    transaction.Commit();
                    // A successful commit returns a fixed success text as data with apiStatus 0.
                    appData = "切换会员卡成功";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = appData;
                }
                catch (Exception eSql)
                {
                    transaction.Rollback();
                    {
                        if (eSql is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitFirstBoundCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitFirstBoundCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：获取完善会员信息项目定义
        /// </summary>
        public static void WeChatGetMemberInfoItemDefine(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the choice lists a profile form needs: education, income, how-heard and
            // wanted-information items from HYXXXMDEF, plus a three-level region tree from
            // HYK_HYQYDY. No member lookup is made, so every caller gets the same result.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatMemberInfoDefine appWeChatMemberInfoDefine = new WeChatMemberInfoDefine();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMemberInfoItemDefine:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                //查询教育程度信息
                if (appWeChatMemberInfoDefine.eduList == null)
                {
                    appWeChatMemberInfoDefine.eduList = new List<edudationList>();
                }
                sql.Length = 0;
                // Each list is chosen by its XMLX value (3, 2, 10 and 9 in turn) and ordered by
                // XMID. The ids returned are those WeChatUpdateMemberInfo takes back as educateId,
                // incomeId, methodId and wantId.
                sql.Append(" select XMID,NR from HYXXXMDEF where XMLX=3 order by XMID");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    edudationList temp0 = new edudationList();
                    appWeChatMemberInfoDefine.eduList.Add(temp0);
                    temp0.educateId = DbUtils.GetInt(dr, 0);
                    temp0.educateName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();
                //查询家庭收入信息
                if (appWeChatMemberInfoDefine.incList == null)
                {
                    appWeChatMemberInfoDefine.incList = new List<incomeList>();
                }
                sql.Length = 0;
                sql.Append(" select XMID,NR from HYXXXMDEF where XMLX=2 order by XMID");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    incomeList temp0 = new incomeList();
                    appWeChatMemberInfoDefine.incList.Add(temp0);
                    temp0.incomeId = DbUtils.GetInt(dr, 0);
                    temp0.incomeName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();
                //查询获知入会方式定义
                if (appWeChatMemberInfoDefine.methods == null)
                {
                    appWeChatMemberInfoDefine.methods = new List<getInfoMethod>();
                }
                sql.Length = 0;
                sql.Append(" select XMID,NR from HYXXXMDEF where XMLX=10 order by XMID");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    getInfoMethod temp0 = new getInfoMethod();
                    appWeChatMemberInfoDefine.methods.Add(temp0);
                    temp0.methodId = DbUtils.GetInt(dr, 0);
                    temp0.methodName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();
                //查询希望获取信息类别
                if (appWeChatMemberInfoDefine.infos == null)
                {
                    appWeChatMemberInfoDefine.infos = new List<wantInfo>();
                }
                sql.Length = 0;
                sql.Append(" select XMID,NR from HYXXXMDEF where XMLX=9 order by XMID");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    wantInfo temp0 = new wantInfo();
                    appWeChatMemberInfoDefine.infos.Add(temp0);
                    temp0.wantId = DbUtils.GetInt(dr, 0);
                    temp0.wantName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();

                //查询第一级地区信息
                if (appWeChatMemberInfoDefine.regList == null)
                {
                    appWeChatMemberInfoDefine.regList = new List<regionList>();
                }
                sql.Length = 0;
                // The top level holds only codes of length 2, sorted by code. These seed the city
                // and district queries below.
                sql.Append(" select QYID,QYDM,QYMC from HYK_HYQYDY where length(QYDM)=2 order by QYDM");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    regionList temp0 = new regionList();
                    appWeChatMemberInfoDefine.regList.Add(temp0);
                    temp0.regionId = DbUtils.GetInt(dr, 0);
                    temp0.regionCode = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.regionName = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();

                // The tree is built with one query per province and one per city, each matching
                // codes of the next length that start with the parent code. Worked example: 2
                // provinces with 3 cities each run 5 + 2 + 6 = 13 queries in total.
                for (int i = 0; i < appWeChatMemberInfoDefine.regList.Count; i++)
                {
                    //查询第二级地市信息
                    if (appWeChatMemberInfoDefine.regList[i].citys == null)
                    {
                        appWeChatMemberInfoDefine.regList[i].citys = new List<cityList>();
                    }
                    sql.Length = 0;
                    // The parent code is placed in a LIKE pattern with a trailing %. A province
                    // code "11" therefore matches four-character codes such as "1101"; the length
                    // test keeps out deeper codes.
                    sql.Append(" select QYID,QYDM,QYMC from HYK_HYQYDY where length(QYDM)=4 and QYDM like '").Append(appWeChatMemberInfoDefine.regList[i].regionCode).Append("%'");
                    sql.Append(" order by QYDM");
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        cityList temp0 = new cityList();
                        appWeChatMemberInfoDefine.regList[i].citys.Add(temp0);
                        temp0.cityId = DbUtils.GetInt(dr, 0);
                        temp0.cityCode = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        temp0.cityName = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                    for (int j = 0; j < appWeChatMemberInfoDefine.regList[i].citys.Count; j++)
                    {
                        //查询第三级区县信息
                        if (appWeChatMemberInfoDefine.regList[i].citys[j].item == null)
                        {
                            appWeChatMemberInfoDefine.regList[i].citys[j].item = new List<itemList>();
                        }
                        sql.Length = 0;
                        // Districts are matched the same way, under each city's four-character
                        // code with a length of 6.
                        sql.Append(" select QYID,QYDM,QYMC from HYK_HYQYDY where length(QYDM)=6 and QYDM like '").Append(appWeChatMemberInfoDefine.regList[i].citys[j].cityCode).Append("%'");
                        sql.Append(" order by QYDM");
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            itemList temp0 = new itemList();
                            appWeChatMemberInfoDefine.regList[i].citys[j].item.Add(temp0);
                            temp0.itemId = DbUtils.GetInt(dr, 0);
                            temp0.itemCode = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            temp0.itemName = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMemberInfoItemDefine:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatMemberInfoDefine = null;
            }
            AppInterfaceData.data = appWeChatMemberInfoDefine;
        }

        /// <summary>
        /// 功能：获取未领取优惠券记录
        /// </summary>
        public static void WeChatGetUnValidCouponRecords(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists coupon reminder rows from WX_YHQDQTX that are still open (BJ_TX 0) and whose
            // SENDTIME falls on the database's current date. The rows are for all members, not
            // only the caller. WeChatSubmitUnValidCoupon sets BJ_TX to 1, after which a row no
            // longer appears here.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            List<WeChatUnValidCouponRecords> appWeChatUnValidCouponRecordss = new List<WeChatUnValidCouponRecords>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetUnValidCouponRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                sql.Length = 0;
                sql.Append(" select JLBH,HYID,UNIONID,PUBLICID,OPENID,YHQID,YHQMC,JE,JSRQ,SENDTIME,HYK_NO,HY_NAME,HYKNAME");
                sql.Append(" from WX_YHQDQTX");
                // SENDTIME is cut to a date with date() on MySQL and trunc() on other systems,
                // then compared with today's date. The reply is an empty list when nothing
                // matches.
                sql.Append(" where BJ_TX=0 and ").Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? "date" : "trunc").Append("(SENDTIME)=");
                DbUtils.SpellSqlParameter(conn, sql, "", "SENDTIME", "");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SENDTIME", serverTime.Date);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    WeChatUnValidCouponRecords temp0 = new WeChatUnValidCouponRecords();
                    appWeChatUnValidCouponRecordss.Add(temp0);
                    temp0.billId = DbUtils.GetInt(dr, 0);
                    temp0.vipId = DbUtils.GetInt(dr, 1);
                    temp0.unionId = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.publicId = DbUtils.GetInt(dr, 3);
                    temp0.openId = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.couponId = DbUtils.GetInt(dr, 5);
                    temp0.couponName = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.couponMoney = DbUtils.GetDouble(dr, 7);
                    temp0.validDate = DbUtils.GetDateTime(dr, 8);
                    temp0.sendTime = DbUtils.GetDateTime(dr, 9);
                    temp0.vipNo = DbUtils.GetString(dr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.vipName = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    temp0.viptypeName = DbUtils.GetString(dr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetUnValidCouponRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
            // data is the list, empty when no reminder matched. On an exception the method has
            // already returned, and data stays unset.
            AppInterfaceData.data = appWeChatUnValidCouponRecordss;
        }

        /// <summary>
        /// 功能：更新优惠券提醒为已处理
        /// </summary>
        public static void WeChatSubmitUnValidCoupon(out CrmAppInterface AppInterfaceData, WeChatSubUnValidCouponCon submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Marks one reminder row as handled by setting BJ_TX to 1 for JLBH equal to
            // submitData.billId. The affected row count is not checked, so an unknown billId still
            // returns the success text.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            string appResult = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间

            DateTime dtServer = DateTime.Now;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitUnValidCoupon:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                int billId = submitData.billId;
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                DbTransaction transaction = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = transaction;
                    sql.Length = 0;
                    // billId is written into the SQL text as a number.
                    sql.Append(" update WX_YHQDQTX set BJ_TX=1 where JLBH=").Append(billId);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                    if (appErrInfo.Length > 0) //出错处理
                    {
                        transaction.Rollback();
                        appErrInfo = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitUnValidCoupon:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                    transaction.Commit();
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = "更新成功";
                }
                catch (Exception eSql)
                {
                    {
                        appErrInfo = "微信服务处理出错";
                        if (eSql is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitUnValidCoupon:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitUnValidCoupon:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：获取微信会员绑定类型
        /// </summary>
        public static void WeChatGetVipOrFansInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Tells the page whether the caller is a card member or only a fan. A member id other
            // than -1 gets the card fields, isVip 1 and the card-type image. Otherwise
            // PromProc.IsNotVipMakeFans supplies a fans record, and the fan's code, points, coupon
            // count and stored-value card count are returned.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipOrFansInfo:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                int appVipId = 0;
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                appVipId = normalVipCardInfo.vipId;
                // A vipId of -1 marks the no-card path here. WeChatGetVipCardInfo instead uses
                // isVip 2 for its coupon types.
                if (appVipId != -1)
                {
                    appWeChatGetVipInfo.vipNo = normalVipCardInfo.cardCode;
                    appWeChatGetVipInfo.vipName = normalVipCardInfo.name;
                    appWeChatGetVipInfo.vipType = normalVipCardInfo.vipType;
                    appWeChatGetVipInfo.validDate = normalVipCardInfo.validTime;
                    appWeChatGetVipInfo.qrCode = normalVipCardInfo.qrCode;
                    appWeChatGetVipInfo.bookTime = normalVipCardInfo.bookTime;
                    appWeChatGetVipInfo.foundTime = normalVipCardInfo.foundTime;
                    appWeChatGetVipInfo.distributionCompany = normalVipCardInfo.distributionCompany;
                    appWeChatGetVipInfo.storeId = normalVipCardInfo.storeId;
                    appWeChatGetVipInfo.isVip = 1;
                    if (appWeChatGetVipInfo.vipType > 0)
                    {
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("SELECT HYKTYPE,HYKNAME,IMG FROM  HYKDEF WHERE HYKTYPE=").Append(appWeChatGetVipInfo.vipType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            // The image is returned as stored in HYKDEF, without the
                            // ImageMakeBuildWildeUrl conversion used by WeChatGetVipCardInfo.
                            appWeChatGetVipInfo.vipTypeImg = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        dr.Close();
                    }
                }
                else
                {
                    AppInterfaceData.isVip = 0;
                    FansInfo appFansInfo = null;
                    // IsNotVipMakeFans assigns AppInterfaceData through its out parameter. When it
                    // gives no fans record, the reply object keeps its initial fields.
                    PromProc.IsNotVipMakeFans(out AppInterfaceData, out appFansInfo, AppHtml5InterfaceData, cmd);
                    if (appFansInfo != null)
                    {
                        appWeChatGetVipInfo.isVip = 0;
                        appWeChatGetVipInfo.fansCode = appFansInfo.fansCode; //会员不存在的话会员不存在的话返回粉丝码
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // Points are the WCLJF of the first HYK_XFCJ_JFJL_FHY row for the fans
                        // code, read as an integer.
                        sql.Append(" select WCLJF from HYK_XFCJ_JFJL_FHY where FANSCODE=").Append(appWeChatGetVipInfo.fansCode);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.point = DbUtils.GetInt(dr, 0);
                        }
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // Coupon count is a plain count of HYK_XFCJ_YHQJL_FHY rows for the fans
                        // code, with no date filter. WeChatGetFansInfo counts only those not yet
                        // ended.
                        sql.Append(" select count(1) from HYK_XFCJ_YHQJL_FHY where FANSCODE=").Append(appWeChatGetVipInfo.fansCode);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.couponNum = DbUtils.GetInt(dr, 0);
                        }
                        sql.Length = 0;
                        // Stored-value cards are counted through WX_CARDXX by unionid, keeping
                        // only cards with STATUS 0 or above and a positive YE.
                        sql.Append(" select count(1) from WX_CARDXX a,MZKXX c,CARD_KMDEF d");
                        sql.Append(" where a.CARDID=c.CARDID and c.KMID=d.KMID");
                        sql.Append(" and a.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                        sql.Append(" and c.STATUS>=0 and c.YE>0 ");
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", AppHtml5InterfaceData.unionid);
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            appWeChatGetVipInfo.cardNum = DbUtils.GetInt(dr, 0);
                        }
                        dr.Close();
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipOrFansInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatGetVipInfo = null;
            }
            AppInterfaceData.data = appWeChatGetVipInfo;
        }

        /// <summary>
        /// 功能：查询是不是会员
        /// </summary>
        public static void WeChatGetIsVipInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Light membership check. When the lookup gives a vipId other than -1, it fills the
            // basic card fields and isVip 1. Otherwise it sets isVip 0 on the reply and returns an
            // empty WeChatGetVipInfo.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetIsVipInfo:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                int appVipId = 0;
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                appVipId = normalVipCardInfo.vipId;

                // The card fields copied here are the same basic set WeChatGetVipOrFansInfo
                // returns, with no extra queries.
                if (appVipId != -1)
                {
                    appWeChatGetVipInfo.vipNo = normalVipCardInfo.cardCode;
                    appWeChatGetVipInfo.vipName = normalVipCardInfo.name;
                    appWeChatGetVipInfo.vipType = normalVipCardInfo.vipType;
                    appWeChatGetVipInfo.validDate = normalVipCardInfo.validTime;
                    appWeChatGetVipInfo.qrCode = normalVipCardInfo.qrCode;
                    appWeChatGetVipInfo.bookTime = normalVipCardInfo.bookTime;
                    appWeChatGetVipInfo.foundTime = normalVipCardInfo.foundTime;
                    appWeChatGetVipInfo.distributionCompany = normalVipCardInfo.distributionCompany;
                    appWeChatGetVipInfo.storeId = normalVipCardInfo.storeId;
                    appWeChatGetVipInfo.isVip = 1;
                }
                else
                {
                    AppInterfaceData.isVip = 0;
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetIsVipInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatGetVipInfo = null;
            }
            AppInterfaceData.data = appWeChatGetVipInfo;
        }

        /// <summary>
        /// 功能： 微会员会员唯一性标识整理
        /// </summary>
        public static void WeChatCheckWeChatVipInfo(out CrmAppInterface AppInterfaceData, WeChatCheckWeChatVipInfo_P submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Resolves which member a WeChat identity belongs to and returns { vipId, retUnionid
            // }. The unionid is tried first in WX_HYKHYXX, then the openid under this public
            // account through WX_UNION. When the member is found only under a unionid equal to the
            // openid, the stored identity is moved to the real unionid inside a transaction.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                int vipId = 0;
                string unionId = submitData.unionid;
                string openId = submitData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                string retUnionid = string.Empty;
                //会员检查。
                DateTime dtCurr = DbUtils.GetDbServerTime(cmd);
                // A unionid match gives the member directly, and retUnionid simply echoes the
                // request's unionid.
                if (!string.IsNullOrEmpty(unionId))
                {
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("select HYID from WX_HYKHYXX where UNIONID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        vipId = DbUtils.GetInt(dr, 0);
                        retUnionid = unionId;
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                // This fallback runs only when the unionid gave no member. WX_UNION maps PUBLICID
                // and OPENID to a unionid, which is joined to WX_HYKHYXX, and retUnionid becomes
                // whatever unionid is stored there.
                if (vipId <= 0 && !string.IsNullOrEmpty(openId))
                {
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" SELECT H.HYID,H.UNIONID FROM WX_HYKHYXX H, WX_UNION W");
                    sql.Append(" WHERE H.UNIONID = W.UNIONID ");
                    sql.Append(" AND W.PUBLICID=").Append(publicId);
                    sql.Append(" AND W.OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        vipId = DbUtils.GetInt(dr, 0);
                        retUnionid = DbUtils.GetString(dr, 1);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                // No member by either route gives apiStatus 1 with isVip 2 and no data. The
                // finally block still closes the connection.
                if (vipId <= 0)
                {
                    AppInterfaceData.info = "您还不是会员!";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 2;
                    return;
                }
                //公众号切换时候的unionid更新
                if (!string.IsNullOrEmpty(openId) && !string.IsNullOrEmpty(unionId) && !unionId.Equals(openId) && retUnionid.Equals(openId))
                {
                    DbTransaction transaction = cmd.Connection.BeginTransaction();
                    try
                    {
                        cmd.Transaction = transaction;
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // WX_UNION is updated for this public account and openid however many rows
                        // match; a zero count is not checked.
                        sql.Append(" update WX_UNION set UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                        sql.Append(" where PUBLICID=").Append(publicId);
                        sql.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                        cmd.ExecuteNonQuery();

                        // sycWX_HYKHYXX records whether the member already has a link under the
                        // new unionid. That decides between deleting the old link and renaming it,
                        // so the member is not left with two links.
                        bool sycWX_HYKHYXX = false;

                        //判断一个会员是不是能存在两个unionid 相同的情况 存在这种情况直接删除；
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" select UNIONID from WX_HYKHYXX");
                        sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                        sql.Append(" AND HYID=").Append(vipId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                        dr = cmd.ExecuteReader();

                        if (dr.Read())
                        {
                            sycWX_HYKHYXX = true;
                        }
                        dr.Close();
                        if (sycWX_HYKHYXX)
                        {
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("delete from  WX_HYKHYXX ");
                            // The delete removes the link keyed by the openid value for this
                            // member only. Links of other members are not touched.
                            sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            sql.Append(" AND HYID=").Append(vipId);
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                            cmd.ExecuteNonQuery();

                        }
                        else {
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" update WX_HYKHYXX set UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                                sql.Append(" AND HYID=").Append(vipId);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                                cmd.ExecuteNonQuery();

                        }

                        cmd.Parameters.Clear();
                        transaction.Commit();
                        retUnionid = unionId;
                       
                    }
                    catch (Exception eDb)
                    {
                        // A failure rolls back the moving statements and is rethrown as
                        // MyDbException. The outer catch then logs it without SQL text and replies
                        // with apiStatus 1.
                        transaction.Rollback();
                        throw new MyDbException(eDb.Message, true);
                    }
                }
                // isVip is 0 on this success path. Callers read membership from vipId in data,
                // which is positive here.
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.isVip = 0;
                AppInterfaceData.data = new { vipId, retUnionid };
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    if (eApp is MyDbException)
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                AppInterfaceData.data = null;
            }
        }

        /// <summary>
        /// 功能： 微会员会员唯一性标识整理
        /// </summary>
        public static void WeChatCheckWeChatVipInfoMC(out CrmAppInterface AppInterfaceData, WeChatCheckWeChatVipInfo_P submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Variant that can create the local member from an external card. The caller is first
            // looked up by openid under this public account. When that fails,
            // ICrmBLL.GetVipCardInfoByUnionid is asked for a card. A card with a positive vipId
            // and no local link is then written into several tables in one transaction. The reply
            // is { vipId, retUnionid }, as in WeChatCheckWeChatVipInfo.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetVipInfo appWeChatGetVipInfo = new WeChatGetVipInfo();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            VipCardInfo vipcardinfo = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                int vipId = 0;
                // Here the unionid comes from AppHtml5InterfaceData and only the openid from
                // submitData. retUnionid starts as that unionid.
                string unionId = AppHtml5InterfaceData.unionid;
                string openId = submitData.openid;
                int publicId = AppHtml5InterfaceData.publicid; ;
                string retUnionid = unionId;
                ICrmBLL bllBfCrmBLL = new ICrmBLL();
                bool isvipcard = false;
                // The query matches by openid and public account only. The unionid just decides
                // whether the query runs at all.
                if (!string.IsNullOrEmpty(unionId))
                {
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" SELECT H.HYID,H.UNIONID FROM WX_HYKHYXX H, WX_UNION W");
                    sql.Append(" WHERE H.UNIONID = W.UNIONID ");
                    sql.Append(" AND W.PUBLICID=").Append(publicId);
                    sql.Append(" AND W.OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        vipId = DbUtils.GetInt(dr, 0);
                        retUnionid = DbUtils.GetString(dr, 1);
                    }
                    // The lookup SQL and the id found are written to the error log on every call,
                    // as a trace of which member was matched.
                    CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:time=" + sql.ToString() + "\r\n" + vipId.ToString() + "\r\n");
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                if (vipId <= 0)
                {
                    // When no local member is found, the external card service is asked by
                    // unionid. Its message goes into appErrInfo and becomes the reply's info when
                    // the call fails or returns no card.
                    isvipcard = bllBfCrmBLL.GetVipCardInfoByUnionid(unionId, out vipcardinfo, out appErrInfo);
                    if (isvipcard && vipcardinfo != null)
                    {
                        DateTime outDateTime = DateTime.MinValue;
                        // An unreadable validDate leaves outDateTime at DateTime.MinValue, and
                        // that date is what gets stored as YXQ below.
                        DateTime.TryParse(vipcardinfo.validDate, out outDateTime);

                        if (vipcardinfo != null && vipcardinfo.vipId > 0)
                        {
                            vipId = vipcardinfo.vipId;
                            int serno = 0;
                            // Sequence numbers are drawn before the transaction starts: the
                            // WX_BINDCARDJL number always, and the HYK_GKDA number only under
                            // IsBFCRM10.
                            int serno1 = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);
                            if (CrmAppServerPlatform.Config.IsBFCRM10)
                            {
                                serno = SeqGenerator.GetSeq("CRMDB", "HYK_GKDA", 1);
                            }

                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" select a.hyid,b.unionid from HYK_HYXX a,WX_HYKHYXX b where a.hyid=b.hyid and b.unionid=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                            sql.Append(" and a.hyid=").Append(vipcardinfo.vipId);
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                            dr = cmd.ExecuteReader();
                            // An HYK_HYXX row already linked to this unionid and vipId means the
                            // member exists locally. In that case nothing is written, and the
                            // vipId from the external card is returned.
                            if (!dr.Read())
                            {
                                dr.Close();
                                DbTransaction transaction = conn.BeginTransaction();
                                try
                                {
                                    cmd.Transaction = transaction;
                                    cmd.Parameters.Clear();
                                    sql.Length = 0;
                                    // Setting UNIONID to itself turns the statement into an
                                    // existence test for the UNIONID, OPENID and PUBLICID row
                                    // while it updates MDID to the card's store. Zero rows leads
                                    // to the insert that follows.
                                    sql.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(vipcardinfo.storeid);
                                    sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                    sql.Append(" and OPENID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                                    sql.Append(" and PUBLICID=").Append(publicId);
                                    cmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                                    // The WX_UNION insert reuses the UNIONID and OPENID parameters
                                    // added for the update, because they are not cleared in
                                    // between.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        sql.Length = 0;
                                        sql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                                        sql.Append(" values (").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID")).Append(",");
                                        sql.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID")).Append(",").Append(publicId).Append(",").Append(vipcardinfo.storeid).Append(")");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        cmd.ExecuteNonQuery();
                                    }
                                    DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                                    cmd.Parameters.Clear();
                                    sql.Length = 0;
                                    // The WX_HYKHYXX link is tested with the same self-assignment.
                                    // All the inserts that follow run only when that link did not
                                    // exist; if it existed, only the WX_UNION row changes in this
                                    // transaction.
                                    sql.Append(" update WX_HYKHYXX set UNIONID=UNIONID");
                                    sql.Append(" where UNIONID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                    sql.Append(" and HYID=").Append(vipId);
                                    cmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        sql.Append("insert into WX_HYKHYXX(UNIONID,HYID)");
                                        sql.Append(" values (").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID")).Append(",").Append(vipId).Append("").Append(")");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                                        cmd.ExecuteNonQuery();
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // The HYK_HYXX row copies card type, store, card number
                                        // (into both HYK_NO and CDNR), registration date and
                                        // validity from the external card. The literal values fill
                                        // BJ_PSW with 0, DJR with the configured user id, STATUS,
                                        // FFSX and KHID with 0, and WX_CARD with 1. The referrer
                                        // mobile is empty, and GKID is added under IsBFCRM10.
                                        sql.Append(" insert into HYK_HYXX ");
                                        sql.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                                        sql.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,HY_NAME,WX_CARD,TJRSJHM");
                                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                                        {
                                            sql.Append(",GKID");
                                        }
                                        sql.Append(" ) ");
                                        sql.Append(" values");
                                        sql.Append(" (").Append(vipId).Append(",").Append(vipcardinfo.vipCardType).Append(",").Append(vipcardinfo.storeid);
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
                                            sql.Append(",").Append(serno);
                                        }
                                        sql.Append(" )");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", vipcardinfo.vipCode);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "CDNR", vipcardinfo.vipCode);
                                        // registerDate goes through Convert.ToDateTime and throws
                                        // on unreadable text. The validity uses the value parsed
                                        // earlier with TryParse, cut to its date.
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", Convert.ToDateTime(vipcardinfo.registerDate));
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", outDateTime.Date);
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "HY_NAME", vipcardinfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", "");
                                        cmd.ExecuteNonQuery();
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // The profile row goes to HYK_GKDA keyed by the new GKID
                                        // sequence under IsBFCRM10, or otherwise to HYK_GRXX keyed
                                        // by vipId. CSRQ is added to both the column list and the
                                        // values only when the external card carries a birthday.
                                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                                        {
                                            sql.Append(" insert into HYK_GKDA");
                                            sql.Append(" (GKID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH");
                                            if (vipcardinfo.birthday != null && vipcardinfo.birthday.Length > 0)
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
                                            if (vipcardinfo.birthday != null && vipcardinfo.birthday.Length > 0)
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
                                            sql.Append(" (").Append(serno);
                                        }
                                        else
                                        {
                                            sql.Append(" (").Append(vipId);
                                        }
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                                        sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJRMC", "");
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXSJ", "");
                                        sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXRMC", "");
                                        sql.Append(" ,").Append(vipcardinfo.gender);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "SFZBH", "");
                                        if (vipcardinfo.birthday != null && vipcardinfo.birthday.Length > 0)
                                        {
                                            DbUtils.SpellSqlParameter(conn, sql, ",", "CSRQ", "");
                                        }
                                        sql.Append(" )");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", serverTime);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", vipcardinfo.mobile);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 20, "SFZBH", vipcardinfo.idCardCode);
                                        if (vipcardinfo.birthday != null && vipcardinfo.birthday.Length > 0)
                                        {
                                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CSRQ", Convert.ToDateTime(vipcardinfo.birthday));
                                        }
                                        cmd.ExecuteNonQuery();
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // The binding record is written with LX 1. Its OPENID and
                                        // UNIONID parameters take AppHtml5InterfaceData's values,
                                        // while the WX_UNION row above used submitData.openid.
                                        sql.Append(" insert into WX_BINDCARDJL");
                                        sql.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID)");
                                        sql.Append(" values");
                                        sql.Append(" (").Append(serno1);
                                        sql.Append(" ,").Append(vipId);
                                        sql.Append(" ,").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                                        sql.Append(" ,").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                                        sql.Append(" ,").Append(vipcardinfo.vipCardType);
                                        sql.Append(" ,1");
                                        sql.Append(" ,").Append(DbUtils.SpellSqlParameter(conn, "SJHM"));
                                        sql.Append(" ,").Append(vipcardinfo.storeid);
                                        DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                                        sql.Append(" ,").Append(publicId);
                                        sql.Append(" )");
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", AppHtml5InterfaceData.unionid);
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", vipcardinfo.mobile);
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                        cmd.ExecuteNonQuery();

                                        WeChatMemberCardInfo appWeChatMemberCardInfo = new WeChatMemberCardInfo();
                                        appWeChatMemberCardInfo.vipId = vipId;
                                        appWeChatMemberCardInfo.vipType = vipcardinfo.vipCardType;
                                        appWeChatMemberCardInfo.cardCode = vipcardinfo.vipCode;
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // WX_CHOICEHYK is pointed at the new member, updated or
                                        // inserted as in WeChatSubmitFirstBoundCard, so the new
                                        // card becomes the one the caller sees selected.
                                        sql.Append(" update WX_CHOICEHYK set HYID=").Append(vipId);
                                        sql.Append(" where UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                                        if (cmd.ExecuteNonQuery() == 0)
                                        {
                                            sql.Length = 0;
                                            sql.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                                            sql.Append("values(").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                                            sql.Append(",").Append(vipId);
                                            sql.Append(")");
                                            cmd.CommandText = sql.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    transaction.Commit();
                                }
                                catch (Exception eDb)
                                {
                                    {
                                        // An exception during the writes sets apiStatus 1 with the
                                        // fixed message and logs the trace. The return here skips
                                        // the success reply.
                                        appErrInfo = "微信服务处理出错";
                                        AppInterfaceData.apiStatus = 1;
                                        AppInterfaceData.info = appErrInfo;
                                        if (eDb is MyDbException)
                                        {
                                            appErrTrace = appErrInfo + " " + eDb.Message;
                                        }
                                        else
                                        {
                                            appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                                        }
                                        CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The external service answered but gave no positive vipId. This is
                            // treated as not a member, with isVip 2.
                            AppInterfaceData.info = "您还不是会员!";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.isVip = 2;
                            return;
                        }
                    }
                    else
                    {
                        // The external lookup failed or returned no card. Its message becomes info
                        // with apiStatus 1.
                        AppInterfaceData.info = appErrInfo;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.isVip = 0;
                // A second trace line records the unionid and member id being returned.
                CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:timeq121=" + retUnionid + "\r\n" + vipId.ToString() + "\r\n");
                AppInterfaceData.data = new { vipId, retUnionid };
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    if (eApp is MyDbException)
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCheckWeChatVipInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                AppInterfaceData.data = null;
            }
        }

        /// <summary>
        /// 功能：微信公众号中获取未绑卡用户信息
        /// </summary>
        public static void WeChatGetFansInfo(out CrmAppInterface AppInterfaceData, WeChatGetFansInfoamtionCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns a fan's point total and the number of that fan's coupons still valid today,
            // using the fansCode in the request. No member lookup is made.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatFansInfoamtion appWeChatFansInfoamtion = new WeChatFansInfoamtion();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetFansInfo:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                string appFanscode = condition.fansCode;
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                sql.Length = 0;
                // The sum is an aggregate without grouping, so exactly one row comes back. It
                // holds no value when the fan has no point records.
                sql.Append(" select sum(WCLJF) from HYK_XFCJ_JFJL_FHY");
                sql.Append(" where FANSCODE=").Append(DbUtils.SpellSqlParameter(conn, "FANSCODE"));
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                cmd.Parameters.Clear();
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "FANSCODE", appFanscode);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    appWeChatFansInfoamtion.cent = DbUtils.GetDouble(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append(" select count(*) from HYK_XFCJ_YHQJL_FHY");
                sql.Append(" where FANSCODE=").Append(DbUtils.SpellSqlParameter(conn, "FANSCODE"));
                // Coupons count only when JSRQ is on or after today's database date.
                sql.Append(" and JSRQ>=");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "FANSCODE", appFanscode);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    appWeChatFansInfoamtion.couponCount = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetFansInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatFansInfoamtion = null;
            }
            AppInterfaceData.data = appWeChatFansInfoamtion;
        }

        /// <summary>
        /// 功能：会员领取微信卡券后返回的codeKey值包存入
        /// </summary>
        public static void WeChatSubmitWeChatBindCode(out CrmAppInterface AppInterfaceData, WechatActivateCode submitData)
        {
            // Stores a WeChat card code against a member in WX_MEMBERCARD. When the code is new,
            // it inserts the hyid, the appid from the appId setting, the card number, card_id,
            // card type and the database time. No member lookup is made.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            string appData = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); // 格林威治时间
            string appid = System.Configuration.ConfigurationManager.AppSettings["appId"];   // 应用ID

            DateTime dtServer = DateTime.Now;

            // This method connects with the CRMDB_0 key, unlike the CRMDB key the other methods
            // use.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitWeChatBindCode:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                DbTransaction transaction = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = transaction;
                    cmd.Parameters.Clear();

                    sql.Length = 0;
                    // code is set to its own value, so an existing row is left unchanged and the
                    // affected count only shows whether the code is known. A known code skips the
                    // insert and still reports success.
                    sql.Append(" update WX_MEMBERCARD set code=").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                    sql.Append(" where CODE=").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "CODE", submitData.code);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sql.Length = 0;
                        sql.Append("insert into WX_MEMBERCARD(CODE,HYID,APPID,HYKNO,CARDID,HYKTYPE,INDATE)");
                        sql.Append("values(").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                        sql.Append(",").Append(submitData.hyid);
                        sql.Append(",").Append(DbUtils.SpellSqlParameter(conn, "APPID"));
                        sql.Append(",").Append(DbUtils.SpellSqlParameter(conn, "HYKNO"));
                        sql.Append(",").Append(DbUtils.SpellSqlParameter(conn, "CARDID"));
                        sql.Append(",").Append(submitData.hyktype);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "INDATE", "");
                        sql.Append(")");
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // The CODE parameter from the update stays on the command and serves the
                        // insert. Only the new values are added here.
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "APPID", appid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "HYKNO", submitData.hykno);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "CARDID", submitData.card_id);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "INDATE", serverTime);
                        cmd.ExecuteNonQuery();
                    }
                    if (appErrInfo.Length > 0) //出错处理
                    {
                        transaction.Rollback();

                        appErrInfo = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitWeChatBindCode:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                    transaction.Commit();
                    appData = "激活成功";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = appData;
                }
                catch (Exception eSql)
                {
                    transaction.Rollback();
                    {
                        if (eSql is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitWeChatBindCode:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitWeChatBindCode:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：会员提交一个FORMID，用于模板消息的发送
        /// </summary>
        public static void WeChatSubmitFormID(out CrmAppInterface AppInterfaceData, WechatFormID submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Saves one form id for the caller's openid in WX_APPFORMID with STATUS 1 and an
            // expiry seven days after the database time. Worked example: database time T gives a
            // YXQ of T plus 7 days, keeping the time of day.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            string appData = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间

            DateTime dtServer = DateTime.Now;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitFormID:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                DbTransaction transaction = conn.BeginTransaction();
                try //服务接口异常
                {
                    sql.Length = 0;
                    sql.Append("insert into WX_APPFORMID(OPENID,FORMID,STATUS,YXQ)");
                    sql.Append("values(").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                    sql.Append(",").Append(DbUtils.SpellSqlParameter(conn, "FORMID"));
                    sql.Append(",1");
                    DbUtils.SpellSqlParameter(conn, sql, ",", "YXQ", "");
                    sql.Append(")");
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.Parameters.Clear();
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid);
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "FORMID", submitData.formid);
                    // The expiry uses the database time read before the insert, not the web server
                    // clock.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", serverTime.AddDays(7));
                    cmd.ExecuteNonQuery();
                    if (appErrInfo.Length > 0) //出错处理
                    {
                        transaction.Rollback();

                        appErrInfo = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitFormID:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                    transaction.Commit();
                    appData = "记录成功";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = appData;
                }
                catch (Exception eSql)
                {
                    transaction.Rollback();
                    {
                        if (eSql is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitFormID:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatSubmitWeChatBindCode:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：获取图片存放路径
        /// </summary>
        public static void WeChatGetPath(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, int interfaceType)
        {
            // After the caller resolves as a member, returns the member id and three image
            // locations from CrmAppServerPlatform.ImageConfig. No table is read beyond the member
            // lookup.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatGetPath appWeChatGetPath = new WeChatGetPath();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                // An open failure is rethrown as MyDbException here, as in the card-info methods,
                // instead of being reported in the reply.
                throw new MyDbException(eDb.Message, true);
            }
            try
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                appWeChatGetPath.HYID = normalVipCardInfo.vipId;
                appWeChatGetPath.sIP_PUB = CrmAppServerPlatform.ImageConfig.BaseUrl_Wide; //参数表中取；图片对外
                appWeChatGetPath.sDIR = CrmAppServerPlatform.ImageConfig.BaseDir_Local; //参数表中取；图片物理磁盘存放路经
                appWeChatGetPath.sIP_NET = CrmAppServerPlatform.ImageConfig.BaseUrl_Local; //参数表中取；图片对内         
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    if (eApp is MyDbException)
                    {
                        appErrTrace = appErrInfo + "\r\n" + eApp.ToString();
                    }
                    else
                    {
                        appErrTrace = appErrInfo + "\r\n" + eApp.ToString() + "\r\n" + cmd.CommandText;
                    }
                    Log_Error.Error("服务接口异常", "WeChatGetPath", new Object[] { AppHtml5InterfaceData.unionid, appErrInfo, eApp.ToString(), cmd.CommandText });
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatGetPath = null;
            }
            AppInterfaceData.data = appWeChatGetPath;
        }

        /// <summary>
        /// 功能：获取补送活动
        /// </summary>
        public static void WeChatGetSupplyVipMemberAddCent(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Finds the profile-completion points rule valid today and lists its per-field items.
            // The rule is the WX_WSXXGZDYD row with KSRQ on or before today and JSRQ on or after
            // it; with several matches the highest JLBH wins because of the descending order. Its
            // WX_ZSJFGZ rows give, per LXID, the points (ZSJF) and the update limit (XGCS) that
            // WeChatUpdateMemberInfo2 enforces.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            WeChatGetVipsendCent appWeChatGetVipsendCent = new WeChatGetVipsendCent();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    CrmPubUtils.WriteErrorLog("WeChatGetSupplyVipMemberAddCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                DateTime date = DbUtils.GetDbServerTime(cmd);
                cmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("SELECT JLBH,KSRQ,JSRQ,GZJS,STATUS FROM WX_WSXXGZDYD WHERE ");
                // RQ1 and RQ2 carry the same database date, so the test reads KSRQ at or before
                // today and JSRQ at or after today.
                sql.Append("   KSRQ <= ").Append(DbUtils.SpellSqlParameter(conn, "RQ1"));
                sql.Append(" and  JSRQ >= ").Append(DbUtils.SpellSqlParameter(conn, "RQ2"));
                sql.Append(" order by JLBH desc ");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ1", date.Date);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ2", date.Date);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    appWeChatGetVipsendCent.jlbh = DbUtils.GetInt(dr, 0);
                    appWeChatGetVipsendCent.gzjs = DbUtils.GetString(dr, 3);
                }
                dr.Close();
                // The item list is built only when a rule matched. Its JLBH is what the page later
                // sends back as jlbh to WeChatUpdateMemberInfo2.
                if (appWeChatGetVipsendCent.jlbh > 0)
                {
                    appWeChatGetVipsendCent.SupplyCentList = new List<WeChatSupplyCent>();
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("SELECT LXID,ZSJF,XGCS FROM WX_ZSJFGZ WHERE JLBH=").Append(appWeChatGetVipsendCent.jlbh);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatSupplyCent wechatsupplycent = new WeChatSupplyCent();
                        wechatsupplycent.TypeId = DbUtils.GetInt(dr, 0);
                        wechatsupplycent.SupplyCent = DbUtils.GetDouble(dr, 1);
                        wechatsupplycent.UpdateNum = DbUtils.GetInt(dr, 2);
                        appWeChatGetVipsendCent.SupplyCentList.Add(wechatsupplycent);
                    }
                    dr.Close();
                }
                else
                {
                    // No active rule is still treated as a success: apiStatus 0 with an
                    // explanatory info text.
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.info = "没有活动";
                    AppInterfaceData.data = null;
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    CrmPubUtils.WriteErrorLog("WeChatGetSupplyVipMemberAddCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            AppInterfaceData.data = appWeChatGetVipsendCent;
        }

        /// <summary>
        /// 功能：补填信息
        /// </summary>
        public static void WeChatUpdateMemberInfo2(out CrmAppInterface AppInterfaceData, WeChatUpdateMemberInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Applies a profile-completion form item by item and grants points per field under
            // rule submitData.jlbh. Each updateList entry names a field by lxid: 1 gender, 2
            // birthday, 3 ID number, 4 JHRQ, 5 HZSRRQ, 6 car number, 7 address, 8 email, 9
            // education id, 10 income id, 11 nickname. The method checks rewards and limits, sends
            // the change to ICrmBLL.SubmitUpdateVipCard, then in one transaction updates local
            // tables, logs each field in WX_HYXXGXJL and grants points.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            string appResult = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间

            DateTime dtServer = DateTime.Now;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                //已赠送过积分的项目
                bool giftGender = true;
                bool giftBirthday = true;
                bool giftIdNumber = true;
                bool giftWedday = true;
                bool giftChildday = true;
                bool giftCph = true;
                bool giftAddr = true;
                bool giftEmail = true;
                bool giftSchool = true;
                bool giftIncome = true;
                bool giftNickName = true;
                //可更新的项目
                bool isGender = true;
                bool isBirthday = true;
                bool isidnumber = true;
                bool isWedday = true;
                bool isChildday = true;
                bool iscph = true;
                bool isaddr = true;
                bool isemail = true;
                bool isschool = true;
                bool isincome = true;
                bool isCurNickName = true;

                // dtCurr is read once and stamps GXSJ and every WX_HYXXGXJL row of this request,
                // so all its records share one time.
                DateTime dtCurr = DbUtils.GetDbServerTime(cmd);
                List<WeChatSupplyCent> Lweeksuppycents = new List<WeChatSupplyCent>();
                //附加规则重复性判断
                cmd.Parameters.Clear();
                sql.Length = 0;
                // The rule items are loaded once so each entry's xgcs can be replaced by the
                // rule's XGCS for its lxid. An entry whose lxid has no rule item keeps the xgcs
                // sent by the client.
                sql.Append("SELECT LXID,ZSJF,XGCS FROM WX_ZSJFGZ WHERE JLBH=").Append(submitData.jlbh);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    WeChatSupplyCent wechatsupplycent = new WeChatSupplyCent();
                    wechatsupplycent.TypeId = DbUtils.GetInt(dr, 0);
                    wechatsupplycent.SupplyCent = DbUtils.GetDouble(dr, 1);
                    wechatsupplycent.UpdateNum = DbUtils.GetInt(dr, 2);
                    Lweeksuppycents.Add(wechatsupplycent);
                }
                dr.Close();

                for (int i = 0; i < Lweeksuppycents.Count; i++)
                {
                    for (int j = 0; j < submitData.updateList.Count; j++)
                    {
                        // The first entry with a matching lxid takes the limit. If the form sent
                        // the same lxid twice, the later duplicate keeps its own xgcs.
                        if (Lweeksuppycents[i].TypeId == submitData.updateList[j].lxid)
                        {
                            submitData.updateList[j].xgcs = Lweeksuppycents[i].UpdateNum;
                            break;
                        }
                    }
                }

                if (submitData.updateList.Count > 0)
                {
                    for (int i = 0; i < submitData.updateList.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // Counts earlier records with positive JF for this member, field and rule.
                        // Any such group row means the field was already rewarded; the count
                        // itself is not used.
                        sql.Append(" select count(*) , GZID ,LXID  from WX_HYXXGXJL WHERE");
                        sql.Append(" HYID=").Append(normalVipCardInfo.vipId);
                        sql.Append(" and LXID=").Append(submitData.updateList[i].lxid);
                        sql.Append(" and GZID=").Append(submitData.jlbh);
                        sql.Append(" and JF>0");
                        sql.Append(" group by GZID ,LXID");

                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            int conut = DbUtils.GetInt(dr, 0);

                            // Each lxid from 1 to 11 clears its own gift flag. An lxid outside
                            // that range matches none and has no effect.
                            if (submitData.updateList[i].lxid == 1)
                            {
                                giftGender = false;
                            }
                            if (submitData.updateList[i].lxid == 2)
                                giftBirthday = false;
                            if (submitData.updateList[i].lxid == 3)
                                giftIdNumber = false;
                            if (submitData.updateList[i].lxid == 4)
                                giftWedday = false;
                            if (submitData.updateList[i].lxid == 5)
                                giftChildday = false;
                            if (submitData.updateList[i].lxid == 6)
                                giftCph = false;
                            if (submitData.updateList[i].lxid == 7)
                                giftAddr = false;
                            if (submitData.updateList[i].lxid == 8)
                                giftEmail = false;
                            if (submitData.updateList[i].lxid == 9)
                                giftSchool = false;
                            if (submitData.updateList[i].lxid == 10)
                                giftIncome = false;
                            if (submitData.updateList[i].lxid == 11)
                                giftNickName = false;
                        }
                        dr.Close();
                    }

                    for (int i = 0; i < submitData.updateList.Count; i++)
                    {
                        if (submitData.updateList[i].value != null && submitData.updateList[i].value.Length > 0)
                        {
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            // Counts all earlier records for this member, field and rule, and
                            // returns a row only when the count has reached xgcs. Worked example:
                            // with xgcs 2, two earlier records return a row and the field is
                            // refused, while one record returns nothing and the update goes ahead.
                            // With no records the GROUP BY yields no group, so a first update is
                            // never refused, even when xgcs is 0.
                            sql.Append(" select count(*) , GZID ,LXID  from WX_HYXXGXJL WHERE");
                            sql.Append(" HYID=").Append(normalVipCardInfo.vipId);
                            sql.Append(" and LXID=").Append(submitData.updateList[i].lxid);
                            sql.Append(" and GZID=").Append(submitData.jlbh);
                            sql.Append(" group by GZID ,LXID");
                            sql.Append(" having count(*)>=").Append(submitData.updateList[i].xgcs);

                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                int conut = DbUtils.GetInt(dr, 0);

                                if (submitData.updateList[i].lxid == 1 && submitData.updateList[i].value.Length > 0)
                                {
                                    isGender = false;
                                    appErrInfo = "您的性别已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 2 && submitData.updateList[i].value.Length > 0)
                                {
                                    isBirthday = false;
                                    appErrInfo = "您的生日已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 3 && submitData.updateList[i].value.Length > 0)
                                {
                                    isidnumber = false;
                                    appErrInfo = "您的身份证已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 4 && submitData.updateList[i].value.Length > 0)
                                {
                                    isWedday = false;
                                    appErrInfo = "您的结婚日期已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 5 && submitData.updateList[i].value.Length > 0)
                                {
                                    isChildday = false;
                                    appErrInfo = "您孩子生日已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 6 && submitData.updateList[i].value.Length > 0)
                                {
                                    iscph = false;
                                    appErrInfo = "您的车牌号已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 7 && submitData.updateList[i].value.Length > 0)
                                {
                                    isaddr = false;
                                    appErrInfo = "您的地址已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 8 && submitData.updateList[i].value.Length > 0)
                                {
                                    isemail = false;
                                    appErrInfo = "您的邮箱已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 9 && submitData.updateList[i].value.Length > 0)
                                {
                                    isschool = false;
                                    appErrInfo = "您的学历已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 10 && submitData.updateList[i].value.Length > 0)
                                {
                                    isincome = false;
                                    appErrInfo = "您的收入已达到更新次数";
                                }
                                if (submitData.updateList[i].lxid == 11 && submitData.updateList[i].value.Length > 0)
                                {
                                    isCurNickName = false;
                                    appErrInfo = "您的收入已达到更新次数";
                                }
                            }
                            dr.Close();
                        }
                        else
                        {
                            // An empty value removes the field from this request's update, and its
                            // gift flag is left as it was.
                            if (submitData.updateList[i].lxid == 1)
                            {
                                isGender = false;
                            }
                            if (submitData.updateList[i].lxid == 2)
                                isBirthday = false;
                            if (submitData.updateList[i].lxid == 3)
                                isidnumber = false;
                            if (submitData.updateList[i].lxid == 4)
                                isWedday = false;
                            if (submitData.updateList[i].lxid == 5)
                                isChildday = false;
                            if (submitData.updateList[i].lxid == 6)
                                iscph = false;
                            if (submitData.updateList[i].lxid == 7)
                                isaddr = false;
                            if (submitData.updateList[i].lxid == 8)
                                isemail = false;
                            if (submitData.updateList[i].lxid == 9)
                                isschool = false;
                            if (submitData.updateList[i].lxid == 10)
                                isincome = false;
                            if (submitData.updateList[i].lxid == 11)
                                isCurNickName = false;

                        }

                        // The first field that hits its limit ends the request with its message.
                        // Nothing has been written at this point, so no rollback is needed.
                        if (appErrInfo.Length > 0) //出错处理
                        {

                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            return;
                        }
                    }
                }

                string recevieperson = string.Empty;
                string birthday = string.Empty;
                string wedday = string.Empty;
                int retstatus = 0;
                int educateId = 0;
                // incomeId starts at -1 and educateId at 0. Both are written only when positive,
                // so an empty or non-positive value leaves the stored id unchanged.
                int incomeId = -1;
                string email = string.Empty;
                string carNumber = string.Empty;
                string addr = string.Empty;
                string infoIds = string.Empty;
                string nickName = string.Empty;
                ICrmBLL iCrmBLL = new ICrmBLL();
                bool boolResult = false;
                UpdateVipCard_P iCrmBLL_UpdateVipCard_P = new UpdateVipCard_P();
                // straps holds the gender to write, with -1 meaning none. Only 0 and 1 reach the
                // SEX column later.
                int straps = -1;
                string hetweday = string.Empty;
                int revealId = normalVipCardInfo.vipId;
                // oldunionid selects the linked profiles in the update and is stored on every
                // WX_HYXXGXJL row of this request.
                string oldunionid = AppHtml5InterfaceData.unionid;

                if (submitData.updateList.Count > 0)
                {
                    for (int i = 0; i < submitData.updateList.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // The points for each field are read from WX_ZSJFGZ by rule and lxid. An
                        // entry with no rule row keeps the zsjf the client sent.
                        sql.Append(" select ZSJF FROM WX_ZSJFGZ WHERE JLBH=").Append(submitData.jlbh);
                        sql.Append(" and LXID=").Append(submitData.updateList[i].lxid);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            submitData.updateList[i].zsjf = DbUtils.GetDouble(dr, 0);
                        }
                        dr.Close();
                    }
                }

                if (submitData.updateList.Count > 0)
                {
                    for (int i = 0; i < submitData.updateList.Count; i++)
                    {

                        // The ID-number branch runs only when points are still due and the limit
                        // allows it. It rejects a number already on any active card. For numbers
                        // longer than 17 characters it also derives gender and birthday from the
                        // number.
                        if (submitData.updateList[i].lxid == 3 && giftIdNumber && isidnumber)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                bool isrepeat = false;
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID ");
                                sql.Append("  and A.STATUS>=0 ");
                                DbUtils.SpellSqlParameter(conn, sql, " and B.SFZBH=", " SFZBH", "");
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 40, "SFZBH", submitData.updateList[i].value);
                                dr = cmd.ExecuteReader();
                                // Any matching active row rejects the number, including a row for
                                // the caller's own card.
                                if (dr.Read())
                                {
                                    isrepeat = true;
                                }
                                dr.Close();

                                if (isrepeat)
                                {
                                    appErrInfo = "身份证号已被使用！";
                                    AppInterfaceData.info = appErrInfo;
                                    AppInterfaceData.apiStatus = 1;
                                    return;
                                }

                                #region 根据身份证判断性别

                                // Gender comes from the 17th character, even giving 1 and odd
                                // giving 0. The birthday comes from characters 7 to 14, rewritten
                                // as year, month and day separated by hyphens. Worked example:
                                // eight digits YYYYMMDD in that span become YYYY-MM-DD. A
                                // non-digit in position 17 makes Int32.Parse throw, which fails
                                // the request.
                                if (submitData.updateList[i].value.Length > 17 && isidnumber)
                                {
                                    string st = submitData.updateList[i].value.Substring(16, 1);
                                    if (Int32.Parse(st) % 2 == 0)
                                    {
                                        //女
                                        straps = 1;
                                    }
                                    else
                                    {
                                        //男
                                        straps = 0;
                                    }

                                    birthday = submitData.updateList[i].value.Substring(6, 4) + "-" + submitData.updateList[i].value.Substring(10, 2) + "-" + submitData.updateList[i].value.Substring(12, 2);
                                }

                                #endregion
                            }
                        }

                        // vipId, vipName and mobile of the request object are reset on every pass.
                        // The other fields build up across entries, so one SubmitUpdateVipCard
                        // call carries the whole form.
                        iCrmBLL_UpdateVipCard_P.vipId = revealId;
                        iCrmBLL_UpdateVipCard_P.vipName = string.Empty;
                        iCrmBLL_UpdateVipCard_P.mobile = string.Empty;
                        // When the ID number is accepted, it also carries straps and birthday.
                        // These are still -1 and empty if the number has 17 or fewer characters or
                        // the branch above did not run.
                        if (submitData.updateList[i].lxid == 3 && isidnumber)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                iCrmBLL_UpdateVipCard_P.idcard_code = submitData.updateList[i].value;
                                iCrmBLL_UpdateVipCard_P.gender = straps;
                                iCrmBLL_UpdateVipCard_P.birthday = birthday;
                                recevieperson = submitData.updateList[i].value;
                            }
                        }
                        // Form gender and birthday are used only while no ID number has been set,
                        // so order in updateList matters. Example: with the ID entry first, a
                        // later gender entry is ignored. With the gender entry first, it is
                        // applied, and the following ID entry then sets gender again from straps.
                        if (submitData.updateList[i].lxid == 1 && isGender)
                        {
                            if (string.IsNullOrEmpty(iCrmBLL_UpdateVipCard_P.idcard_code))
                            {
                                if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                                {
                                    iCrmBLL_UpdateVipCard_P.gender = Convert.ToInt32(submitData.updateList[i].value);
                                    straps = Convert.ToInt32(submitData.updateList[i].value);
                                }
                            }
                        }
                        if (submitData.updateList[i].lxid == 2 && isBirthday)
                        {
                            if (string.IsNullOrEmpty(iCrmBLL_UpdateVipCard_P.idcard_code))
                            {
                                if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                                {
                                    iCrmBLL_UpdateVipCard_P.birthday = submitData.updateList[i].value;
                                    birthday = submitData.updateList[i].value;
                                }
                            }
                        }

                        // lxid 4 fills hetweday, which is written to JHRQ. lxid 5 fills the
                        // variable named wedday, which is written to HZSRRQ.
                        if (submitData.updateList[i].lxid == 4 && isWedday)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                hetweday = submitData.updateList[i].value;
                            }
                        }
                        if (submitData.updateList[i].lxid == 5 && isChildday)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                wedday = submitData.updateList[i].value;
                            }
                        }

                        if (submitData.updateList[i].lxid == 6 && iscph)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                iCrmBLL_UpdateVipCard_P.cph = submitData.updateList[i].value;
                                carNumber = submitData.updateList[i].value;
                            }
                        }
                        if (submitData.updateList[i].lxid == 7 && isaddr)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                iCrmBLL_UpdateVipCard_P.address = submitData.updateList[i].value;
                                addr = submitData.updateList[i].value;
                            }
                        }
                        if (submitData.updateList[i].lxid == 8 && isemail)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                email = submitData.updateList[i].value;
                            }
                        }
                        if (submitData.updateList[i].lxid == 9 && isschool)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                // Education and income values must be integer text.
                                // Convert.ToInt32 throws otherwise, and the generic catch fails
                                // the request before anything is written.
                                educateId = Convert.ToInt32(submitData.updateList[i].value);
                            }
                        }
                        if (submitData.updateList[i].lxid == 10 && isincome)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                incomeId = Convert.ToInt32(submitData.updateList[i].value);
                            }
                        }
                        if (submitData.updateList[i].lxid == 11 && isCurNickName)
                        {
                            if (!string.IsNullOrEmpty(submitData.updateList[i].value))
                            {
                                nickName = submitData.updateList[i].value;
                            }
                        }
                    }
                    // One remote update covers the whole form. A false return leaves its message
                    // in appErrInfo, and the closing check reports it with no local write.
                    boolResult = iCrmBLL.SubmitUpdateVipCard(iCrmBLL_UpdateVipCard_P, out appErrInfo);
                }
                else
                {
                    appErrInfo = "修改信息不能为空";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    return;
                }
                if (boolResult)
                {
                    DbTransaction transaction = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = transaction;
                        // A nickname changes HY_NAME on the member's own HYK_HYXX row by HYID. The
                        // profile update below goes through the unionid links instead.
                        if (!string.IsNullOrEmpty(nickName))
                        {
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append("update HYK_HYXX SET ");
                            DbUtils.SpellSqlParameter(conn, sql, "", "HY_NAME", "=");
                            sql.Append(" where HYID=").Append(revealId);
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "HY_NAME", nickName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            cmd.ExecuteNonQuery();
                        }
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sql.Append(" update HYK_GKDA set");
                        }
                        else
                        {
                            sql.Append(" update HYK_GRXX set");
                        }
                        // Same pairing rule as WeChatUpdateMemberInfo: every conditional
                        // placeholder appended here has a matching conditional parameter further
                        // down under the same test.
                        sql.Append(" GXR=").Append(CrmAppServerPlatform.Config.userid);
                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXSJ", "=");
                        DbUtils.SpellSqlParameter(conn, sql, ",", "GXRMC", "=");
                        if (!string.IsNullOrEmpty(recevieperson)) DbUtils.SpellSqlParameter(conn, sql, ",", "SFZBH", "=");
                        if (straps == 0 || straps == 1)
                        {
                            sql.Append(" ,SEX=").Append(straps);
                        }
                        if (!string.IsNullOrEmpty(birthday))
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "CSRQ", "=");
                        }
                        if (addr != null && addr.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "TXDZ", "=");
                        }
                        if (email != null && email.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "E_MAIL", "=");

                        if (hetweday != null && hetweday.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "JHRQ", "=");
                        if (wedday != null && wedday.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "HZSRRQ", "=");
                        if (carNumber != null && carNumber.Length > 0) DbUtils.SpellSqlParameter(conn, sql, ",", "CPH", "=");
                        if (educateId > 0) sql.Append(" ,XLID=").Append(educateId);
                        // Mobile, methods and infos come from top-level submitData fields, not
                        // from updateList. They are written without limits and earn no points.
                        if (submitData.mobile != null && submitData.mobile.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "=");
                        }
                        if (incomeId > 0) sql.Append(" ,JTSRID=").Append(incomeId);
                        if (submitData.methods != null && submitData.methods.Count > 0)
                        {
                            for (int i = 0; i < submitData.methods.Count; i++)
                            {
                                infoIds = infoIds + ";" + submitData.methods[i].methodId.ToString();
                            }
                            if (infoIds != "")
                            {
                                infoIds = infoIds.Substring(1, infoIds.Length - 1).Trim();
                                sql.Append(" ,XXFS='").Append(infoIds).Append("'");
                            }
                        }
                        if (submitData.infos != null && submitData.infos.Count > 0)
                        {
                            string infoId = string.Empty;
                            for (int i = 0; i < submitData.infos.Count; i++)
                            {
                                infoId = infoId + ";" + submitData.infos[i].wantId.ToString();
                            }
                            if (infoId != "")
                            {
                                infoId = infoId.Substring(1, infoId.Length - 1).Trim();
                                sql.Append(" ,CXXX='").Append(infoId).Append("'");
                            }
                        }
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sql.Append(" where GKID in (SELECT H.GKID FROM HYK_HYXX H, WX_HYKHYXX W WHERE H.HYID = W.HYID AND W.UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        }
                        else
                        {
                            sql.Append(" where HYID in (select HYID from WX_HYKHYXX where UNIONID=").Append(DbUtils.SpellSqlParameter(conn, "UNIONID")).Append(")");
                        }
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // The parameters follow the same conditions as the placeholders above, in
                        // any order, since each is added by name.
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", dtCurr);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (!string.IsNullOrEmpty(recevieperson))
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "SFZBH", recevieperson, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (!string.IsNullOrEmpty(birthday))
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CSRQ", Convert.ToDateTime(birthday));
                        }
                        if (addr != null && addr.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "TXDZ", addr, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (email != null && email.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "E_MAIL", email, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (hetweday != null && hetweday.Length > 0)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JHRQ", Convert.ToDateTime(hetweday));
                        }
                        if (wedday != null && wedday.Length > 0)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "HZSRRQ", Convert.ToDateTime(wedday));
                        }
                        if (carNumber != null && carNumber.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "CPH", carNumber, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (submitData.mobile != null && submitData.mobile.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", submitData.mobile);
                        }
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", oldunionid);
                        // The change log and point grants run only when the profile update touched
                        // at least one row. Zero rows sets the error that also rolls back the
                        // nickname change.
                        if (cmd.ExecuteNonQuery() == 0) appErrInfo = "会员资料更新失败！";
                        else
                        {

                            for (int i = 0; i < submitData.updateList.Count; i++)
                            {
                                // A WX_HYXXGXJL row is written for each entry whose field ended up
                                // set in this request. Entries whose field stayed unset leave no
                                // record and so do not count toward XGCS next time.
                                if ((submitData.updateList[i].lxid == 3 && (!string.IsNullOrEmpty(recevieperson)))
                                    || (submitData.updateList[i].lxid == 1 && straps >= 0)
                                    || (submitData.updateList[i].lxid == 2 && !string.IsNullOrEmpty(birthday))
                                    || (submitData.updateList[i].lxid == 4 && !string.IsNullOrEmpty(hetweday))
                                    || (submitData.updateList[i].lxid == 5 && !string.IsNullOrEmpty(wedday))
                                    || (submitData.updateList[i].lxid == 6 && !string.IsNullOrEmpty(carNumber))
                                    || (submitData.updateList[i].lxid == 7 && !string.IsNullOrEmpty(addr))
                                    || (submitData.updateList[i].lxid == 8 && !string.IsNullOrEmpty(email))
                                    || (submitData.updateList[i].lxid == 9 && educateId > 0)
                                    || (submitData.updateList[i].lxid == 10 && incomeId > 0)
                                    || (submitData.updateList[i].lxid == 11 && !string.IsNullOrEmpty(nickName))
                                    )
                                {
                                    // JLBH comes from SeqGenerator and is reused as the bill id of
                                    // the point grant, tying the log row to the grant.
                                    int serno = SeqGenerator.GetSeq("CRMDB", "WX_HYXXGXJL", 1);
                                    cmd.Parameters.Clear();
                                    sql.Length = 0;
                                    sql.Append(" insert into WX_HYXXGXJL(JLBH,HYID,UNIONID,GZID,LXID,SCXGSJ,JF)");
                                    sql.Append(" VALUES(").Append(serno);
                                    sql.Append(" ,").Append(normalVipCardInfo.vipId);
                                    sql.Append(" ,").Append(DbUtils.SpellSqlParameter(conn, "UNIONID"));
                                    sql.Append(" ,").Append(submitData.jlbh);
                                    sql.Append(",").Append(submitData.updateList[i].lxid);
                                    DbUtils.SpellSqlParameter(conn, sql, ",", "SCXGSJ", "");
                                    // JF holds the rule's points when the field has not been
                                    // rewarded before under this rule, and 0 otherwise. The reward
                                    // check at the top looks only at rows with positive JF, so
                                    // later updates of a rewarded field add rows with JF 0.
                                    if (((submitData.updateList[i].lxid == 3 && giftIdNumber)
                                        || (submitData.updateList[i].lxid == 1 && giftGender)
                                        || (submitData.updateList[i].lxid == 2 && giftBirthday)
                                        || (submitData.updateList[i].lxid == 4 && giftWedday)
                                        || (submitData.updateList[i].lxid == 5 && giftChildday)
                                        || (submitData.updateList[i].lxid == 7 && giftAddr)
                                        || (submitData.updateList[i].lxid == 9 && giftSchool)
                                        || (submitData.updateList[i].lxid == 8 && giftEmail)
                                        || (submitData.updateList[i].lxid == 10 && giftIncome)
                                        || (submitData.updateList[i].lxid == 6 && giftCph)
                                        || (submitData.updateList[i].lxid == 11 && giftNickName)))
                                        sql.Append(",").Append(submitData.updateList[i].zsjf);
                                    else
                                        sql.Append(",0");
                                    sql.Append(")");
                                    cmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", oldunionid);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "SCXGSJ", dtCurr);
                                    // The store lookup and grant follow only when exactly one log
                                    // row was inserted.
                                    if (cmd.ExecuteNonQuery() == 1)
                                    {
                                        int storeId = 0;
                                        string storecode = string.Empty;
                                        cmd.Parameters.Clear();
                                        sql.Length = 0;
                                        // The store id and code come from the member's HYK_HYXX
                                        // store joined to WX_MDDY. With no match they stay 0 and
                                        // empty and are still passed to the grant.
                                        sql.Append(" select A.MDID,B.MDDM FROM HYK_HYXX A ,WX_MDDY B WHERE A.MDID=B.MDID AND A.HYID=").Append(revealId);
                                        cmd.CommandText = sql.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        dr = cmd.ExecuteReader();
                                        if (dr.Read())
                                        {
                                            storeId = DbUtils.GetInt(dr, 0);
                                            storecode = DbUtils.GetString(dr, 1);
                                        }
                                        dr.Close();
                                        if (((submitData.updateList[i].lxid == 3 && giftIdNumber)
                                        || (submitData.updateList[i].lxid == 1 && giftGender)
                                        || (submitData.updateList[i].lxid == 2 && giftBirthday)
                                        || (submitData.updateList[i].lxid == 4 && giftWedday)
                                        || (submitData.updateList[i].lxid == 5 && giftChildday)
                                        || (submitData.updateList[i].lxid == 6 && giftCph)
                                        || (submitData.updateList[i].lxid == 7 && giftAddr)
                                        || (submitData.updateList[i].lxid == 8 && giftEmail)
                                        || (submitData.updateList[i].lxid == 9 && giftSchool)
                                        || (submitData.updateList[i].lxid == 10 && giftIncome)
                                        || (submitData.updateList[i].lxid == 11 && giftNickName)))
                                        {
                                            // Points are granted only for a positive zsjf, through
                                            // PromProc.GetPromPrimaryKey and SetPromGift.
                                            // SetPromGift is handed the command that carries the
                                            // open transaction. It writes its error text into
                                            // appErrInfo, and text left there after the loop rolls
                                            // back this transaction.
                                            if (submitData.updateList[i].zsjf > 0)
                                            {
                                                WeChatChangeAccoutParameters p = new WeChatChangeAccoutParameters();

                                                p.billId = serno;
                                                p.storeId = storeId;
                                                p.serverTime = dtCurr;
                                                p.vipId = revealId;
                                                p.vipType = normalVipCardInfo.vipType;
                                                // WeChatType 77, pointType 0, giftType 2 and jflxid
                                                // 0 are fixed codes passed through to PromProc. The
                                                // bill id, store, time, member and card type
                                                // describe this particular grant.
                                                p.WeChatType = 77;
                                                p.note = "会员完善信息赠积分";
                                                p.pointType = 0;//单倍积分活动
                                                p.storeCode = storecode;

                                                WeiXinOpenCardRuleBillItem promitem = new WeiXinOpenCardRuleBillItem();
                                                promitem.couponMoney = submitData.updateList[i].zsjf;
                                                promitem.giftType = 2;
                                                promitem.vipType = normalVipCardInfo.vipType;
                                                promitem.jflxid = 0;//口令积分

                                                WeChatBillPrimaryKey myPrimaryKey = new WeChatBillPrimaryKey();
                                                PromProc.GetPromPrimaryKey(promitem, out myPrimaryKey);
                                                PromProc.SetPromGift(out appErrInfo, cmd, promitem, myPrimaryKey, p);
                                            }
                                        }

                                    }

                                }
                            }

                        }
                        // Error text from a zero-row update or from SetPromGift rolls back the
                        // nickname, the profile, the log rows and the grants together.
                        if (appErrInfo.Length > 0) //出错处理
                        {
                            transaction.Rollback();
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = appErrInfo;
                            CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                            return;
                        }
                        transaction.Commit();
                        appResult = "会员资料更新成功！";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = appResult;
                    }
                    catch (Exception eSql)
                    {
                        // An exception inside the transaction rolls it back and logs the message,
                        // adding CommandText for non-MyDbException errors.
                        transaction.Rollback();
                        {
                            if (eSql is MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = appErrInfo;
                                appErrTrace = appErrInfo + " " + eSql.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = appErrInfo;
                                appErrTrace = appErrInfo + " " + eSql.Message + " " + cmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                            return;
                        }
                    }
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：百度OCR识别
        /// <param name="AppInterfaceData">输出参数</param>
        /// </summary>
        public static void WeChatGetBaiDuOcr(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // After the caller resolves as a member, copies the OCR service settings held in
            // CrmAppServerPlatform.BDConfig into the reply. The database is used only for the
            // member lookup.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            WeChatBaiDuOcr appWeChatBaiDuOcr = new WeChatBaiDuOcr();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                throw new MyDbException(eDb.Message, true);
            }
            try
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                // The four settings are copied as configured. An unresolved caller returns earlier
                // and receives none of them.
                appWeChatBaiDuOcr.APPURL = CrmAppServerPlatform.BDConfig.APPURL;
                appWeChatBaiDuOcr.APP_ID = CrmAppServerPlatform.BDConfig.appID;
                appWeChatBaiDuOcr.API_KEY = CrmAppServerPlatform.BDConfig.appKey;
                appWeChatBaiDuOcr.SECRET_KEY = CrmAppServerPlatform.BDConfig.appSecret;
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = appErrInfo;
                    if (eApp is MyDbException)
                    {
                        appErrTrace = appErrInfo + "\r\n" + eApp.ToString();
                    }
                    else
                    {
                        appErrTrace = appErrInfo + "\r\n" + eApp.ToString() + "\r\n" + cmd.CommandText;
                    }
                    Log_Error.Error("服务接口异常", "WeChatGetPath", new Object[] { AppHtml5InterfaceData.unionid, appErrInfo, eApp.ToString(), cmd.CommandText });
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
                appWeChatBaiDuOcr = null;
            }
            AppInterfaceData.data = appWeChatBaiDuOcr;
        }

        #region

        /// <summary>
        /// 功能：微会员升级 根据condition的确认要求，触发升卡流程
        /// </summary>
        public static void SummitUpdateVipType_LJ(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, wechatfinger condition)
        {
            // Asks ICrmBLL.UPDATEVIPTYPE_LJ to run the card-type upgrade for the resolved member,
            // then reports success or the service's message.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            string unionid = AppHtml5InterfaceData.unionid;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            string appData = string.Empty;

            GiftCardRecordList rec = new GiftCardRecordList();
            UpdateVipCardTypeResp_R updRes = new UpdateVipCardTypeResp_R();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("SummitUpdateVipType_LJ:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                //进入会员升级规则解析

                ICrmBLL appICrmBLL = new ICrmBLL();
                // The member id from the lookup is the only input the upgrade call receives.
                // updRes holds the service's result object but is not copied into the reply.
                bool boolRet = appICrmBLL.UPDATEVIPTYPE_LJ(normalVipCardInfo.vipId, out updRes, out appErrInfo);
                // On true the reply is a success text. On false, info carries a prefix plus the
                // service message. Any non-empty appErrInfo also triggers the closing check, which
                // sets apiStatus 1 and replaces info with the bare message, even after a true
                // return.
                if (boolRet) //检查结果
                {
                    CrmPubUtils.WriteErrorLog("SummitUpdateVipType_LJ:time=" + DateTime.Now.ToLongTimeString() + "\r\n这里有问题1\r\n");
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = "兑换成功";
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "兑换失败：" + appErrInfo;
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("SummitUpdateVipType_LJ:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (appErrInfo.Length > 0) //出错处理
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = appErrInfo;
            }
        }

        /// <summary>
        /// 功能：微端-获取会员升级可能性
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipUpGradeInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the member's upgrade information from ICrmBLL.GetVipUpgradeInfo. A false
            // return ends with the service message as info and no data.
            string appErrInfo = string.Empty;
            string appErrTrace = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //格林威治时间
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            CrmVipUpgradeInfos vipUpgradeInfo = new CrmVipUpgradeInfos();
            try
            {
                conn.Open();
            }
            catch (Exception eDb)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eDb is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eDb.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipUpGradeInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            try //服务接口异常
            {
                WeChatMemberCardInfo normalVipCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out normalVipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                ICrmBLL appICrmBLL = new ICrmBLL();
                bool boolRet = false;
                // The upgrade lookup is keyed only by the member id resolved above.
                boolRet = appICrmBLL.GetVipUpgradeInfo(normalVipCardInfo.vipId, out vipUpgradeInfo, out appErrInfo);
                if (!boolRet)
                {
                    AppInterfaceData.info = appErrInfo;
                    AppInterfaceData.apiStatus = 1;
                    return;
                }
            }
            catch (Exception eApp)
            {
                {
                    appErrInfo = "微信服务处理出错";
                    if (eApp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = appErrInfo;
                        appErrTrace = appErrInfo + " " + eApp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipUpGradeInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + appErrTrace + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // Reached only when the lookup and the service both succeeded. The reply's apiStatus
            // is whatever FindVipBaseInformation left on the object it assigned.
            AppInterfaceData.data = vipUpgradeInfo;
        }
        #endregion
    }
}
