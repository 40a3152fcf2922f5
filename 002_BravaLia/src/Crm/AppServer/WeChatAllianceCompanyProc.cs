/*
 * Serves two WeChat-side lookups of alliance merchants from the CRMDB database: a list of
 * merchants grouped under their types, and one merchant's detail with the coupons offered for it.
 * Each public method builds a fresh CrmAppInterface response and opens one connection. It then
 * runs its queries one after another on a single DbCommand and puts the result object into data
 * only if no step returned early. Failures go through WriteProcError, which sets apiStatus to 1
 * and logs, and a finally block closes the connection on every path. The detail method turns rows
 * from four coupon queries into AppAllianceCompanyCoupon items, filtered by the member's default
 * store and public account, and SetCouponStatus checks each item against the database server's
 * time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using LitJson;
using Newtonsoft.Json.Linq;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// One merchant row in the grouped list. The constructor sets every string to empty and every
    /// number to 0, so a field the query does not fill keeps that default.
    /// </summary>
    public class AppAllianceCompanyInfo
    {
        public int companyId { get; set; }//公司ID
        public string companyName { get; set; }//公司名称
        public string imageUrl { get; set; }//公司图片
        public string strBrief { get; set; }//文字简介
        public string telephone { get; set; }//门店电话
        public string address { get; set; }//地址
        public string openingHours { get; set; }//营业时间
        public double storeLongitude { get; set; }//门店经度（选填）
        public double storeLatitude { get; set; }//门店纬度（选填）
        public string title { get; set; }//活动标题
        public string detail { get; set; }//活动详情
        public int collectNumber { get; set; }//收藏数
        public AppAllianceCompanyInfo()
        {
            companyId = 0;
            companyName = string.Empty;
            imageUrl = string.Empty;
            strBrief = string.Empty;
            telephone = string.Empty;
            address = string.Empty;
            openingHours = string.Empty;
            storeLongitude = 0;
            storeLatitude = 0;
            title = string.Empty;
            detail = string.Empty;
            collectNumber = 0;
        }
    }

    /// <summary>
    /// One merchant type with its merchants. companyList stays null for a type that gets no
    /// matching merchant rows.
    /// </summary>
    public class AppCompanyType
    {
        public int typeId { get; set; }//类型ID
        public string typeName { get; set; }//类型名称
        public List<AppAllianceCompanyInfo> companyList{ get; set; }//公司信息
        public AppCompanyType()
        {
            typeId = 0;
            typeName = string.Empty;
            companyList = null;
        }
    }

    // 联盟商家列表
    public class AppAllianceCompanyList
    {
        /// <summary>
        /// Null, not empty, when the type table returns no rows, because the list is created only
        /// when the first type is read.
        /// </summary>
        public List<AppCompanyType> allianceCompanyList { get; set; }
        public AppAllianceCompanyList()
        {
            allianceCompanyList = null;
        }
    }

    // 联盟商家详情
    public class AppAllianceCompanyDetail
    {
        public int id { get; set; }//ID
        public string name { get; set; }//MC
        public string typeName { get; set; }//类型	LXMC
        public string PerCapitaPrice { get; set; }//人均价格	RJDJ
        public int collectNumber { get; set; }//收藏数	SCRS
        public string openingHours { get; set; }//营业时间	TIME
        public string address { get; set; }//地址ADDRESS
        public double storeLongitude { get; set; }//门店经度（选填）  LEN
        public double storeLatitude { get; set; }//门店纬度（选填）	LAT
        public string title { get; set; }//活动标题 	TITLE
        public string detail { get; set; }//活动详情 	CONTENT
        public string telephone { get; set; }//门店电话	PHONE
        public string promotionBrief { get; set; }//优惠简介	YHJS
        public string companyBrief { get; set; }//商家简介	NR
        public string imageUrl { get; set; }//图片地址	IMG
        public string logoUrl { get; set; }//logo地址	LOGO
        public int status { get; set; }//业态status 0关店 1营业 2歇业中
        /// <summary>
        /// Null from the constructor. WeChatGetAllianceCompanyDetail replaces it with an empty list
        /// before any coupon query, so a returned detail always has a list, which may be empty.
        /// </summary>
        public List<AppAllianceCompanyCoupon> couponList { get; set; }//优惠券
        public AppAllianceCompanyDetail()
        {
            id = 0;
            name = string.Empty;
            typeName = string.Empty;
            PerCapitaPrice = string.Empty;
            collectNumber = 0;
            openingHours = string.Empty;
            address = string.Empty;
            storeLongitude = 0;
            storeLatitude = 0;
            title = string.Empty;
            detail = string.Empty;
            telephone = string.Empty;
            promotionBrief = string.Empty;
            companyBrief = string.Empty;
            status = 0;
            imageUrl = string.Empty;
            logoUrl = string.Empty;
            couponList = null;
        }
    }
    // 商家促销信息列表
    public class AppAllianceCompanyCoupon
    {
        public int couponId { get; set; }//优惠券ID
        public int isCode { get; set; }//是否需要编码 0否 1是
        public string name { get; set; }//优惠券名称
        public double amount { get; set; }//优惠金额(券票返回的是券上的面额、编码券返回的是抵扣金额)
        public string validDate { get; set; }//有效期
        public int promType { get; set; }//活动对应的券类型 1赠券 2编码券 3优惠券 
        public string promName { get; set; }//活动名称
        public int billId { get; set; }//单据编号
        /// <summary>
        /// Filled from a rule column only by the two issuance queries. ReadPurchaseCoupon leaves it
        /// at 0.
        /// </summary>
        public int ruleId { get; set; }//小票编号-统一审核编号-编码券编号
		public int storeId { get; set; }
        public string endTime { get; set; }//单据结束营业日
        public string starTime { get; set; }//有效期开始时间 YYYY-MM-DD HH24:mi:ss
        /// <summary>
        /// Set by SetCouponStatus to 1 only when the start time has passed and validDate is not
        /// before the server's date; otherwise it is 0.
        /// </summary>
        public int status { get; set; }//是否有效
        /// <summary>
        /// Filled only when SetCouponStatus sets status to 0.
        /// </summary>
        public string prompt { get; set; }//券不能使用的原因
        public AppAllianceCompanyCoupon()
        {
            couponId = 0;
            isCode = 0;
            name = string.Empty;
            amount = 0;
            validDate = string.Empty;
            promType = 0;
            promName = string.Empty;
            billId = 0;
            ruleId = 0;
            storeId = 0;
            endTime = string.Empty;
            starTime = string.Empty;
            status = 0;
            prompt = string.Empty;
        }
    }

    /// <summary>
    /// All members are static and share no state; each call makes its own connection, command and
    /// SQL builder.
    /// </summary>
    public class WeChatAllianceCompanyProc
    {
        // 联盟商家列表（按类型分组）
        public static void WeChatGetAllianceCompany(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The response exists before anything can fail, so WriteProcError always has an object
            // to mark.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppAllianceCompanyList companyList = null;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                // The open is wrapped on its own so a failure returns before any query runs; the
                // outer finally still calls Close.
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    WriteProcError("WeChatGetAllianceCompany", e, AppInterfaceData, AppHtml5InterfaceData, cmd);
                    return;
                }
                try
                {
                    int publicId = AppHtml5InterfaceData.publicid;
                    companyList = new AppAllianceCompanyList();

                    // One StringBuilder is reused for every query, so its length is reset to 0
                    // before each one.
                    sql.Length = 0;
                    sql.Append("select LXID,LXMC from MOBILE_LMSHLXDEF");
                    // INX sets the order of the types, and the merchant query below also sorts by
                    // INX, so merchants keep that order inside each type.
                    sql.Append("  order by INX ");
                    cmd.CommandText = sql.ToString();
                    WriteSqlLog(cmd);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // The list is created lazily, so with no type rows allianceCompanyList
                        // stays null and the merchant query is skipped.
                        if (companyList.allianceCompanyList == null)
                            companyList.allianceCompanyList = new List<AppCompanyType>();
                        AppCompanyType companyType = new AppCompanyType();
                        companyList.allianceCompanyList.Add(companyType);
                        // typeId comes from column 0, and GetText caps typeName from column 1 at
                        // 30.
                        companyType.typeId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                        companyType.typeName = GetText(reader, 1, 30);
                    }
                    reader.Close();
                    // Clearing parameters after each query keeps them from carrying into the next
                    // statement on the same cmd.
                    cmd.Parameters.Clear();

                    List<AppCompanyType> types = companyList.allianceCompanyList;
                    if (types != null && types.Count > 0)
                    {
                        sql.Length = 0;
                        // Type ids are written straight into the IN list; for ids 3 and 7 the text
                        // becomes LXID in(3,7).
                        sql.Append("select LXID,ID,MC,IMG,BZ,ADDRESS,PHONE,TIME,LEN,LAT,TITLE,CONTENT from MOBILE_LMSHDY where LXID in(");
                        for (int n = 0; n < types.Count; n++)
                        {
                            if (n > 0)
                                sql.Append(",");
                            sql.Append(types[n].typeId);
                        }
                        sql.Append(")");
                        // Only rows with BJ_TY=0 that belong to the caller's public account id are
                        // returned.
                        sql.Append(" and BJ_TY=0 and PUBLICID=").Append(publicId);
                        sql.Append(" order by INX ");
                        cmd.CommandText = sql.ToString();
                        WriteSqlLog(cmd);
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            int typeId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                            // Each row is matched back to its type by a linear Find, and rows
                            // whose LXID is not among the loaded types are skipped.
                            AppCompanyType companyType = types.Find(t => t.typeId == typeId);
                            if (companyType == null)
                                continue;
                            if (companyType.companyList == null)
                                companyType.companyList = new List<AppAllianceCompanyInfo>();
                            AppAllianceCompanyInfo company = new AppAllianceCompanyInfo();
                            companyType.companyList.Add(company);
                            company.companyId = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                            company.companyName = GetText(reader, 2, 60);
                            // CrmPubUtils turns the stored image value into the URL that goes into
                            // the response.
                            company.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 3));
                            company.strBrief = GetText(reader, 4, 100);
                            company.address = GetText(reader, 5, 200);
                            company.telephone = GetText(reader, 6, 200);
                            company.openingHours = GetText(reader, 7, 200);
                            company.storeLongitude = BravaLia.Pub.DbUtils.GetDouble(reader, 8);
                            company.storeLatitude = BravaLia.Pub.DbUtils.GetDouble(reader, 9);
                            company.title = GetText(reader, 10, 200);
                            company.detail = GetText(reader, 11, 200);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }
                }
                catch (Exception e)
                {
                    WriteProcError("WeChatGetAllianceCompany", e, AppInterfaceData, AppHtml5InterfaceData, cmd);
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // This line is reached only when neither catch returned. On any error, data stays null
            // and the response carries apiStatus 1.
            AppInterfaceData.data = companyList;
        }

        // 联盟商家详情及可领取的券
        public static void WeChatGetAllianceCompanyDetail(out CrmAppInterface AppInterfaceData, WeChatConditionOfId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // This timestamp is set on an object that FindVipBaseInformation replaces through its
            // out parameter below.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppAllianceCompanyDetail companyDetail = null;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    WriteProcError("WeChatGetAllianceCompanyDetail", e, AppInterfaceData, AppHtml5InterfaceData, cmd);
                    return;
                }
                try
                {
                    int publicId = AppHtml5InterfaceData.publicid;
                    string unionId = AppHtml5InterfaceData.unionid;
                    WeChatMemberCardInfo vipInfo = null;
                    // This call assigns a new AppInterfaceData through out and fills vipInfo. A
                    // positive apiStatus from it ends the method with that response, and the
                    // finally block still closes the connection.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, cmd);
                    if (AppInterfaceData.apiStatus > 0)
                        return;
                    // vipType restricts three of the four coupon queries to the member's card type
                    // (HYKTYPE); the first code coupon query does not use it.
                    int vipType = vipInfo.vipType;
                    int companyId = 0;
                    companyDetail = new AppAllianceCompanyDetail();

                    sql.Length = 0;
                    sql.Append("SELECT A.MC,B.LXMC,A.RJDJ,A.ADDRESS,A.PHONE,A.TIME,A.LEN,A.LAT,A.TITLE,A.CONTENT,A.NR,A.SCRS,A.YHJS,A.IMG,A.ID,A.LOGO FROM MOBILE_LMSHDY A,MOBILE_LMSHLXDEF B WHERE A.LXID = B.LXID ");
                    // The merchant id is bound as parameter ID rather than written into the text.
                    // Its value is added to cmd after the command text is set.
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, " and ", "A.ID", "=", "ID");
                    cmd.CommandText = sql.ToString();
                    WriteSqlLog(cmd);
                    BravaLia.Pub.DbUtils.AddIntInputParameterAndValue(cmd, "ID", condition.id.ToString());
                    reader = cmd.ExecuteReader();
                    // Only the first row is read, and companyId stays 0 when the id matches no
                    // merchant.
                    if (reader.Read())
                    {
                        companyDetail.name = GetText(reader, 0, 60);
                        companyDetail.typeName = GetText(reader, 1, 30);
                        companyDetail.PerCapitaPrice = GetText(reader, 2, 20);
                        companyDetail.address = GetText(reader, 3, 200);
                        companyDetail.telephone = GetText(reader, 4, 200);
                        companyDetail.openingHours = GetText(reader, 5, 200);
                        companyDetail.storeLongitude = BravaLia.Pub.DbUtils.GetDouble(reader, 6);
                        companyDetail.storeLatitude = BravaLia.Pub.DbUtils.GetDouble(reader, 7);
                        companyDetail.title = GetText(reader, 8, 200);
                        companyDetail.detail = GetText(reader, 9, 200);
                        companyDetail.companyBrief = GetText(reader, 10, 200);
                        companyDetail.collectNumber = BravaLia.Pub.DbUtils.GetInt(reader, 11);
                        companyDetail.promotionBrief = GetText(reader, 12, 200);
                        companyDetail.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 13));
                        companyDetail.id = BravaLia.Pub.DbUtils.GetInt(reader, 14);
                        companyDetail.logoUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 15));
                        // companyId takes the id read back from the row, and that value is written
                        // into the BMQDEF query below.
                        companyId = companyDetail.id;
                    }
                    reader.Close();
                    cmd.Parameters.Clear();
                    // No row, or a row whose ID is 0 or below, ends the method with apiStatus 1
                    // and data left null.
                    if (companyId <= 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "暂无数据，请稍后重试！";
                        return;
                    }

                    // The store lookup and the server time use the same cmd, which is why the ID
                    // parameter was cleared just above.
                    int storeId = CrmPubUtils.GetDefaultStore(cmd, publicId, unionId, conn);
                    // serverTime is the database's clock, and it drives both the query dates and
                    // every status check.
                    DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                    companyDetail.couponList = new List<AppAllianceCompanyCoupon>();

                    // 商家对应的编码券
                    List<int> codeCouponIds = new List<int>();
                    // Filled in step with codeCouponIds, one pair per BMQDEF row. A YHQID shared
                    // by several code coupons therefore appears several times, and a repeated
                    // value in an IN list matches the same rows.
                    List<int> couponIds = new List<int>();
                    // Code coupons are linked to the merchant by LMSHID. This id list feeds both
                    // code coupon queries below; the coupon (YHQID) each code coupon stands on
                    // feeds both plain coupon queries.
                    sql.Length = 0;
                    // With no BMQDEF rows for the merchant, both id lists stay empty, all four
                    // coupon queries are skipped, and couponList is returned empty.
                    sql.Append("SELECT BMQID,YHQID FROM BMQDEF WHERE LMSHID=").Append(companyId);
                    cmd.CommandText = sql.ToString();
                    WriteSqlLog(cmd);
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        codeCouponIds.Add(BravaLia.Pub.DbUtils.GetInt(reader, 0));
                        couponIds.Add(BravaLia.Pub.DbUtils.GetInt(reader, 1));
                    }
                    reader.Close();
                    cmd.Parameters.Clear();

                    // The two issuance loops share these variables, which hold the current row's
                    // values when SetCouponStatus is called.
                    DateTime startTime;
                    DateTime validDate;

                    if (codeCouponIds.Count > 0)
                    {
                        sql.Length = 0;
                        sql.Append("SELECT  D.JLBH,D.MDID,D.NAME,D.JSRQ,D.BMQID,D.QKSRQ,D.QJSRQ,M.BMQFFGZID,M.MZJE,M.ENDTIME,B.BMQMC");
                        sql.Append(" FROM BMQFFDYD_MZ M,BMQFFDYD D, BMQDEF B");
                        sql.Append(" WHERE D.BMQID=B.BMQID AND M.JLBH=D.JLBH");
                        // string.Join writes ids 11 and 12 as IN (11,12); the Count check above
                        // keeps the list from being empty.
                        sql.Append(" AND D.BMQID IN (").Append(string.Join(",", codeCouponIds)).Append(")");
                        // Adds two comparisons against the placeholder RQ. The single RQ parameter
                        // added below serves both.
                        AppendDateRange(conn, sql, "D.KSRQ", "D.JSRQ");
                        sql.Append(" AND D.MDID=").Append(storeId);
                        sql.Append(" AND D.PUBLICID=").Append(publicId);
                        sql.Append(" AND D.STATUS=2 AND D.LBBJ=1");
                        sql.Append(" ORDER BY D.JLBH DESC");
                        cmd.CommandText = sql.ToString();
                        WriteSqlLog(cmd);
                        // RQ is today's date at midnight. A JSRQ of today at 00:00 still passes
                        // JSRQ>=RQ.
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AppAllianceCompanyCoupon coupon = new AppAllianceCompanyCoupon();
                            companyDetail.couponList.Add(coupon);
                            // Rows from this query are marked as code coupons (isCode 1) with
                            // promType 1.
                            coupon.isCode = 1;
                            coupon.promType = 1;
                            coupon.billId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                            coupon.storeId = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                            coupon.promName = GetText(reader, 2, 200);
                            coupon.endTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 3).ToString("yyyy-MM-dd");
                            coupon.couponId = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                            // Column 6 (QJSRQ) gives validDate, and column 9 below gives the start
                            // time that SetCouponStatus checks.
                            validDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 6);
                            coupon.validDate = validDate.ToString("yyyy-MM-dd");
                            coupon.ruleId = BravaLia.Pub.DbUtils.GetInt(reader, 7);
                            coupon.amount = BravaLia.Pub.DbUtils.GetDouble(reader, 8);
                            startTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 9);
                            coupon.starTime = startTime.ToString("yyyy-MM-dd HH:mm:ss");
                            coupon.name = GetText(reader, 10, 200);
                            // starTime must be set before this call, because SetCouponStatus
                            // copies it into the not-yet-started prompt.
                            SetCouponStatus(coupon, startTime, validDate, serverTime, "电子券已过期！");
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    if (couponIds.Count > 0)
                    {
                        sql.Length = 0;
                        sql.Append("select D.JLBH,D.MDID,D.JSRQ,A.GZID,A.YHQID,A.SYJSRQ,A.ENDTIME,B.YHQMC,K.JE");
                        sql.Append(" from MOBILE_YHQGZITEM_YHQ K, MOBILE_YHQGZTEM A,YHQDEF B, MOBILE_YHQDYD D");
                        sql.Append(" where A.MDID = K.MDID AND A.YHQID = K.YHQID AND A.GZID = K.GZID AND A.YHQID = B.YHQID AND D.GZID = A.GZID");
                        sql.Append(" AND A.YHQID IN (").Append(string.Join(",", couponIds)).Append(")");
                        // Unlike the code coupon issuance query above, this one is limited to the
                        // member's card type.
                        sql.Append(" AND K.HYKTYPE=").Append(vipType);
                        AppendDateRange(conn, sql, "D.KSRQ", "D.JSRQ");
                        sql.Append(" AND D.MDID=").Append(storeId);
                        sql.Append(" AND D.PUBLICID=").Append(publicId);
                        sql.Append(" AND D.STATUS=2 ");
                        sql.Append(" ORDER BY D.JLBH DESC");
                        cmd.CommandText = sql.ToString();
                        WriteSqlLog(cmd);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AppAllianceCompanyCoupon coupon = new AppAllianceCompanyCoupon();
                            companyDetail.couponList.Add(coupon);
                            // Rows here are plain coupons (isCode 0), still with promType 1.
                            coupon.isCode = 0;
                            coupon.promType = 1;
                            coupon.billId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                            coupon.storeId = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                            coupon.endTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 2).ToString("yyyy-MM-dd");
                            coupon.ruleId = BravaLia.Pub.DbUtils.GetInt(reader, 3);
                            coupon.couponId = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                            validDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 5);
                            coupon.validDate = validDate.ToString("yyyy-MM-dd");
                            // Column 6 (A.ENDTIME) serves as the start time, both for starTime and
                            // for the status check.
                            startTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 6);
                            coupon.starTime = startTime.ToString("yyyy-MM-dd HH:mm:ss");
                            coupon.name = GetText(reader, 7, 200);
                            coupon.amount = BravaLia.Pub.DbUtils.GetDouble(reader, 8);
                            SetCouponStatus(coupon, startTime, validDate, serverTime, "编码券已过期！");
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    if (codeCouponIds.Count > 0)
                    {
                        sql.Length = 0;
                        // The column order matches what ReadPurchaseCoupon reads: bill, coupon id,
                        // amount, validity, end, start, name, store.
                        sql.Append("select A.JLBH,A.BMQID,A.MZJE,A.ENDDATE,M.JSSJ,A.KQSJ,C.BMQMC,E.MDID");
                        sql.Append("  from BMQYCZZDYD M, BMQYCZZDYD_MD E,BMQYCZZDYD_BMQ A, BMQYCZZDYD_KLX B,BMQDEF C");
                        sql.Append(" where B.BMQID=C.BMQID AND A.BMQID = B.BMQID and A.JLBH = B.JLBH and A.JLBH = M.JLBH  AND M.JLBH = E.JLBH");
                        sql.Append(" AND B.BMQID IN (").Append(string.Join(",", codeCouponIds)).Append(")");
                        AppendDateRange(conn, sql, "M.KSSJ", "M.JSSJ");
                        sql.Append(" AND E.MDID=").Append(storeId);
                        sql.Append(" AND B.HYKTYPE=").Append(vipType);
                        sql.Append(" AND M.PUBLICID=").Append(publicId);
                        sql.Append(" AND M.STATUS=2 ");
                        sql.Append(" ORDER BY A.JLBH DESC");
                        cmd.CommandText = sql.ToString();
                        WriteSqlLog(cmd);
                        // RQ is today's midnight, so a window whose JSSJ is today at 10:00 still
                        // matches at 15:00, because 10:00 >= 00:00.
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // isCode 1 marks these purchase rows as code coupons, and
                            // ReadPurchaseCoupon gives them promType 2.
                            AppAllianceCompanyCoupon coupon = ReadPurchaseCoupon(reader, 1);
                            companyDetail.couponList.Add(coupon);
                            // Column 5 is the start time and column 3 the validity date, the same
                            // values ReadPurchaseCoupon put into starTime and validDate.
                            SetCouponStatus(coupon, BravaLia.Pub.DbUtils.GetDateTime(reader, 5), BravaLia.Pub.DbUtils.GetDateTime(reader, 3), serverTime, "编码券已过期！");
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    if (couponIds.Count > 0)
                    {
                        sql.Length = 0;
                        // Uses the same eight-column layout as the code coupon purchase query, so
                        // ReadPurchaseCoupon can read both.
                        sql.Append("SELECT A.JLBH,A.YHQID,A.YHQJE,A.JSRQ,M.JSSJ,A.ENDTIME,C.YHQMC,E.MDID");
                        sql.Append("  FROM WX_BUGCOUPONDYD M, WX_BUGCOUPONDYD_MD E,WX_BUGCOUPONDYDITEM A, WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C");
                        sql.Append(" WHERE B.YHQID=C.YHQID AND A.YHQID = B.YHQID AND A.JLBH = B.JLBH AND M.JLBH = A.JLBH  AND M.JLBH=E.JLBH ");
                        sql.Append(" AND B.YHQID IN (").Append(string.Join(",", couponIds)).Append(")");
                        AppendDateRange(conn, sql, "M.KSSJ", "M.JSSJ");
                        sql.Append(" AND E.MDID=").Append(storeId);
                        sql.Append(" AND B.HYKTYPE=").Append(vipType);
                        sql.Append(" AND M.PUBLICID=").Append(publicId);
                        sql.Append(" AND M.STATUS=2 ");
                        sql.Append(" ORDER BY A.JLBH DESC");
                        cmd.CommandText = sql.ToString();
                        WriteSqlLog(cmd);
                        // Here RQ is the full serverTime, not its date, so KSSJ and JSSJ are
                        // compared with the current time. A window ending today at 10:00 is
                        // excluded at 15:00.
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // isCode 0 marks these rows as purchasable plain coupons.
                            AppAllianceCompanyCoupon coupon = ReadPurchaseCoupon(reader, 0);
                            companyDetail.couponList.Add(coupon);
                            SetCouponStatus(coupon, BravaLia.Pub.DbUtils.GetDateTime(reader, 5), BravaLia.Pub.DbUtils.GetDateTime(reader, 3), serverTime, "电子券已过期！");
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }
                }
                catch (Exception e)
                {
                    // Marks whichever response AppInterfaceData holds at that point, including the
                    // one FindVipBaseInformation returned.
                    WriteProcError("WeChatGetAllianceCompanyDetail", e, AppInterfaceData, AppHtml5InterfaceData, cmd);
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            // Coupons appear grouped in query order, and within each group they are sorted by bill
            // number (JLBH), highest first.
            AppInterfaceData.data = companyDetail;
        }

        // 购券单据的一行：JLBH,券ID,面额,有效期,结束时间,开始时间,券名称,门店
        private static AppAllianceCompanyCoupon ReadPurchaseCoupon(DbDataReader reader, int isCode)
        {
            // Builds a coupon from a purchase-bill row in the fixed eight-column layout. ruleId
            // and promName keep their defaults, and the caller sets status through
            // SetCouponStatus.
            AppAllianceCompanyCoupon coupon = new AppAllianceCompanyCoupon();
            coupon.isCode = isCode;
            coupon.promType = 2;
            coupon.billId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
            coupon.couponId = BravaLia.Pub.DbUtils.GetInt(reader, 1);
            coupon.amount = BravaLia.Pub.DbUtils.GetDouble(reader, 2);
            coupon.validDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 3).ToString("yyyy-MM-dd");
            coupon.endTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 4).ToString("yyyy-MM-dd");
            coupon.starTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 5).ToString("yyyy-MM-dd HH:mm:ss");
            coupon.name = GetText(reader, 6, 200);
            coupon.storeId = BravaLia.Pub.DbUtils.GetInt(reader, 7);
            return coupon;
        }

        /// <summary>
        /// Decides whether a coupon can be used now, checking the start before expiry, so a coupon
        /// that is both not started and expired gets the not-started prompt. startTime is compared
        /// with the full server time, but validDate only with the server's date. So a validDate of
        /// today at 00:00 stays usable all day: at 18:00 it equals serverTime.Date, is not less,
        /// and gives status 1.
        /// </summary>
        private static void SetCouponStatus(AppAllianceCompanyCoupon coupon, DateTime startTime, DateTime validDate, DateTime serverTime, string expiredPrompt)
        {
            if (startTime > serverTime)
            {
                coupon.status = 0;
                coupon.prompt = "该活动于" + coupon.starTime + "开始，请稍后！";
            }
            else if (validDate < serverTime.Date)
            {
                coupon.status = 0;
                coupon.prompt = expiredPrompt;
            }
            else
            {
                coupon.status = 1;
            }
        }

        /// <summary>
        /// Appends " AND begin&lt;=" and " AND end&gt;=", each followed by the placeholder for RQ,
        /// so a row matches only when RQ falls inside begin..end, both ends included. The caller
        /// adds the RQ parameter once after setting CommandText.
        /// </summary>
        private static void AppendDateRange(DbConnection conn, StringBuilder sql, string beginColumn, string endColumn)
        {
            sql.Append(" AND ").Append(beginColumn).Append("<=");
            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
            sql.Append(" AND ").Append(endColumn).Append(">=");
            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
        }

        /// <summary>
        /// Reads a column as text through DbUtils.GetString, passing the configured charset flag
        /// and a per-column length limit, for example 60 for merchant names and 200 for addresses.
        /// </summary>
        private static string GetText(DbDataReader reader, int index, int maxLength)
        {
            return BravaLia.Pub.DbUtils.GetString(reader, index, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, maxLength);
        }

        /// <summary>
        /// Logs the command text with the time of day. It runs before parameters are added, so
        /// bound values show as placeholders, while inlined ids and store numbers appear as
        /// numbers.
        /// </summary>
        private static void WriteSqlLog(DbCommand cmd)
        {
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
        }

        /// <summary>
        /// Sets apiStatus 1 and a fixed info message, then logs the procedure name, unionid, time
        /// and exception message. The SQL text is added to the log only when the exception is not a
        /// MyDbException.
        /// </summary>
        private static void WriteProcError(string procName, Exception e, CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, DbCommand cmd)
        {
            string msg = "微信服务处理出错";
            AppInterfaceData.apiStatus = 1;
            AppInterfaceData.info = msg;
            string logMsg = msg + " " + e.Message;
            if (!(e is MyDbException))
                logMsg += " " + cmd.CommandText;
            CrmPubUtils.WriteErrorLog(procName + ":unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
        }
    }
}
