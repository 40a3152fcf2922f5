/*
 * Serves WeChat and app requests for store data from the CRMDB database: store lists by city, one
 * store, one store's details, the city list, a store's floors with brands and images, a
 * CHILEDMCHID lookup, and changing the store saved for a user. Every public method follows the
 * same shape: it fills a new CrmAppInterface, opens one connection, and runs SQL built in a
 * StringBuilder on one reused DbCommand. On any exception it sets apiStatus 1, writes an error log
 * and returns, while a finally block closes the connection. Several reads go through CacheManager
 * under a key name plus publicId and a second id, and only non-empty results are stored. The
 * user's saved store is the MDID of a WX_UNION row keyed by PUBLICID and UNIONID; a missing row or
 * a null MDID falls back to Config.storeId, and it is written by an update followed, when no row
 * matched, by an insert, inside a transaction.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Data.Common;
using BravaLia.Pub;
using System.Collections.Generic;
using BravaLia;
using Newtonsoft.Json;
using System.ServiceModel;
using MyDbException = EVVONEX.Pub.MyDbException;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 门店信息处理
    /// </summary>
    public class WeChatStoreInfoProc
    {

        /// <summary>
        /// Adds one string parameter to cmd and returns the placeholder text that the caller
        /// appends to its SQL. The parameter's DbType is String, and a null value is sent as an
        /// empty string. Callers clear cmd.Parameters before building each statement, because the
        /// following statements add the same names, such as unionid and openid, again.
        /// </summary>
        private static string AddStringParameter(DbCommand cmd, string name, string value)
        {
            // Oracle is recognised only by the runtime type name of the connection class starting
            // with "Oracle", in any letter case. A command that has no connection yet is treated
            // as non-Oracle and gets the "@" form.
            bool isOracle = cmd.Connection != null && cmd.Connection.GetType().Name.StartsWith("Oracle", StringComparison.OrdinalIgnoreCase);
            string marker = isOracle ? ":" : "@";
            DbParameter param = cmd.CreateParameter();
            // The two styles differ in how the parameter is named. For Oracle the parameter is
            // registered under the bare name while the SQL uses ":name"; for other providers both
            // use "@name". Example: the name "openid" gives a parameter "openid" and the
            // placeholder ":openid" on Oracle, and "@openid" for both on other providers.
            param.ParameterName = isOracle ? name : marker + name;
            param.DbType = DbType.String;
            // Substituting an empty string means a missing unionid or openid still binds a value
            // instead of leaving the parameter without one.
            param.Value = value ?? string.Empty;
            cmd.Parameters.Add(param);
            return marker + name;
        }
       
        /// <summary>
        ///微信门店列表
        /// </summary>
        /// <param name="submitData">类型-1全国 否则取相应编号</param>
        public static void
            WeChatGetStoreInfo(out CrmAppInterface AppInterfaceData, WeChatGetStoreList submitData,AppHtml5Interface AppHtml5InterfaceData)
        {
            // rightString holds the short error text shown to the caller and _Err the longer text
            // written to the error log. Both start empty and are set only inside the catch blocks.
            string rightString = string.Empty;
            string _Err = string.Empty;
            // AppInterfaceData is an out parameter, so it is created before anything can fail.
            // Every exit, including the connection failure below, hands back this object with at
            // least its timestamp set.
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is the local time at the start of the call, converted by
            // CrmEnCryptUtils.ConvertDateTimeInt.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatStoreList retInfo = new WeChatStoreList();
            // The connection, command, reader and SQL builder are shared by every query in this
            // method. Each query resets strSql.Length to 0 and replaces CommandText instead of
            // creating a new command.
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            // Opening has its own try block, so a connection failure is reported and returns
            // before any query runs. The finally block further down covers only the work done
            // after a successful open.
            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                // MyDbException messages are logged on their own, while other exceptions also log
                // the current CommandText. On this path no SQL has been assigned yet, so that text
                // is empty.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                int cityid = submitData.cityId;
                // retInfo was just created, so StoreList is created here unless the
                // WeChatStoreList constructor already made one. From here on StoreList is not
                // null, which the early return for an empty result relies on.
                if (retInfo.StoreList == null)
                    retInfo.StoreList = new List<WeChatStoreLists>();

                
                // The cache key is publicId plus cityId, so "all cities" (-1) and each single city
                // are cached separately. WeChatGetStoreInfoMC uses its own key name.
                List<WeChatStoreLists> cacheData = CRMAppServerProc.Cache.CacheManager.GetCache<List<WeChatStoreLists>>("WeChat_GetStoreList", publicId.ToString(), cityid.ToString());
                // A cache hit skips the database entirely, and an empty cached list counts as a
                // miss. AddCache below is called only for a non-empty list, so a public account or
                // city with no visible stores goes to the database on every call.
                if (cacheData == null || cacheData.Count == 0)
                {
                    strSql.Length = 0;

                    strSql.Append(" select A.MDID,A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,B.NAME as CSMC,A.MDMC_SHOW");
                    // The join is written two ways: MySQL gets a LEFT JOIN, and every other system
                    // gets the Oracle "(+)" outer-join form. Either way a store whose CITYID has
                    // no CITY row still comes back, with no city name.
                    if (DbUtils.GetDbSystemName(_Con) == "MYSQL")
                    {
                        strSql.Append(" from WX_MDDY A left join CITY B on  A.CITYID=B.ID WHERE A.BJ_SHOW=0");
                    }
                    else
                    {
                        strSql.Append(" from WX_MDDY A,CITY B where A.CITYID=B.ID(+) and BJ_SHOW=0");
                    }

                    // publicid is an int, so its digits go straight into the SQL text. Only string
                    // values pass through AddStringParameter.
                    strSql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                    // Example: cityId 310 appends " and A.CITYID=310", while cityId -1 appends
                    // nothing, so every visible store of the public account is listed. Results are
                    // ordered by A.MDID, and that is the order that gets cached.
                    if (cityid != -1)
                    {
                        strSql.Append(" and A.CITYID=").Append(cityid);
                    }
                    strSql.Append(" order by A.MDID");
                    _Cmd.CommandText = strSql.ToString();
                    // Every statement is written to the SQL log before it runs. A failing
                    // statement therefore shows up in that log even when the error path logs only
                    // the exception message.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    while (_Reader.Read())
                    {
                        // On a cache miss cacheData is still null, so the list is created on the
                        // first row. With zero rows it stays null, and the checks after the loop
                        // treat that the same as an empty list.
                        if (cacheData == null)
                        {
                            cacheData = new List<WeChatStoreLists>();
                        }
                        WeChatStoreLists info = new WeChatStoreLists();
                        cacheData.Add(info);
                        // Columns are read by position, so these indexes must match the select
                        // list above: 0 is MDID, 3 ADDRESS, 8 PHONE, 14 and 15 LAT and LEN, 16
                        // TITLE, 18 CITYID, 19 the CSMC alias and 20 MDMC_SHOW. Adding or
                        // reordering a column in the select shifts every later index.
                        info.storeId = DbUtils.GetInt(_Reader, 0);
                        info.storeName = DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.icon = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200));//生成图片 根据长宽配置
                        info.telephone = DbUtils.GetString(_Reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.addr = DbUtils.GetString(_Reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        info.latitude = DbUtils.GetDouble(_Reader, 14);
                        info.longitude = DbUtils.GetDouble(_Reader, 15);
                        info.title = DbUtils.GetString(_Reader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        info.cityId = DbUtils.GetInt(_Reader, 18);
                        info.cityName = DbUtils.GetString(_Reader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.storeShowName = DbUtils.GetString(_Reader, 20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        
                    }
                    // The reader is closed before the next statement runs on the same connection.
                    // The user lookup below reuses _Cmd and _Reader, and many providers refuse a
                    // second ExecuteReader on a connection while a reader is still open.
                    _Reader.Close();

                    if (cacheData != null && cacheData.Count > 0)
                    {
                        // The list is cached under publicId and cityId, with 30 passed as the
                        // second AddCache argument where the detail and city caches pass 60.
                        CRMAppServerProc.Cache.CacheManager.AddCache("WeChat_GetStoreList", 30, (object)cacheData,
                            publicId.ToString(), cityid.ToString());
                    }
                    
                }
                // An empty result counts as success, not as an error: apiStatus 0 and a
                // WeChatStoreList whose StoreList is empty. The return skips the user lookup and
                // the WX_UNION write, and the finally block still closes the connection.
                if (cacheData == null || cacheData.Count == 0)
                {
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = retInfo;
                    return;
                }

                // Each cached item is copied into a new object, so the range and defaultFlag
                // values set below are written to these copies, not to the objects held in
                // cacheData. range and defaultFlag themselves are not copied; they start from
                // whatever a new WeChatStoreLists holds.
                foreach (WeChatStoreLists item in cacheData)
                {
                    WeChatStoreLists info = new WeChatStoreLists();
                    info.storeId = item.storeId;
                    info.storeName = item.storeName;
                    info.icon = item.icon;
                    info.telephone = item.telephone;
                    info.addr = item.addr;
                    info.latitude = item.latitude;
                    info.longitude = item.longitude;
                    info.title = item.title;
                    info.cityId = item.cityId;
                    info.cityName = item.cityName;
                    info.storeShowName = item.storeShowName;
                    retInfo.StoreList.Add(info);
                }

                
                // storeId -1 means no saved store was found. When unionid is empty the lookup is
                // skipped, and -1 leads straight to the configured default.
                int storeId = -1;
                if (!string.IsNullOrEmpty(AppHtml5InterfaceData.unionid))
                {
                    // Parameters are cleared before AddStringParameter adds unionid, so the
                    // command carries only the parameter of this statement.
                    _Cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // DbUtils supplies the null-substitution function name for this database
                    // system, so a row whose MDID is null yields -1, the same value as having no
                    // row at all. If several rows match, only the first is read.
                    strSql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(_Con)) + "(MDID,-1) from WX_UNION where UNIONID=").Append(AddStringParameter(_Cmd, "unionid", unionid)).Append(" ");
                    strSql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");

                    _Reader = _Cmd.ExecuteReader();
                    if (_Reader.Read())
                    {
                        storeId = DbUtils.GetInt(_Reader, 0);
                    }
                    _Reader.Close();

                }

                // Both "no row" and "null MDID" end here and fall back to
                // CrmAppServerPlatform.Config.storeId. Example: a user with no WX_UNION row and a
                // configured storeId of 12 gets store 12 marked as default, provided store 12 is
                // in this list.
                if (storeId == -1)
                {
                    storeId = CrmAppServerPlatform.Config.storeId;
                }

                // defaultFlag records whether any listed store matched storeId, and storeNewId
                // holds the store to save in WX_UNION when none did.
                int defaultFlag = 0;
                int storeNewId = 0;
                for (int i = 0; i < retInfo.StoreList.Count; i++)
                {
                    // Distance is computed only when both request coordinates are non-zero, so a
                    // request at exactly latitude 0 or longitude 0 is treated as having no
                    // position. GetDistance receives longitude before latitude for both points,
                    // and its result is divided by 1000 before it is stored in range.
                    if (submitData.latitude != 0 && submitData.longitude != 0)
                        retInfo.StoreList[i].range = CrmPubUtils.GetDistance(submitData.longitude, submitData.latitude, retInfo.StoreList[i].longitude, retInfo.StoreList[i].latitude) / 1000;
                    // Every store that does not match is set to 0 explicitly, so each returned
                    // item's flag reflects this call alone.
                    if (retInfo.StoreList[i].storeId == storeId)
                    {
                        retInfo.StoreList[i].defaultFlag = 1;
                        defaultFlag = 1;
                    }
                    else
                    {
                        retInfo.StoreList[i].defaultFlag = 0;
                    }
                }

                // OrderBy is a stable sort, so stores with equal range keep their MDID order. When
                // no coordinates were sent, every range keeps the same starting value and the list
                // stays in MDID order. The sorted copy replaces StoreList, which is what puts the
                // nearest store at index 0 below.
                retInfo.StoreList = retInfo.StoreList.OrderBy(s => s.range).ToList();

                // The saved store is rewritten only when none of the listed stores matched it and
                // the caller has a unionid. Example: a user saved at store 7 asks for a city whose
                // list holds stores 3 and 9. Neither is 7, so the first store after sorting
                // becomes the new saved store: the nearest one when coordinates were sent,
                // otherwise the lowest MDID.
                if (defaultFlag == 0 && !string.IsNullOrEmpty(AppHtml5InterfaceData.unionid))
                {
                    // The list cannot be empty here, because the empty case returned earlier, so
                    // storeNewId is always taken from a listed store.
                    if (retInfo.StoreList.Count > 0)
                        storeNewId = retInfo.StoreList[0].storeId;

                    // The update and the possible insert run in one transaction. _Cmd.Transaction
                    // must be set because ADO.NET providers generally require a command on a
                    // connection with an open transaction to be enlisted in it.
                    DbTransaction _Trans = _Con.BeginTransaction();
                    try
                    {
                        _Cmd.Transaction = _Trans;
                        _Cmd.Parameters.Clear();
                        strSql.Length = 0;
                        // The update matches OPENID, UNIONID and PUBLICID together;
                        // ExecuteNonQuery returns the number of affected rows.
                        strSql.Append(" update WX_UNION set");
                        strSql.Append(" MDID=").Append(storeNewId);
                        strSql.Append(" where OPENID=").Append(AddStringParameter(_Cmd, "openid", openid));
                        strSql.Append(" and UNIONID = ").Append(AddStringParameter(_Cmd, "unionid", unionid));
                        strSql.Append(" and PUBLICID = ").Append(publicId);
                        _Cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                        // Zero affected rows means this user has no row under this public account
                        // with this openid, so one is inserted with the same values. Example: on a
                        // first visit the update touches 0 rows, and the insert adds (publicId,
                        // unionid, openid, storeNewId).
                        if (_Cmd.ExecuteNonQuery() == 0)
                        {
                            // Parameters are cleared again because the insert adds unionid and
                            // openid under the same names.
                            _Cmd.Parameters.Clear();
                            strSql.Length = 0;
                            strSql.Append(" insert into WX_UNION(PUBLICID,UNIONID,OPENID,MDID)");
                            strSql.Append(" values(").Append(publicId);
                            strSql.Append(",").Append(AddStringParameter(_Cmd, "unionid", unionid));
                            strSql.Append(",").Append(AddStringParameter(_Cmd, "openid", openid));
                            strSql.Append(",").Append(storeNewId);
                            strSql.Append(")");
                            _Cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                            _Cmd.ExecuteNonQuery();
                        }
                        if (rightString.Length > 0)
                            _Trans.Rollback();
                        else
                        {
                            _Trans.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the update or the insert rolls the transaction back
                        // before it is reported. The return leaves AppInterfaceData.data unset,
                        // even though the store list was already built, and the outer finally
                        // still closes the connection.
                        _Trans.Rollback();

                        rightString = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = rightString;
                            _Err = rightString + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = rightString;
                            _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                        return;
                    }
                }

            }

            catch (Exception ex)
            {
                // Exceptions from the reads, the cache or the list building land here. apiStatus
                // becomes 1 with the general error text, and the log line carries the unionid and,
                // for non-MyDbException failures, the last SQL assigned to _Cmd.
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                // The finally block runs on every exit from the try block, including the early
                // returns, so the connection is closed on all of those paths.
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            // data is assigned only on this path; every error return above leaves it unset.
            // apiStatus keeps the value a new CrmAppInterface holds unless an error set it to 1.
            AppInterfaceData.data = retInfo;
        }


        /// <summary>
        ///微信门店列表(门店)
        /// </summary>
        /// <param name="submitData">类型-1全国 否则取相应编号</param>
        public static void
            WeChatGetStoreInfoMC(out CrmAppInterface AppInterfaceData, WeChatGetStoreList submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Builds the same kind of store list as WeChatGetStoreInfo but stops after copying it:
            // no distance, no sorting, no default flag and no WX_UNION lookup or write, so the
            // result stays in MDID order. Its errors are logged under the WeChatGetStoreInfo
            // label, so the log does not tell the two methods apart.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatStoreList retInfo = new WeChatStoreList();
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                int cityid = submitData.cityId;
                if (retInfo.StoreList == null)
                    retInfo.StoreList = new List<WeChatStoreLists>();


                // This uses its own "WeChat_GetStoreListMC" key, separate from WeChatGetStoreInfo,
                // because the two methods build different store lists.
                List<WeChatStoreLists> cacheData = CRMAppServerProc.Cache.CacheManager.GetCache<List<WeChatStoreLists>>("WeChat_GetStoreListMC", publicId.ToString(), cityid.ToString());
                if (cacheData == null || cacheData.Count == 0)
                {
                    strSql.Length = 0;
                    strSql.Append(" select A.MDID,A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,B.NAME as CSMC,A.MDMC_SHOW");
                    // This query uses an inner comma join on CITY on every database system. Unlike
                    // WeChatGetStoreInfo, a store whose CITYID has no CITY row is left out.
                    strSql.Append(" from WX_MDDY A,CITY B where A.CITYID=B.ID and BJ_SHOW=0");
                    // DbUtils.SpellSqlParameter appends the PUBLICID condition, and
                    // AddIntInputParameterAndValue below binds the value under the name
                    // "PUBLICID". The two names must stay the same for the value to reach the
                    // condition.
                    DbUtils.SpellSqlParameter(_Con, strSql, " and ", "A.PUBLICID", "=", "PUBLICID");

                    if (cityid != -1)
                    {
                        strSql.Append(" and A.CITYID=").Append(cityid);
                    }
                    strSql.Append(" order by A.MDID");
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    // The parameter is added just before ExecuteReader. This command has held no
                    // parameters yet, so no Clear is needed first.
                    DbUtils.AddIntInputParameterAndValue(_Cmd, "PUBLICID", publicId);
                    _Reader = _Cmd.ExecuteReader();
                    while (_Reader.Read())
                    {
                        if (cacheData == null)
                        {
                            cacheData = new List<WeChatStoreLists>();
                        }
                        WeChatStoreLists info = new WeChatStoreLists();
                        cacheData.Add(info);
                        info.storeId = DbUtils.GetInt(_Reader, 0);
                        info.storeName = DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.icon = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200));//生成图片 根据长宽配置
                        info.telephone = DbUtils.GetString(_Reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.addr = DbUtils.GetString(_Reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        info.latitude = DbUtils.GetDouble(_Reader, 14);
                        info.longitude = DbUtils.GetDouble(_Reader, 15);
                        info.title = DbUtils.GetString(_Reader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        info.cityId = DbUtils.GetInt(_Reader, 18);
                        info.cityName = DbUtils.GetString(_Reader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        info.storeShowName = DbUtils.GetString(_Reader,20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                    }
                    _Reader.Close();

                    // As in WeChatGetStoreInfo, only a non-empty list is cached, with 30 passed as
                    // the second AddCache argument.
                    if (cacheData != null && cacheData.Count > 0)
                    {
                        CRMAppServerProc.Cache.CacheManager.AddCache("WeChat_GetStoreListMC", 30, (object)cacheData,
                            publicId.ToString(), cityid.ToString());
                    }
                    
                }
                if (cacheData == null || cacheData.Count == 0)
                {
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = retInfo;
                    return;
                }

                foreach (WeChatStoreLists item in cacheData)
                {
                    WeChatStoreLists info = new WeChatStoreLists();
                    info.storeId = item.storeId;
                    info.storeName = item.storeName;
                    info.icon = item.icon;
                    info.telephone = item.telephone;
                    info.addr = item.addr;
                    info.latitude = item.latitude;
                    info.longitude = item.longitude;
                    info.title = item.title;
                    info.cityId = item.cityId;
                    info.cityName = item.cityName;
                    info.storeShowName = item.storeShowName;
                    retInfo.StoreList.Add(info);
                }

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            AppInterfaceData.data = retInfo;
        }

        /// <summary>
        ///微信门店列表(门店)
        /// </summary>
        /// <param name="submitData">门店ID</param>
        public static void
            WeChatGetStoreInfoDefault(out CrmAppInterface AppInterfaceData, WeChatGetStoreListDefault submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns one store, matched on submitData.mdId, the session publicid and the city
            // unless cityId is -1, without reading or writing any cache.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatStoreLists retInfo = null;
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                int cityid = submitData.cityId;
                int storeId = submitData.mdId;
                // retInfo is always a new WeChatStoreLists when the query runs. A store that is
                // not found therefore comes back as an object with unset fields and no error
                // status, not as null.
                if (retInfo == null)
                    retInfo = new WeChatStoreLists();


                {
                    _Cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The select list and column positions are the same as in the list queries,
                    // but only some columns are read: coordinates and title are not filled in for
                    // this single-store result.
                    strSql.Append(" select A.MDID,A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,B.NAME as CSMC,A.MDMC_SHOW");
                    strSql.Append(" from WX_MDDY A,CITY B where A.CITYID=B.ID and BJ_SHOW=0");

                    strSql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                    // The filters combine, so a store outside the given city returns no row even
                    // when mdId is right. Example: mdId 5 with cityId 2, while store 5 is in city
                    // 3, gives the empty object.
                    strSql.Append(" and A.MDID=").Append(storeId);

                    if (cityid != -1)
                    {
                        strSql.Append(" and A.CITYID=").Append(cityid);
                    }
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    if (_Reader.Read())
                    {

                        retInfo.storeId = DbUtils.GetInt(_Reader, 0);
                        retInfo.storeName = DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        retInfo.icon = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200));//生成图片 根据长宽配置
                        retInfo.telephone = DbUtils.GetString(_Reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        retInfo.addr = DbUtils.GetString(_Reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.cityId = DbUtils.GetInt(_Reader, 18);
                        retInfo.cityName = DbUtils.GetString(_Reader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        retInfo.storeShowName = DbUtils.GetString(_Reader,20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        
                    }
                    _Reader.Close();

                    

                }
                
                    

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            AppInterfaceData.data = retInfo;
        }


        /// <summary>
        ///微信门店详情
        /// </summary>
        /// <param name="condition">门店id</param>
        public static void
            WeChatGetStoreInfoDetail(out CrmAppInterface AppInterfaceData, WeChatConditionOfId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the detail view of one store by condition.id, cached for each public account
            // and store id.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            WeChatStoreDetail retInfo = null;
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfoDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                int id = condition.id;
                // publicId is a string here and is used only as part of the cache key. The SQL
                // matches on A.MDID alone.
                string publicId = AppHtml5InterfaceData.publicid.ToString();

                // A cached detail skips the query. retInfo is null both on a cold cache and when
                // the store is unknown, so an unknown id queries the database on every call.
                retInfo = CRMAppServerProc.Cache.CacheManager.GetCache<WeChatStoreDetail>("WeChat_GetStoreDetail", publicId.ToString(), id.ToString());
                if (retInfo == null)
                {
                    _Cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // This select starts at MDMC instead of MDID, so every position is one lower
                    // than in the list queries: LAT is 13 and LEN is 14 here. A.MDNR appears
                    // twice, at 12 and at 19, and position 19 is the one read into brief.
                    strSql.Append(" select A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,B.NAME as CSMC,A.MDNR,A.MDMC_SHOW");
                    strSql.Append(" from WX_MDDY A,CITY B where A.CITYID=B.ID");
                    strSql.Append(" and A.MDID=").Append(id);
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    if (_Reader.Read())
                    {
                        retInfo = new WeChatStoreDetail();
                        retInfo.storeName = DbUtils.GetString(_Reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        retInfo.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200));//生成图片 根据长宽配置
                        // addr, ways and openTime each get a fixed label prepended. Because string
                        // concatenation in C# treats null as empty, these fields always hold at
                        // least the label, even when the column is empty.
                        retInfo.addr = "门店地址：" + DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.ways = "门店公交：" + DbUtils.GetString(_Reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.openTime = "营业时间：" + DbUtils.GetString(_Reader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.latitude = DbUtils.GetDouble(_Reader, 13);
                        retInfo.longitude = DbUtils.GetDouble(_Reader, 14);
                        retInfo.title = DbUtils.GetString(_Reader, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.content = DbUtils.GetString(_Reader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        retInfo.telephone = DbUtils.GetString(_Reader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                        retInfo.brief = DbUtils.GetString(_Reader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 2000);
                        retInfo.storeShowName = DbUtils.GetString(_Reader, 20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        
                        
                    }
                    _Reader.Close();

                    // Only a found store is cached, with 60 passed to AddCache. When no row
                    // matches, retInfo stays null and data ends up null.
                    if (retInfo != null)
                    {
                        CRMAppServerProc.Cache.CacheManager.AddCache("WeChat_GetStoreDetail", 60, retInfo,
                            publicId.ToString(), id.ToString());
                    }
                        

                }
                
                    

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfoDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            AppInterfaceData.data = retInfo;
        }

      




        /// <summary>
        ///微信门店城市列表
        /// </summary>
        public static void
            WeChatGetCityList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns every CITY row ordered by ID, cached for each public account.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            WeChatCity retInfo = new WeChatCity();
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCityList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                string publicId = AppHtml5InterfaceData.publicid.ToString();
                // The cache key is publicId alone, while the query reads all of CITY with no
                // public-account filter, so each account caches its own copy of the same rows.
                List<WeChatCitys> cacheData = CRMAppServerProc.Cache.CacheManager.GetCache<List<WeChatCitys>>("WeChat_GetCityList", publicId);
                if (cacheData == null || cacheData.Count == 0)
                {

                    // cacheData is created before the query, so CityList is an empty list rather
                    // than null when CITY has no rows.
                    if (cacheData == null)
                    {
                        cacheData = new List<WeChatCitys>();
                    }

                    strSql.Length = 0;
                    strSql.Append(" SELECT ID,NAME FROM CITY ORDER BY ID");
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    while (_Reader.Read())
                    {
                        WeChatCitys item = new WeChatCitys();
                        cacheData.Add(item);
                        item.cityId = DbUtils.GetInt(_Reader, 0);
                        item.cityName = DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                    }
                    _Reader.Close();

                    if (cacheData.Count > 0)
                    {
                        CRMAppServerProc.Cache.CacheManager.AddCache("WeChat_GetCityList", 60, cacheData, publicId);
                    }
                }

                // The list returned by GetCache, or the one just read, is assigned as it is, with
                // no copy of each item as in the store list methods.
                retInfo.CityList = cacheData;

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCityList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            AppInterfaceData.data = retInfo;
        }

        /// <summary>
        /// 定位城市切换对应门店
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void
            WeChatSubmitChangeStore(out CrmAppInterface AppInterfaceData, WeChatConditionOfStoreId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Saves condition.storeId as the user's store in WX_UNION, matching the row by openid,
            // unionid and publicid. Once the change is committed it returns apiStatus 0 with a
            // success text in data.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            int storeId = 0;
            string unionid = string.Empty;
            string openid = string.Empty;
            int publicId = 0;

            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();


            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }

            try
            {
                storeId = condition.storeId;
                unionid = AppHtml5InterfaceData.unionid;
                openid = AppHtml5InterfaceData.openid;
                publicId = AppHtml5InterfaceData.publicid;

                // The update, and the delete and insert that may follow it, share one transaction,
                // so they take effect together or not at all.
                DbTransaction _Trans = _Con.BeginTransaction();
                try
                {
                    _Cmd.Transaction = _Trans;
                    _Cmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append(" update WX_UNION set");
                    strSql.Append(" MDID=").Append(storeId);
                    strSql.Append(" where OPENID=").Append(AddStringParameter(_Cmd, "openid", openid));
                    strSql.Append(" and UNIONID = ").Append(AddStringParameter(_Cmd, "unionid", unionid));
                    strSql.Append(" and PUBLICID = ").Append(publicId);
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    // When no row has this openid, unionid and publicid, every row for this
                    // unionid and publicid is deleted and a single new row is inserted. That
                    // leaves the pair with one row carrying the current openid. Example: an
                    // existing row (5, U, O1, 3) and a request from openid O2 for store 8. The
                    // update touches 0 rows, the delete removes the O1 row, and the insert adds
                    // (5, U, O2, 8).
                    if (_Cmd.ExecuteNonQuery() == 0)
                    {
                        _Cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append(" delete from WX_UNION  ");
                        strSql.Append(" where  UNIONID = ").Append(AddStringParameter(_Cmd, "unionid", unionid));
                        strSql.Append(" and PUBLICID = ").Append(publicId);
                        _Cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                        _Cmd.ExecuteNonQuery();

                        _Cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append(" insert into WX_UNION(PUBLICID,UNIONID,OPENID,MDID)");
                        strSql.Append(" values(").Append(publicId);
                        strSql.Append(",").Append(AddStringParameter(_Cmd, "unionid", unionid));
                        strSql.Append(",").Append(AddStringParameter(_Cmd, "openid", openid));
                        strSql.Append(",").Append(storeId);
                        strSql.Append(")");
                        _Cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                        _Cmd.ExecuteNonQuery();
                    }
                    // The success text and apiStatus 0 are set only after Commit returns.
                    if (rightString.Length > 0)
                        _Trans.Rollback();
                    else
                    {
                        _Trans.Commit();

                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = "门店切换成功";
                    }
                }
                catch (Exception ex)
                {
                    // The rollback undoes the delete as well, so a failure during the insert
                    // leaves the earlier row in place.
                    _Trans.Rollback();

                    rightString = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rightString;
                        _Err = rightString + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rightString;
                        _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                    return;

                }
            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }

        }



        /// <summary>
        /// 定位城市切换对应门店(App)
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void
            WeChatSubmitChangeStoreApp(out CrmAppInterface AppInterfaceData, WeChatConditionOfStoreId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Works like WeChatSubmitChangeStore but matches rows by unionid and publicid only,
            // has no delete step, and logs under the WeChatSubmitChangeStore label.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            int storeId = 0;
            string unionid = string.Empty;
            string openid = string.Empty;
            int publicId = 0;

            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();


            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }

            try
            {
                storeId = condition.storeId;
                unionid = AppHtml5InterfaceData.unionid;
                openid = AppHtml5InterfaceData.openid;
                publicId = AppHtml5InterfaceData.publicid;

                DbTransaction _Trans = _Con.BeginTransaction();
                try
                {
                    _Cmd.Transaction = _Trans;
                    _Cmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append(" update WX_UNION set");
                    strSql.Append(" MDID=").Append(storeId);
                    // Without OPENID in the condition, every row for this unionid and public
                    // account is updated, whatever openid it holds. Example: with rows (5, U, O1,
                    // 3) and (5, U, O2, 4), switching to store 8 sets MDID to 8 on both. A row is
                    // inserted only when none exists.
                    strSql.Append(" where UNIONID=").Append(AddStringParameter(_Cmd, "unionid", unionid));
                    strSql.Append(" and PUBLICID = ").Append(publicId);
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    if (_Cmd.ExecuteNonQuery() == 0)
                    {
                        _Cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append(" insert into WX_UNION(PUBLICID,UNIONID,OPENID,MDID)");
                        strSql.Append(" values(").Append(publicId);
                        strSql.Append(",").Append(AddStringParameter(_Cmd, "unionid", unionid));
                        strSql.Append(",").Append(AddStringParameter(_Cmd, "openid", openid));
                        strSql.Append(",").Append(storeId);
                        strSql.Append(")");
                        _Cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                        _Cmd.ExecuteNonQuery();
                    }
                    if (rightString.Length > 0)
                        _Trans.Rollback();
                    else
                    {
                        _Trans.Commit();

                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = "门店切换成功";
                    }
                }
                catch (Exception ex)
                {
                    _Trans.Rollback();

                    rightString = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rightString;
                        _Err = rightString + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rightString;
                        _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                    return;

                }
            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitChangeStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }

        }



        /// <summary>
        /// 获取门店楼层信息列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void
            WeChatGetStoreFloorList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the floors of the user's saved store, each with its brands and images,
            // cached for each public account and store.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            List<GetStoreFloorList> ret = null;

            int storeId = 0;
            string unionid = string.Empty;

            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();


            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreFloorList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }

            try
            {
                // The store lookup is the same as in WeChatGetStoreInfo but runs even when unionid
                // is empty. AddStringParameter then binds an empty string, and when no row
                // matches, the configured default store is used.
                storeId = -1;
                int publicId = AppHtml5InterfaceData.publicid;
                unionid = AppHtml5InterfaceData.unionid;
                _Cmd.Parameters.Clear();
                strSql.Length = 0;
                strSql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(_Con)) + "(MDID,-1) from WX_UNION where UNIONID=").Append(AddStringParameter(_Cmd, "unionid", unionid)).Append(" ");
                strSql.Append(" and PUBLICID=").Append(publicId);
                _Cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");

                _Reader = _Cmd.ExecuteReader();
                if (_Reader.Read())
                {
                    storeId = DbUtils.GetInt(_Reader, 0);
                }
                _Reader.Close();
              
                _Cmd.Parameters.Clear();
                if (storeId == -1)
                {
                    storeId = CrmAppServerPlatform.Config.storeId;
                }

                // The store must be resolved before the cache can be checked, so the WX_UNION
                // query runs on every call, hit or miss. A hit returns at once with apiStatus 0,
                // and the finally block closes the connection.
                ret = CRMAppServerProc.Cache.CacheManager.GetCache<List<GetStoreFloorList>>("WeChat_GetStoreFloorList", publicId.ToString(),storeId.ToString());
                if (ret != null && ret.Count > 0)
                {
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = ret;
                    return;
                }

                if (ret == null)
                {
                    ret = new List<GetStoreFloorList>();
                }

                strSql.Length = 0;
                // Floors come from WX_MDLCDEF joined to WX_MDDY, so a storeId with no WX_MDDY row
                // gives no floors. A.INX sets the order.
                strSql.Append(" select  A.MDID,A.LCID,A.NAME,A.IMG from WX_MDLCDEF A,WX_MDDY B where B.MDID=A.MDID and A.MDID=").Append(storeId).Append(" order by A.INX ");
                _Cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                _Reader = _Cmd.ExecuteReader();
                while (_Reader.Read())
                {
                    GetStoreFloorList info = new GetStoreFloorList();
                    // Positions follow the four-column select: 0 MDID, 1 LCID, 2 NAME, 3 IMG.
                    info.storeId = DbUtils.GetInt(_Reader, 0);
                    info.floorId = DbUtils.GetInt(_Reader, 1);
                    info.name = DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 30);
                    info.img = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 3));//生成图片 根据长宽配置
                    ret.Add(info);
                }

                _Reader.Close();
                _Cmd.Parameters.Clear();

                // One brand query and one image query run for each floor. A store with 3 floors
                // therefore costs 8 statements on a cache miss: the WX_UNION lookup, the floor
                // list, then two for each floor.
                for (int i = 0; i < ret.Count; i++)
                {
                    if (ret[i].FloorBrandItem == null)
                        ret[i].FloorBrandItem = new List<FloorBrandItem>();

                    strSql.Length = 0;
                    // Brands are linked through WX_LCSB on store and floor and limited to this
                    // public account. The floor name and image come from WX_MDLCDEF through LCID,
                    // and the brands are ordered by A.INX.
                    strSql.Append(" select B.MDID,A.SBID,A.SBMC,A.LOGO,C.NAME,C.IMG from WX_SB A,WX_LCSB B,WX_MDLCDEF C where B.MDID=").Append(ret[i].storeId);
                    strSql.Append(" and B.LCID=").Append(ret[i].floorId).Append(" and A.SBID=B.SBID and B.LCID=C.LCID");
                    strSql.Append(" and A.PUBLICID=").Append(publicId);
                    strSql.Append(" order by A.INX");
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    while (_Reader.Read())
                    {
                        FloorBrandItem info = new FloorBrandItem();
                        // Positions follow this select: 0 MDID, 1 SBID, 2 SBMC, 3 LOGO, 4 the
                        // floor NAME, 5 the floor IMG.
                        info.storeId = DbUtils.GetInt(_Reader, 0);
                        info.brandId = DbUtils.GetInt(_Reader, 1);
                        info.brandName = DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 30);
                        // logo goes through ImageMakeBuildWildeUrl, while floorImg two lines below
                        // stores the column value unchanged.
                        info.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 3));//生成图片 根据长宽配置
                        info.floorName = DbUtils.GetString(_Reader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        info.floorImg = DbUtils.GetString(_Reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        ret[i].FloorBrandItem.Add(info);
                    }

                    _Reader.Close();
                    _Cmd.Parameters.Clear();

                    //楼层图片
                    if (ret[i].FloorImageItem == null)
                        ret[i].FloorImageItem = new List<FloorImages>();
                    
                    // Images are read for the same store and floor ids as the floor row, ordered
                    // by INX.
                    strSql.Length = 0;
                    strSql.Append(" select LCID,MDID,IMGID,INX,IMG,URL from WX_MDLCDEFITEM where MDID=").Append(ret[i].storeId);
                    strSql.Append(" and LCID=").Append(ret[i].floorId);
                    strSql.Append(" order by INX");
                    _Cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                    _Reader = _Cmd.ExecuteReader();
                    while (_Reader.Read())
                    {
                        FloorImages info = new FloorImages();
                        ret[i].FloorImageItem.Add(info);
                        // Positions follow this select: 0 LCID, 1 MDID, 2 IMGID, 3 INX, 4 IMG, 5
                        // URL.
                        info.floorId=DbUtils.GetInt(_Reader, 0);
                        info.storeId=DbUtils.GetInt(_Reader, 1);
                        info.imgId=DbUtils.GetInt(_Reader, 2);
                        info.inx=DbUtils.GetInt(_Reader, 3);
                        info.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(_Reader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200));//生成图片 根据长宽配置
                        info.url = DbUtils.GetString(_Reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                        
                    }

                    _Reader.Close();
                    _Cmd.Parameters.Clear();

                }


                // Only a store with at least one floor is cached. A store with none runs the
                // lookup and floor queries on every call and returns an empty list.
                if (ret.Count > 0)
                {
                    CRMAppServerProc.Cache.CacheManager.AddCache("WeChat_GetStoreFloorList", 60, ret,
                        publicId.ToString(),storeId.ToString());
                }

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreFloorList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            // On this path data is the floor list, which may be empty but is never null.
            AppInterfaceData.data = ret;

        }


        /// <summary>
        /// 获取子公众账号(L-支付宝)
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void
            WeChatGetChildComponyCode(out CrmAppInterface AppInterfaceData, WeChatGetChildComponyCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Reads the CHILEDMCHID value from WX_PUBLIC_MD for one store and public account,
            // without any cache.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            WeChatChildCompony retInfo = new WeChatChildCompony();
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();


            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetChildComponyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }

            try
            {
                int storeId = condition.storeId;
                // publicId comes from the request condition here, not from the session publicid
                // used by the other methods.
                int publicId = condition.publicId;

                strSql.Length = 0;
                strSql.Append(" select CHILEDMCHID from WX_PUBLIC_MD ");
                strSql.Append(" where PUBLICID=").Append(publicId);
                strSql.Append(" and MDID=").Append(storeId);
                _Cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                _Reader = _Cmd.ExecuteReader();
                // If no row matches, childCode keeps the value a new WeChatChildCompony holds and
                // no error is reported. Only the first row is read.
                if (_Reader.Read())
                {
                    retInfo.childCode = DbUtils.GetString(_Reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                }
                _Reader.Close();

                _Cmd.Parameters.Clear();


            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetChildComponyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            AppInterfaceData.data = retInfo;

        }

        /// <summary>
        ///微信门店列表APP
        /// </summary>
        /// <param name="submitData">类型-1全国 否则取相应编号</param>
        public static void
            WeChatGetStoreInfoAPP(out CrmAppInterface AppInterfaceData, WeChatGetStoreList submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Builds the store list straight from the database on every call, with no cache, no
            // distance and no sorting. Which stores belong to the account is decided by
            // WX_PUBLIC_MD rather than by the PUBLICID column of WX_MDDY.
            string rightString = string.Empty;
            string _Err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatStoreList retInfo = new WeChatStoreList();
            DbConnection _Con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand _Cmd = _Con.CreateCommand();
            DbDataReader _Reader = null;
            StringBuilder strSql = new StringBuilder();

            try
            {
                _Con.Open();
            }
            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                _Con.Close();
                return;
            }



            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                int cityid = submitData.cityId;
                if (retInfo.StoreList == null)
                    retInfo.StoreList = new List<WeChatStoreLists>();

                strSql.Length = 0;
                strSql.Append(" select A.MDID,A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,B.NAME as CSMC,A.MDMC_SHOW");
                // A store is listed once for each WX_PUBLIC_MD row that joins it under this public
                // account. The inner joins leave out stores without a CITY row.
                strSql.Append(" from WX_MDDY A,CITY B,WX_PUBLIC_MD C where A.CITYID=B.ID and BJ_SHOW=0 and A.MDID = C.MDID");
                strSql.Append(" and C.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                
                if (cityid != -1)
                {
                    strSql.Append(" and A.CITYID=").Append(cityid);
                }
                strSql.Append(" order by A.MDID");
                _Cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                _Reader = _Cmd.ExecuteReader();
                while (_Reader.Read())
                {

                    WeChatStoreLists info = new WeChatStoreLists();
                    retInfo.StoreList.Add(info);
                    info.storeId = DbUtils.GetInt(_Reader, 0);
                    info.storeName = DbUtils.GetString(_Reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                    // icon here is the IMG column value unchanged, not passed through
                    // ImageMakeBuildWildeUrl, and coordinates and title are not read.
                    info.icon = DbUtils.GetString(_Reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                    info.telephone = DbUtils.GetString(_Reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                    info.addr = DbUtils.GetString(_Reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 200);
                    info.cityId = DbUtils.GetInt(_Reader, 18);
                    info.cityName = DbUtils.GetString(_Reader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);
                    info.storeShowName = DbUtils.GetString(_Reader, 20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1 * 100);

                }
                _Reader.Close();

                // This lookup runs even when unionid is empty, binding an empty string, so such a
                // caller is compared against the configured default store.
                int storeId = -1;
                _Cmd.Parameters.Clear();
                strSql.Length = 0;
                strSql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(_Con)) + "(MDID,-1) from WX_UNION where UNIONID=").Append(AddStringParameter(_Cmd, "unionid", unionid)).Append(" ");
                strSql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                _Cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");

                _Reader = _Cmd.ExecuteReader();
                if (_Reader.Read())
                {
                    storeId = DbUtils.GetInt(_Reader, 0);
                }
                _Reader.Close();
                _Cmd.Parameters.Clear();
                if (storeId == -1)
                {
                    storeId = CrmAppServerPlatform.Config.storeId;
                }

                // With no sorting in this method, storeNewId becomes the first store in MDID
                // order.
                int defaultFlag = 0;
                int storeNewId = 0;
                for (int i = 0; i < retInfo.StoreList.Count; i++)
                {
                    // Only an exact id match gets defaultFlag 1. If the saved or configured store
                    // is not in this list, every store gets 0 and the write below runs.
                    if (retInfo.StoreList[i].storeId == storeId)
                    {
                        retInfo.StoreList[i].defaultFlag = 1;
                        defaultFlag = 1;
                    }
                    else
                    {
                        retInfo.StoreList[i].defaultFlag = 0;
                    }
                }

                // The preference is written only when the list is non-empty and a unionid is
                // present.
                if (defaultFlag == 0 && retInfo.StoreList.Count > 0 && !string.IsNullOrEmpty(AppHtml5InterfaceData.unionid))
                {
                    if (retInfo.StoreList.Count > 0)
                        storeNewId = retInfo.StoreList[0].storeId;

                    // Same update-then-insert as in WeChatGetStoreInfo, matching on openid,
                    // unionid and publicid inside one transaction.
                    DbTransaction _Trans = _Con.BeginTransaction();
                    try
                    {
                        _Cmd.Transaction = _Trans;
                        _Cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append(" update WX_UNION set");
                        strSql.Append(" MDID=").Append(storeNewId);
                        strSql.Append(" where OPENID=").Append(AddStringParameter(_Cmd, "openid", openid));
                        strSql.Append(" and UNIONID = ").Append(AddStringParameter(_Cmd, "unionid", unionid));
                        strSql.Append(" and PUBLICID = ").Append(publicId);
                        _Cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                        if (_Cmd.ExecuteNonQuery() == 0)
                        {
                            _Cmd.Parameters.Clear();
                            strSql.Length = 0;
                            strSql.Append(" insert into WX_UNION(PUBLICID,UNIONID,OPENID,MDID)");
                            strSql.Append(" values(").Append(publicId);
                            strSql.Append(",").Append(AddStringParameter(_Cmd, "unionid", unionid));
                            strSql.Append(",").Append(AddStringParameter(_Cmd, "openid", openid));
                            strSql.Append(",").Append(storeNewId);
                            strSql.Append(")");
                            _Cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + _Cmd.CommandText + "\r\n");
                            _Cmd.ExecuteNonQuery();
                        }
                        if (rightString.Length > 0)
                            _Trans.Rollback();
                        else
                        {
                            _Trans.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the transaction is rolled back, and the list already built is
                        // not returned, because data is never assigned on this path.
                        _Trans.Rollback();

                        rightString = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = rightString;
                            _Err = rightString + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = rightString;
                            _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                        return;
                    }
                }

            }

            catch (Exception ex)
            {
                rightString = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = rightString;
                    _Err = rightString + " " + ex.Message + " " + _Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + _Err + "\r\n");
                return;
            }
            finally
            {
                _Con.Close();
            }
            if (rightString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rightString;
            }
            // data is set here on normal completion, including when the list is empty.
            AppInterfaceData.data = retInfo;
        }
    }
}
