/*
 * Reads member-benefit configuration from the CRMDB database for WeChat requests and returns it
 * inside a CrmAppInterface envelope. Each of the three static methods in WeChatVipCardBenefitsProc
 * follows the same path. It opens a connection, validates the caller through
 * PromProc.FindVipBaseInformation, runs one to three SQL queries and fills a result object whose
 * list property stays null until the method allocates it. On a failure it sets apiStatus to 1 with
 * a fixed message, writes an error log keyed by unionid and returns without assigning data, and
 * once inside the try a finally block closes the connection. The other classes are plain request
 * and response shapes for conditions, benefit rows and point-change records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 微信获取会员权益接口
	/// </summary>
	public class WeChatGetBenefits
	{
		/// <summary>
		/// Filled by WeChatGetVipCardBenefits with one entry per WX_HYQY row in TYPE order; it is
		/// null until that method allocates it right after the connection opens.
		/// </summary>
		public List<WeChatBenefitsList> Benefits { get; set; }

		//构造函数
		public WeChatGetBenefits()
		{
			// Null rather than an empty list, so anyone building this object must allocate the
			// list before adding to it, as the proc methods do.
			Benefits = null;
		}
	}
    /// <summary>
    /// 微信会员权益列表信息
    /// </summary>
    public class WeChatBenefitsList
    {
        /// <summary>
        /// Copied from the TYPE column, which also fixes the order of the list.
        /// </summary>
        public int type { get; set; }
        public string name { get; set; }
        /// <summary>
        /// picUrl is filled straight from the IMG column and is not passed through the image URL
        /// helper used for module images.
        /// </summary>
        public string picUrl { get; set; }
        public string text { get; set; }

        //构造函数
        public WeChatBenefitsList()
        {
            // Defaults of 0 and empty strings mean a new entry never carries null strings before
            // its fields are assigned.
            type = 0;
            name = string.Empty;
            picUrl = string.Empty;
            text = string.Empty;
        }
    }
    /// <summary>
    /// 会员权益会员类型返回infodata
    /// </summary>
    public class WeChatBenefitsVipType
    {
        /// <summary>
        /// Filled by WeChatGetBenefitsVipType in HYKTYPE order, with one entry per WX_HYQYDEF row
        /// that passes the publicid filter.
        /// </summary>
        public List<WeChatBenefitsType> BenefitsType { get; set; }

        //构造函数
        public WeChatBenefitsVipType()
        {
            BenefitsType = null;
        }
    }
    /// <summary>
    /// 会员类型头信息
    /// </summary>
    public class WeChatBenefitsType
    {
        /// <summary>
        /// Taken from HYKTYPE; this is the number a caller sends back as
        /// WeChatBenefitsListCon.vipType to ask for that type's modules.
        /// </summary>
        public int vipType { get; set; }
        public string vipTypeName { get; set; }
        
        //构造函数
        public WeChatBenefitsType()
        {
            vipType = 0;
            vipTypeName = string.Empty;
        }
    }
    /// <summary>
    /// Request condition for WeChatGetBenefitsListByType; the value -1 makes that method choose the
    /// smallest HYKTYPE on its own.
    /// </summary>
    public class WeChatBenefitsListCon
    {
        public int vipType { get; set; }

        //构造函数
        public WeChatBenefitsListCon()
        {
            // The default 0 is queried as a real type; only -1 triggers the lookup of a default
            // type.
            vipType = 0;
        }
    }
    /// <summary>
    /// 会员权益会员类型返回infodata
    /// </summary>
    public class WeChatBenefitsListByType
    {
        /// <summary>
        /// Set only from a matching WX_HYQYDEF row, so it stays 0 when nothing matches, even though
        /// BenefitsDetail is still queried with the requested type.
        /// </summary>
        public int vipType { get; set; }
        public string vipTypeName { get; set; }
        /// <summary>
        /// brief comes from the JS column of the same definition row.
        /// </summary>
        public string brief { get; set; }

        /// <summary>
        /// 会员权益返回信息列表
        /// </summary>
        public List<WeChatBenefitsMods> BenefitsDetail { get; set; }

        //构造函数
        public WeChatBenefitsListByType()
        {
            vipType = 0;
            vipTypeName = string.Empty;
            brief = string.Empty;
            // Left null by the constructor; WeChatGetBenefitsListByType allocates it before
            // reading modules, so a successful call returns an empty list rather than null.
            BenefitsDetail = null;
        }
    }
    /// <summary>
    /// One module row, produced by joining WX_HYQYDEFMOD with WX_HYQYMKDEF on MKID.
    /// </summary>
    public class WeChatBenefitsMods
    {
        public int moduleId { get; set; }
        public string moduleName { get; set; }
        /// <summary>
        /// Holds the value CrmPubUtils.ImageMakeBuildWildeUrl returns for the MKIMG column, not the
        /// raw column text.
        /// </summary>
        public string moduleImage { get; set; }
        public string content { get; set; }


        //构造函数
        public WeChatBenefitsMods()
        {
            moduleId = 0;
            moduleName = string.Empty;
            moduleImage = string.Empty;
            content = string.Empty;
        }
    }
    /// <summary>
    /// Static entry points with no shared state: each call gets, opens and closes its own
    /// connection and command.
    /// </summary>
    public class WeChatVipCardBenefitsProc
    {
        /// <summary>
        /// 获取权益基本信息
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        public static void WeChatGetVipCardBenefits(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // erinfo is set only inside the catch blocks, just before they return.
            string erinfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            WeChatGetBenefits WeChatBenefits = new WeChatGetBenefits();
            // The timestamp goes on the envelope created above; FindVipBaseInformation later
            // assigns AppInterfaceData through its out parameter, so from then on the method works
            // on whatever object that call supplies.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string cklogmess = string.Empty;

            // The connection is created before the try but opened inside it, so the finally can
            // close it whether opening, validation or a query fails.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                try
                {
                    // A failed open is handled on its own so the method can return before any
                    // member lookup or query.
                    conn.Open();
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    // A MyDbException logs only its message; any other exception also logs
                    // com.CommandText, which at this point still holds no statement.
                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    // The log line carries the unionid and the time; the caller gets only
                    // apiStatus 1 and the fixed message, and data stays unassigned.
                    CrmPubUtils.WriteErrorLog("WeChatGetVipCardBenefits:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    // Returning here still runs the finally below, which closes the connection.
                    return;
                }

                try
                {
                    // On a fresh object this is always null, so an empty WX_HYQY table yields an
                    // empty list rather than null.
                    if (WeChatBenefits.Benefits == null)
                        WeChatBenefits.Benefits = new List<WeChatBenefitsList>();

                    #region -----检查输入参数、获取会员信息------
                    WeChatMemberCardInfo memberInfo;
                    // Validates the request and loads the member; processing continues only when
                    // the envelope it returns has apiStatus 0.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, com);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        // This early return keeps the status and info that FindVipBaseInformation
                        // set, assigns no data, and still closes the connection in the finally.
                        return;
                    }

                    // Setting Length to 0 empties the builder so the same instance can hold the
                    // next statement.
                    sql.Length = 0;
                    // No publicid or member filter is applied, so every caller who passes
                    // validation gets the same rows, ordered by TYPE.
                    sql.Append("select TYPE,NAME,IMG,QYNR from WX_HYQY order by TYPE ");

                    com.CommandText = sql.ToString();
                    // The SQL is logged before it runs, so a statement that throws still shows up
                    // in the data log.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatBenefitsList WeChatBenefitsListInfo = new WeChatBenefitsList();
                        // The entry is added before its fields are set; because it is a reference,
                        // the assignments below appear in the list.
                        WeChatBenefits.Benefits.Add(WeChatBenefitsListInfo);

                        WeChatBenefitsListInfo.type = DbUtils.GetInt(dr, 0);
                        WeChatBenefitsListInfo.name = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        WeChatBenefitsListInfo.picUrl = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        WeChatBenefitsListInfo.text = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    // The reader is closed here on success; the connection itself is closed by the
                    // finally.
                    dr.Close();
                    #endregion
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        // Unlike a failed open, CommandText now holds the statement that was
                        // running, so the error log shows which query threw.
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipCardBenefits:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every exit from the outer try, including the returns in both catch
                // blocks and the early return after validation.
                conn.Close();
            }

            if (erinfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = erinfo;
            }
            // Reached only when nothing returned early; data is the benefits list, which may be
            // empty.
            AppInterfaceData.data = WeChatBenefits;
        }

        /// <summary>
        /// 获取会员权益类型
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        public static void WeChatGetBenefitsVipType(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string erinfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // BenefitsType starts null and is allocated only after the connection opens.
            WeChatBenefitsVipType infoData = new WeChatBenefitsVipType();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string cklogmess = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBenefitsVipType:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    return;
                }

                try
                {
                    if (infoData.BenefitsType == null)
                        infoData.BenefitsType = new List<WeChatBenefitsType>();

                    #region -----检查输入参数、获取会员信息------
                    WeChatMemberCardInfo memberInfo;
                    // Same validation as in the other methods: a nonzero apiStatus from this call
                    // ends the method with no data.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, com);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    // publicid decides whether the type query below is filtered.
                    int publicid = AppHtml5InterfaceData.publicid;

                    sql.Length = 0;
                    // Below 9000 the query is restricted to that publicid; 9000 or above lists
                    // types from every publicid. Example: publicid 12 gives "select
                    // HYKTYPE,HYKNAME from WX_HYQYDEF where PUBLICID=12 order by HYKTYPE", while
                    // 9001 gives the same statement without the where clause.
                    if (publicid < 9000)
                        sql.Append(" select HYKTYPE,HYKNAME from WX_HYQYDEF where PUBLICID=").Append(publicid);
                    else
                        sql.Append(" select HYKTYPE,HYKNAME from WX_HYQYDEF");
                    // Appended after either branch so both statements share the same ordering.
                    sql.Append(" order by HYKTYPE");

                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatBenefitsType infoDataItem = new WeChatBenefitsType();
                        infoData.BenefitsType.Add(infoDataItem);

                        infoDataItem.vipType = DbUtils.GetInt(dr, 0);
                        infoDataItem.vipTypeName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dr.Close();
                    #endregion
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBenefitsVipType:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (erinfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = erinfo;
            }
            // Success path: data is the list of types, empty when no definition matches the
            // filter.
            AppInterfaceData.data = infoData;
        }

        /// <summary>
        /// 根据会员类型获取会员权益列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        public static void WeChatGetBenefitsListByType(out CrmAppInterface AppInterfaceData, WeChatBenefitsListCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string erinfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The header fields keep their defaults and BenefitsDetail stays null until the
            // queries below fill them.
            WeChatBenefitsListByType infoData = new WeChatBenefitsListByType();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string cklogmess = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBenefitsListByType:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    return;
                }

                try
                {
                    #region -----检查输入参数、获取会员信息------
                    WeChatMemberCardInfo memberInfo;
                    // Validation runs before condition is read, so a rejected member returns
                    // before any type lookup.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, com);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    int publicid = AppHtml5InterfaceData.publicid;
                    // condition must be non-null here; its vipType selects both the definition row
                    // and the module rows.
                    int vipType = condition.vipType;

                    // 如果会员类型为-1，则取系统会员类型编号小的为默认值
                    if (vipType == -1)
                    {
                        sql.Length = 0;
                        // The ordering sits inside subquery A so that the outer rownum filter
                        // keeps the smallest HYKTYPE; the MySQL branch orders again and uses limit
                        // 1. Example: types 5, 2 and 8 give A in the order 2, 5, 8, and the first
                        // row sets vipType to 2.
                        sql.Append(" select HYKTYPE from (");
                        sql.Append(" select HYKTYPE from WX_HYQYDEF");
                        if (publicid < 9000)
                            sql.Append(" where PUBLICID=").Append(publicid);
                        sql.Append(" order by HYKTYPE");
                        sql.Append(" ) A");
                        // The database system name picks the row-limiting syntax; any name other
                        // than MYSQL gets the rownum form.
                        sql.Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? " order by HYKTYPE limit 1" : " where rownum<=1");

                        com.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                        dr = com.ExecuteReader();
                        // If no definition exists, vipType stays -1 and both later queries filter
                        // on HYKTYPE=-1, so the result keeps its default header and an empty
                        // module list.
                        if (dr.Read())
                        {
                            vipType = DbUtils.GetInt(dr, 0);
                        }
                        // The reader is closed before the same command runs another ExecuteReader
                        // on this connection.
                        dr.Close();
                        com.Parameters.Clear();
                    }

                    sql.Length = 0;
                    // Unlike the type list, this query filters on the type first and adds the
                    // publicid filter only below 9000.
                    sql.Append(" select HYKTYPE,HYKNAME,JS from WX_HYQYDEF where ");
                    sql.Append(" HYKTYPE=").Append(vipType);
                    if (publicid < 9000)
                        sql.Append(" and PUBLICID=").Append(publicid);

                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    // Only the first matching row is read; with no match infoData keeps vipType 0
                    // and empty strings.
                    if (dr.Read())
                    {
                        infoData.vipType = DbUtils.GetInt(dr, 0);
                        infoData.vipTypeName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        infoData.brief = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dr.Close();
                    com.Parameters.Clear();

                    // 赋值会员权益
                    if (infoData.BenefitsDetail == null)
                        infoData.BenefitsDetail = new List<WeChatBenefitsMods>();

                    sql.Length = 0;
                    // The implicit join on MKID matches module settings to module definitions.
                    // Example: publicid 3 and vipType 2 give "... where A.MKID=B.MKID and
                    // A.PUBLICID=3 and A.HYKTYPE=2 order by A.MKID".
                    sql.Append(" select A.MKID,B.MKMC,B.MKIMG,B.JSNR from WX_HYQYDEFMOD A,WX_HYQYMKDEF B");
                    sql.Append(" where A.MKID=B.MKID");
                    if (publicid < 9000)
                        sql.Append(" and A.PUBLICID=").Append(publicid);
                    sql.Append(" and A.HYKTYPE=").Append(vipType);
                    sql.Append(" order by A.MKID");

                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatBenefitsMods WeChatBenefitsModsInfoItem = new WeChatBenefitsMods();
                        infoData.BenefitsDetail.Add(WeChatBenefitsModsInfoItem);

                        WeChatBenefitsModsInfoItem.moduleId = DbUtils.GetInt(dr, 0);
                        WeChatBenefitsModsInfoItem.moduleName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // The raw MKIMG value goes through CrmPubUtils.ImageMakeBuildWildeUrl
                        // before it is stored.
                        WeChatBenefitsModsInfoItem.moduleImage = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        WeChatBenefitsModsInfoItem.content = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    com.Parameters.Clear();
                    #endregion
                }
                catch (Exception exp)
                {
                    erinfo = "微信服务处理出错";

                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + ((MyDbException)exp).Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = erinfo;
                        cklogmess = erinfo + " " + exp.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBenefitsListByType:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + cklogmess + "\r\n");
                    // As in the other methods, this return skips the data assignment but still
                    // closes the connection in the finally.
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (erinfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = erinfo;
            }
            // data holds the header and modules for the requested type, or for the smallest type
            // when -1 was sent.
            AppInterfaceData.data = infoData;
        }
    }

    /// <summary>
    /// 获取会员某年月积分变更记录
    /// </summary>
    public class WeChatConditionOfYearMonthCent
    {
        /// <summary>
        /// The only condition field; it defaults to an empty string and no format is checked in
        /// this class.
        /// </summary>
        public string yearmonth { get; set; }

        //构造函数
        public WeChatConditionOfYearMonthCent()
        {
            yearmonth = string.Empty;
        }
    }
    /// <summary>
    /// 积分变更记录返回
    /// </summary>
    public class WeChatGetCentChange
    {
        /// <summary>
        /// totalCent, count and maxCount default to 0, and CentChangeList stays null until whoever
        /// fills this object allocates it.
        /// </summary>
        public double totalCent { get; set; }
        public int count { get; set; }
        public int maxCount { get; set; }

        /// <summary>
        /// 积分纪录列表
        /// </summary>
        public List<WeChatCentChangeList> CentChangeList { get; set; }

        //构造函数
        public WeChatGetCentChange()
        {
            totalCent = 0;
            count = 0;
            maxCount = 0;
            CentChangeList = null;
        }
    }

    /// <summary>
    /// 积分变更记录表
    /// </summary>
    public class WeChatCentChangeList
    {
        public int storeId { get; set; }
        public string storeName { get; set; }
        public double money { get; set; }
        /// <summary>
        /// cent and time are strings, while money and quantity are numbers, so whatever fills them
        /// decides how points and times are formatted.
        /// </summary>
        public string cent { get; set; }
        public string time { get; set; }
        public int saleBillId { get; set; }
        public int billId { get; set; }
        public double quantity { get; set; }
        public string vipNo { get; set; }
        public int vipType { get; set; }
        public string vipTypeName { get; set; }
        public string cashier { get; set; }

        /// <summary>
        /// 单据商品列表
        /// </summary>
        public List<SaleArticleItem> ArticleItem { get; set; }

        /// <summary>
        /// 单据支付方式列表
        /// </summary>
        public List<SalePayItem> PayItem { get; set; }

        /// <summary>
        /// Numbers start at 0, strings empty and both item lists null, so consumers must allocate
        /// ArticleItem and PayItem before adding.
        /// </summary>
        public WeChatCentChangeList()
        {
            storeId = 0;
            storeName = string.Empty;
            money = 0;
            cent = string.Empty;
            time = string.Empty;
            saleBillId = 0;
            ArticleItem = null;
            PayItem = null;
            billId = 0;
            quantity = 0;
            vipNo = string.Empty;
            vipType = 0;
            vipTypeName = string.Empty;
            cashier = string.Empty;
        }
    }

    public class WeChatGetRecordCon
    {
        public int count { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGetRecordCon()
        {
            // count defaults to 0 when the caller supplies none.
            count = 0;
        }
    }

    /// <summary>
    /// 获取会员变动记录
    /// </summary>
    public class WeChatGetVipCrmCentChangeList_P
    {
        /// <summary>
        /// 查询日期
        /// </summary>
        public string dateBegin { get; set; }

        /// <summary>
        /// 查询日期
        /// </summary>
        public string dateEnd { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGetVipCrmCentChangeList_P()
        {
            // Both dates default to empty strings; this class does not parse or check them.
            dateBegin = string.Empty;
            dateEnd = string.Empty;
        }
    }

    /// <summary>
    /// Public fields with no constructor: strings and items default to null and numbers to 0 until
    /// they are assigned.
    /// </summary>
    public class WeChatGetVipCrmCentChangeList_R
    {
        public string vipNo;
        public string vipName;
        public double totalCent;

        public int vipType;
        public string vipTypeImg;
        public string vipTypeName;

        /// <summary>
        /// Null until assigned; each entry describes one point change with its date, store and
        /// bill.
        /// </summary>
        public List<WeChatGetVipCrmCentChangeItemInfo> items;
    }

    public class WeChatGetVipCrmCentChangeItemInfo
    {
        public string orderdate;          //日期YYYY-MM-DD
        public double changecent;         //变动积分
        public string storeCode;          //门店号
        public string storeName;          //门店名
        public string proctype;           //处理类型
        public string posId;              //POS号
        public int billId;                //单号
        public string brief;              //摘要
        public int pointTypeId;
        public string pointTypeName;
    }
}
