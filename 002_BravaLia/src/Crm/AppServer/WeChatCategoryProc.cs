/*
 * Serves the WeChat front end with category and brand data read from the CRMDB database:
 * first-level categories with their brands and sub-categories, the sub-categories of one category,
 * a single category, brands grouped by initial letter, and one category's brands with per-brand
 * counts. Every method follows one pattern: open a CRMDB connection, build SQL in a reused
 * StringBuilder, log it, then read rows through one command whose reader is closed before the next
 * query runs, and finally put the result object in AppInterfaceData.data. A failure while opening
 * or querying sets apiStatus to 1 with a fixed user message, writes an error log entry tagged with
 * the caller's unionid, and returns early, while a finally block closes the connection. Two
 * methods map the caller to a store through WX_UNION and fall back to the configured store, and
 * only the first-level list is cached, keyed by public account and store.
 */
using System;
using EVVONEX.Pub;
using BFLogFactory;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using BravaLia.Pub;
using CRMAppServerProc.Cache;
using System.Linq;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信分类品牌处理
    /// </summary>
    public class WeChatCategoryProc
    {
        /// <summary>
        /// 微信获取品牌第一层列表数据
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCategoryBrand(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // strErrorMessage is the short text sent back to the client in info, while
            // strDetailsMessage adds the exception message (and sometimes the SQL) and is written
            // only to the error log.
            string strErrorMessage = string.Empty;//提示类详细错误信息
            string strDetailsMessage = string.Empty;//系统类详细错误信息
            // The out parameter is created before anything can fail, so every return path,
            // including the early ones in the catch blocks, hands the caller a response object
            // that already carries a timestamp.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // Stays null until the cache lookup, which may supply the whole result without
            // touching the category tables.
            List<WeChatCategoryBrand> wecharCategoryBrands = null;
            int j = 0;
            string unionid = string.Empty;
            // The connection and command are created outside the try blocks so the catch handlers
            // can still read myCmd.CommandText and the finally block can close myConn.
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            // One builder is shared by every query in the method; each query clears it by setting
            // Length to 0 before appending.
            StringBuilder strSQL = new StringBuilder();

            // Opening has its own try so that a failed open returns at once and never reaches the
            // main try, whose finally would close the connection.
            try
            {
                myConn.Open();//打开数据库链接
            }
            catch (System.Exception Err)
            {
                strErrorMessage = "微信服务处理出错";
                // For MyDbException only the message is logged; any other exception also gets the
                // current SQL text appended, which points to the query that was running.
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    // myCmd.CommandText holds the last SQL assigned, so the log shows which
                    // statement was active when the exception was thrown.
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryBrand:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                // On this early return the response holds apiStatus 1 and the fixed info text, and
                // data is never set.
                return;
            }

            try
            {
                unionid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                // -1 means no store was found for the caller; it is replaced by the configured
                // store further down.
                int filterStoreId = -1;
                // With a null or empty unionid the WX_UNION lookup is skipped and the configured
                // store is used directly.
                if (!string.IsNullOrEmpty(unionid))
                {
                    strSQL.Length = 0;
                    // The null-replacement function name is chosen per database system, so a row
                    // whose MDID is NULL yields -1; single quotes in the unionid are doubled so
                    // the value stays inside its quoted literal.
                    strSQL.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(myConn)) + "(MDID,-1) from WX_UNION where UNIONID='").Append(unionid.Replace("'", "''")).Append("' ");
                    strSQL.Append(" and PUBLICID=").Append(publicid);
                    myCmd.CommandText = strSQL.ToString();

                    //写日志
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    myReader = myCmd.ExecuteReader();
                    // Only the first matching row is read; if WX_UNION has no row for this unionid
                    // and public account, filterStoreId keeps -1.
                    if (myReader.Read())
                    {
                        filterStoreId = DbUtils.GetInt(myReader, 0);
                    }
                    myReader.Close();
                    myCmd.Parameters.Clear();
                }
                // Example: a WX_UNION row with MDID NULL returns -1 through the null function, and
                // a missing row leaves -1 untouched; both cases end with the configured storeId.
                if (filterStoreId == -1)
                {
                    filterStoreId = CrmAppServerPlatform.Config.storeId;
                }
                // The cache is keyed by public account and resolved store, so callers of different
                // stores or accounts never share an entry.
                wecharCategoryBrands = CacheManager.GetCache<List<WeChatCategoryBrand>>("WeChat_GetCategoryBrandList", new string[] { publicid.ToString(), filterStoreId.ToString() });
                // Only a non-empty cached list counts as a hit; returning here inside the try
                // still runs the finally block, which closes the connection.
                if (wecharCategoryBrands != null && wecharCategoryBrands.Count > 0)
                {
                    // This is the only path in the method that sets apiStatus to 0 explicitly.
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = wecharCategoryBrands;
                    return;
                }
                // A cached but empty list is reused here instead of being replaced, and the rows
                // read below are added to it.
                if (wecharCategoryBrands == null) wecharCategoryBrands = new List<WeChatCategoryBrand>();
                strSQL.Length = 0;
                // The category list is not filtered by store or public account; every row of WX_FL
                // is returned, ordered by INX.
                strSQL.Append(" SELECT C.FLID,C.FLMC,C.IMG,C.INX FROM WX_FL C ");
                strSQL.Append(" ORDER BY C.INX ");

                myCmd.CommandText = strSQL.ToString();
                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    WeChatCategoryBrand thisWeChatCategoryBrands = new WeChatCategoryBrand();
                    thisWeChatCategoryBrands.categoryId = DbUtils.GetInt(myReader, 0);
                    // Names are read with the charset flag from configuration and a length
                    // argument of 200, the same as the other text columns in this file that pass
                    // those arguments.
                    thisWeChatCategoryBrands.categoryName = DbUtils.GetString(myReader, 1,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                    thisWeChatCategoryBrands.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    // Every category is tagged with the store that was resolved above, including
                    // the configured fallback.
                    thisWeChatCategoryBrands.storeId = filterStoreId;
                    wecharCategoryBrands.Add(thisWeChatCategoryBrands);
                }
                myReader.Close();
                // For every category two more queries run, one for brands and one for
                // sub-categories; with 5 categories that is 10 queries after the store lookup and
                // the category query.
                if (wecharCategoryBrands != null && wecharCategoryBrands.Count > 0)
                {
                    for (int i = 0; i < wecharCategoryBrands.Count; i++)
                    {
                        
                        //品牌
                        wecharCategoryBrands[i].item = new List<WeChatCategoryBrandItem>();
                        strSQL.Length = 0;
                        strSQL.Append(" select A.SBID,A.SBMC,A.IMG,A.LOGO,A.DZ,A.PHONE,A.IP from WX_SB A");
                        // Brands are limited to the resolved store, the caller's public account
                        // and the current category, and ordered by INX.
                        strSQL.Append(" where A.MDID=").Append(filterStoreId);
                        strSQL.Append(" and A.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        strSQL.Append(" and A.FLID=").Append(wecharCategoryBrands[i].categoryId);
                        strSQL.Append(" order by A.INX");
                        myCmd.CommandText = strSQL.ToString();

                        //写日志
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // The reader from the previous query was closed first, so myCmd can run
                        // this one.
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WeChatCategoryBrandItem thisWeChatCategoryBrandItem = new WeChatCategoryBrandItem();
                            thisWeChatCategoryBrandItem.brandId = DbUtils.GetInt(myReader, 0);
                            thisWeChatCategoryBrandItem.brandName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // Picture and logo are read without the charset and length arguments
                            // and turned into URLs by ImageMakeBuildWildeUrl.
                            thisWeChatCategoryBrandItem.picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2));
                            thisWeChatCategoryBrandItem.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 3));
                            thisWeChatCategoryBrandItem.address = DbUtils.GetString(myReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            thisWeChatCategoryBrandItem.phone = DbUtils.GetString(myReader, 5);
                            thisWeChatCategoryBrandItem.ip = DbUtils.GetString(myReader, 6);
                            wecharCategoryBrands[i].item.Add(thisWeChatCategoryBrandItem);
                        }
                        myReader.Close();

                        //小分类
                        wecharCategoryBrands[i].itemCategory = new List<WeChatLittleCategory>();
                        strSQL.Length = 0;
                        // Sub-categories are linked to the category through WX_XFL_ITEM and are
                        // not filtered by store or public account; the query has no ORDER BY.
                        strSQL.Append(" select A.XFLID,A.XFLMC,A.IMG,B.FLID from WX_XFL A,WX_XFL_ITEM B where A.XFLID=B.XFLID and B.FLID=").Append(wecharCategoryBrands[i].categoryId);

                        myCmd.CommandText = strSQL.ToString();
                        //写日志
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WeChatLittleCategory thisWeChatLittleCategory = new WeChatLittleCategory();
                            thisWeChatLittleCategory.littltCategoryId = DbUtils.GetInt(myReader, 0);
                            thisWeChatLittleCategory.littltCategoryName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            thisWeChatLittleCategory.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            // categoryId comes from WX_XFL_ITEM.FLID, which the WHERE clause makes
                            // equal to the current category.
                            thisWeChatLittleCategory.categoryId = DbUtils.GetInt(myReader, 3);
                            wecharCategoryBrands[i].itemCategory.Add(thisWeChatLittleCategory);
                        }
                        myReader.Close();
                    }
                }
                // Only a non-empty result is cached, so an empty table is queried again on every
                // call.
                if (wecharCategoryBrands.Count > 0)
                {
                    // The key parts match those of the GetCache call above, so the next call for
                    // the same public account and store finds this list.
                    CacheManager.AddCache("WeChat_GetCategoryBrandList", 60, wecharCategoryBrands, new string[] { publicid.ToString(), filterStoreId.ToString() });
                }
            }
            catch (System.Exception Err)
            {
                strErrorMessage = "微信服务处理出错";
                // Same split as in the open handler: the SQL text is logged only for exceptions
                // that are not MyDbException.
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryBrand:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                // Leaving through the catch still runs the finally block, and data stays unset in
                // the response.
                return;
            }
            finally
            {
                // Runs on every exit from the main try, including the cache-hit return and the
                // catch return.
                myConn.Close();
            }
            // strErrorMessage is assigned only in the catch blocks, which return, so a run that
            // reaches this line does not set apiStatus here.
            if (strErrorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErrorMessage;
            }
            // On the database path apiStatus is not assigned, so the response keeps the value
            // CrmAppInterface starts with; data may be an empty list.
            AppInterfaceData.data = wecharCategoryBrands;

        }

        /// <summary>
        /// 获取小分类
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetLittleCategory(out CrmAppInterface AppInterfaceData, WeChatGetLittleCategory condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The message pair follows the same split as in WeChatGetCategoryBrand: short text to
            // the client, detail to the log.
            string strErrorMessage = string.Empty;//提示类详细错误信息
            string strDetailsMessage = string.Empty;//系统类详细错误信息
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // The list is created up front, so a category with no sub-categories still returns an
            // empty list rather than null.
            List<WeChatLittleCategory> wecharLittleCategory = new List<WeChatLittleCategory>();
            int j = 0;
            string unionid = string.Empty;
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            // Opening is kept apart from the query so an open failure returns before the main try
            // and its finally.
            try
            {
                myConn.Open();//打开数据库链接
            }
            catch (System.Exception Err)
            {
                // Error handling matches the other methods: apiStatus 1, fixed info text, log
                // entry tagged WeChatGetLittleCategory with the caller's unionid.
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetLittleCategory:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }

            try
            {

                // The category comes from the request condition, not from the caller's store, and
                // is appended to the SQL as an integer.
                int categoryID = condition.categoryId;//分类ID
                strSQL.Length = 0;
                // INX is selected, though never read, because the query is DISTINCT and is ordered
                // by that column; DISTINCT also merges duplicate join rows when WX_XFL_ITEM links
                // one sub-category to the same category more than once.
                strSQL.Append(" select distinct A.XFLID,A.XFLMC,A.IMG,B.FLID,A.INX from WX_XFL A,WX_XFL_ITEM B where A.XFLID=B.XFLID");
                strSQL.Append(" and B.FLID=").Append(categoryID);
                strSQL.Append(" order by A.INX");
                myCmd.CommandText = strSQL.ToString();

                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                // Each row becomes one sub-category entry; column 4 (INX) is ignored.
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    WeChatLittleCategory thisWeChatLittleCategory = new WeChatLittleCategory();
                    thisWeChatLittleCategory.littltCategoryId = DbUtils.GetInt(myReader, 0);
                    thisWeChatLittleCategory.littltCategoryName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    thisWeChatLittleCategory.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    // categoryId is read from WX_XFL_ITEM.FLID, which the filter fixes to the
                    // requested category.
                    thisWeChatLittleCategory.categoryId = DbUtils.GetInt(myReader, 3);
                    wecharLittleCategory.Add(thisWeChatLittleCategory);
                }
                myReader.Close();
            }
            catch (System.Exception Err)
            {
                // The SQL text is added to the log detail only for exceptions that are not
                // MyDbException.
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetLittleCategory:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection whether the query succeeded, failed or returned from the
                // catch.
                myConn.Close();
            }
            // Reached only after a successful query, since both catch blocks return; apiStatus is
            // not set on this path.
            if (strErrorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErrorMessage;
            }
            // The response data is a list of sub-categories, possibly empty.
            AppInterfaceData.data = wecharLittleCategory;


        }

        /// <summary>
        /// 获取类别列表，仅一级类
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCategoryList(out CrmAppInterface AppInterfaceData, WeChatGetLittleCategory condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strErrorMessage = string.Empty;//提示类详细错误信息
            string strDetailsMessage = string.Empty;//系统类详细错误信息
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // A single category object is returned, not a list; if no row matches, the
            // default-constructed object is sent as is.
            WeChatCategoryBrand wecharAdData = new WeChatCategoryBrand();
            int j = 0;
            string unionid = string.Empty;
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // A failed open logs under the tag WeChatGetCategoryList and returns before the
                // query.
                myConn.Open();//打开数据库链接
            }
            catch (System.Exception Err)
            {
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                // The log entry carries the caller's unionid even though this method does not use
                // it in any query.
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }

            try
            {

                // The requested category ID comes from the condition and is used as an integer
                // literal in the WHERE clause.
                int categoryID = condition.categoryId;//分类ID
                strSQL.Length = 0;
                // FLID is expected to match at most one row; only the first row is read below.
                strSQL.Append(" select FLID,FLMC,IMG from WX_FL where FLID=").Append(categoryID);
                myCmd.CommandText = strSQL.ToString();
                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                // When no row matches, categoryId, categoryName and image keep whatever
                // WeChatCategoryBrand gives them on construction.
                if (myReader.Read())
                {
                    wecharAdData.categoryId = DbUtils.GetInt(myReader, 0);
                    wecharAdData.categoryName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    // The image path is turned into a URL by ImageMakeBuildWildeUrl, as for the
                    // other category images in this file.
                    wecharAdData.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                }
                myReader.Close();

            }
            catch (System.Exception Err)
            {
                // Same error handling as the other methods: fixed info text and apiStatus 1, SQL
                // text logged only for non-MyDbException errors.
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }
            finally
            {
                // The connection is closed on every exit from the query block.
                myConn.Close();
            }
            if (strErrorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErrorMessage;
            }
            // data holds a single WeChatCategoryBrand, without brand or sub-category lists.
            AppInterfaceData.data = wecharAdData;
        }

        /// <summary>
        /// 微信获取品牌列表 字母顺序
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBrandListLetter(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strErrorMessage = string.Empty;//提示类详细错误信息
            string strDetailsMessage = string.Empty;//系统类详细错误信息
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // wecharBrandListLetter is the object returned in data; its BrandListLetter list holds
            // one entry per initial letter.
            BrandProcLetter wecharBrandListLetter = new BrandProcLetter();
            BrandProcListLetter oBrandProcListLetter = new BrandProcListLetter();
            BrandDetailList2 oBrandList2 = new BrandDetailList2();
            int j=0;
            string unionid = string.Empty;
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();

            try
            {
                // A failed open returns with apiStatus 1 before any store lookup.
                myConn.Open();//打开数据库链接
            }
            catch (System.Exception Err)
            {
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetBrandListLetter:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }

            try
            {
                // Unlike WeChatGetCategoryBrand, the WX_UNION lookup always runs here; a null
                // unionid becomes an empty string before quoting, so the query still runs and
                // normally finds no row.
                unionid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                int filterStoreId = -1;
                strSQL.Length = 0;
                // Single quotes in the unionid are doubled so it cannot end the quoted literal; a
                // NULL MDID comes back as -1 through the null function.
                strSQL.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(myConn)) + "(MDID,-1) from WX_UNION where UNIONID='").Append((unionid ?? string.Empty).Replace("'", "''")).Append("' ");
                strSQL.Append(" and PUBLICID=").Append(publicid);
                myCmd.CommandText = strSQL.ToString();

                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                // Only the first row is read; with no matching row filterStoreId keeps -1.
                if (myReader.Read())
                {
                    filterStoreId = DbUtils.GetInt(myReader, 0);
                }
                myReader.Close();
                myCmd.Parameters.Clear();
                // Both the no-row case and the NULL-MDID case fall back to the configured store.
                if (filterStoreId == -1)
                {
                    filterStoreId = CrmAppServerPlatform.Config.storeId;
                }
                // The outer list is created before the letter query so the response carries an
                // empty list when no brand matches.
                if (wecharBrandListLetter.BrandListLetter == null) wecharBrandListLetter.BrandListLetter = new List<BrandProcListLetter>();
                if (oBrandProcListLetter.BrandList == null) oBrandProcListLetter.BrandList = new List<BrandDetailList2>();

                strSQL.Length = 0;
                // Brands are grouped by the uppercase first character of YWM and counted per
                // group; the store ID is compared as a quoted literal. Example: YWM values
                // "apple", "Avis" and "bose" give the rows A with 2 and B with 1.
                strSQL.Append(" select Upper(substr(YWM,1,1)) LETTER,count(1) from WX_LCSB A,WX_SB B WHERE A.SBID=B.SBID  and A.MDID='").Append(filterStoreId).Append("'");
                strSQL.Append(" and B.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                // Grouping and ordering both use the same expression as the selected LETTER
                // column, so letters come back in sorted order.
                strSQL.Append(" group by Upper(substr(YWM,1,1))");
                strSQL.Append(" order by Upper(substr(YWM,1,1))");
                myCmd.CommandText = strSQL.ToString();

                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    BrandProcListLetter thisWeChatBrandListLetter = new BrandProcListLetter();
                    // Letter holds the grouped character and SL its brand count from the second
                    // column.
                    thisWeChatBrandListLetter.Letter = DbUtils.GetString(myReader, 0);
                    thisWeChatBrandListLetter.SL = DbUtils.GetInt(myReader, 1);
                    wecharBrandListLetter.BrandListLetter.Add(thisWeChatBrandListLetter);
                }
                myReader.Close();


                // One extra query runs per letter to fill its brand list; 26 letters mean 26 more
                // queries.
                for (int i = 0; i < wecharBrandListLetter.BrandListLetter.Count; i++)
                {
                    // Each letter gets its own empty list first, so a letter whose brand query
                    // returns nothing still has a non-null list.
                    if (wecharBrandListLetter.BrandListLetter[i].BrandList == null) wecharBrandListLetter.BrandListLetter[i].BrandList = new List<BrandDetailList2>();
                    myCmd.Parameters.Clear();
                    strSQL.Length = 0;
                    // Brands under each letter are selected by store, public account and first letter,
                    // ordered by INX. The letter is escaped the same way as the unionid because it
                    // is placed inside a quoted literal.
                    strSQL.Append(" select B.SBID,B.SBMC from WX_LCSB A,WX_SB B where A.SBID=B.SBID and A.MDID='").Append(filterStoreId).Append("' and B.PUBLICID=").Append(AppHtml5InterfaceData.publicid).Append(" and  Upper(substr(YWM,1,1))='").Append((wecharBrandListLetter.BrandListLetter[i].Letter ?? string.Empty).Replace("'", "''")).Append("'");
                    strSQL.Append(" order by B.INX");
                    // The per-letter query uses the same join and filters as the counting query,
                    // so its row count normally equals the letter's SL.
                    myCmd.CommandText = strSQL.ToString();
                    //写日志
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    myReader = myCmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        BrandDetailList2 BrandDetailList2 = new BrandDetailList2();
                        BrandDetailList2.Sbid = DbUtils.GetInt(myReader, 0);
                        // Only the brand ID and name are read for this view; the name is read
                        // without the charset and length arguments.
                        BrandDetailList2.Sbmc = DbUtils.GetString(myReader, 1);
                        wecharBrandListLetter.BrandListLetter[i].BrandList.Add(BrandDetailList2);
                    }
                    // Closing each reader before the next loop pass lets the same command run the
                    // next letter's query.
                    myReader.Close();
                }

            }
            catch (System.Exception Err)
            {
                // Any failure during the lookup or either query logs under the tag
                // WeChatGetBrandListLetter and returns without data.
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetBrandListLetter:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection on every path out of the query block.
                myConn.Close();
            }
            if (strErrorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErrorMessage;
            }
            // data holds the letter-grouped object; it is set only after all queries succeed.
            AppInterfaceData.data = wecharBrandListLetter;
        }

        /// <summary>
        /// 获取品牌详情数据
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCategoryBrandDetail(out CrmAppInterface AppInterfaceData, WeChatGetLittleCategory condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strErrorMessage = string.Empty;//提示类详细错误信息
            string strDetailsMessage = string.Empty;//系统类详细错误信息
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // A single category object is filled with its header, its brands and its
            // sub-categories.
            WeChatCategoryBrand wecharBrands = new WeChatCategoryBrand();
            int j = 0;
            string unionid = string.Empty;
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();

            try
            {
                // A failed open returns with apiStatus 1; note that this method's log entries
                // carry the tag WeChatGetCategoryBrandList.
                myConn.Open();//打开数据库链接
            }
            catch (System.Exception Err)
            {
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryBrandList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }

            try
            {

                // Every query in this method is driven by the requested category ID alone; store
                // and public account are not used.
                int categoryID = condition.categoryId;//分类ID
                strSQL.Length = 0;
                //图文简介数据
                strSQL.Append("select distinct C.FLID,C.FLMC,C.IMG from WX_FL C where C.FLID=").Append(categoryID);
                myCmd.CommandText = strSQL.ToString();
                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                if (myReader.Read())
                {
                    wecharBrands.categoryId = DbUtils.GetInt(myReader, 0);
                    wecharBrands.categoryName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    wecharBrands.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                }
                myReader.Close();

                //品牌
                if (wecharBrands.item == null)
                {
                    // The brand list is created only if WeChatCategoryBrand did not already
                    // provide one.
                    wecharBrands.item = new List<WeChatCategoryBrandItem>();
                }
                strSQL.Length = 0;
                // Brands are selected by category only, ordered by INX, and include the CONTENT
                // column that the list views in this file do not read.
                strSQL.Append(" select SBID,SBMC,IMG,CONTENT,LOGO,DZ,PHONE,IP from WX_SB ");
                strSQL.Append(" where FLID=").Append(categoryID).Append(" order by INX");
                myCmd.CommandText = strSQL.ToString();
                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    WeChatCategoryBrandItem thisWeChatCategoryBrandItem = new WeChatCategoryBrandItem();
                    thisWeChatCategoryBrandItem.brandId = DbUtils.GetInt(myReader, 0);
                    thisWeChatCategoryBrandItem.brandName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    thisWeChatCategoryBrandItem.picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2));
                    // CONTENT is read with a length argument of 100000 instead of the 200 used for
                    // names and addresses.
                    thisWeChatCategoryBrandItem.content = DbUtils.GetString(myReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100000);
                    thisWeChatCategoryBrandItem.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 4));
                    thisWeChatCategoryBrandItem.address = DbUtils.GetString(myReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    thisWeChatCategoryBrandItem.phone = DbUtils.GetString(myReader, 6);
                    thisWeChatCategoryBrandItem.ip = DbUtils.GetString(myReader, 7);
                    wecharBrands.item.Add(thisWeChatCategoryBrandItem);
                }
                myReader.Close();
                // One count query runs per brand; j is reused as the loop index and also indexes
                // the brand whose count is set.
                for (j = 0; j < wecharBrands.item.Count; j++)
                {
                    strSQL.Length = 0;
                    strSQL.Append(" select count(1)");
                    // The count covers only WX_SBDYJL rows for this brand with STATUS 0, as the
                    // existing note on the next line says.
                    strSQL.Append(" from WX_SBDYJL where SBID=").Append(wecharBrands.item[j].brandId);
                    //增加有效状态拦截
                    strSQL.Append(" and STATUS=0");
                    myCmd.CommandText = strSQL.ToString();
                    //写日志
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    myReader = myCmd.ExecuteReader();
                    // count(1) always returns one row, so collectionCount is set for every brand,
                    // 0 when no row matches.
                    if (myReader.Read())
                    {
                        wecharBrands.item[j].collectionCount = DbUtils.GetInt(myReader, 0);
                    }
                    myReader.Close();
                }


                //小分类
                if (wecharBrands.itemCategory == null)
                {
                    // The sub-category list is created only if WeChatCategoryBrand did not already
                    // provide one.
                    wecharBrands.itemCategory = new List<WeChatLittleCategory>();
                }
                strSQL.Length = 0;
                // Same join as in WeChatGetCategoryBrand: sub-categories are linked to the
                // category through WX_XFL_ITEM, with no ORDER BY.
                strSQL.Append(" select A.XFLID,A.XFLMC,A.IMG,B.FLID from WX_XFL A,WX_XFL_ITEM B where A.XFLID=B.XFLID and B.FLID=").Append(categoryID);
                myCmd.CommandText = strSQL.ToString();
                //写日志
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    WeChatLittleCategory thisWeChatLittleCategory = new WeChatLittleCategory();
                    thisWeChatLittleCategory.littltCategoryId = DbUtils.GetInt(myReader, 0);
                    thisWeChatLittleCategory.littltCategoryName = DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    thisWeChatLittleCategory.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    thisWeChatLittleCategory.categoryId = DbUtils.GetInt(myReader, 3);
                    wecharBrands.itemCategory.Add(thisWeChatLittleCategory);
                }
                myReader.Close();
            }
            catch (System.Exception Err)
            {
                // Errors from any of the four query stages end here; data keeps nothing even if
                // earlier stages had already filled parts of the object.
                strErrorMessage = "微信服务处理出错";
                if (Err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErrorMessage;
                    strDetailsMessage = strErrorMessage + " " + Err.Message + " " + myCmd.CommandText;
                }
                //写日志
                CrmPubUtils.WriteErrorLog("WeChatGetCategoryBrandList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + strDetailsMessage + "\r\n");
                return;
            }
            finally
            {
                // The connection is closed on every exit, including the return inside the catch
                // block.
                myConn.Close();
            }
            if (strErrorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErrorMessage;
            }
            // data holds the category header, its brands with their counts, and its
            // sub-categories.
            AppInterfaceData.data = wecharBrands;
        }
    }
}
