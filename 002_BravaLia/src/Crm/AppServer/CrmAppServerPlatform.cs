/*
 * Holds the CRM app server's process-wide settings and the helpers around them. InitiateData reads
 * appSettings once into config, and reading Config is what triggers it. Each cached settings
 * property reads CacheManager under its own key. On a miss it calls GetWechatPramFromBfpalt with
 * an app name, which fetches the app rows from the config center or directly from BFSYS_APPS,
 * builds the matching object, caches it for config.WxCacheTimeMin, and lets the property read the
 * cache again. The file also has error logging, JSON date formatting and a diagnostic that checks
 * the row counts returned by updates.
 */
using System;

using System.Collections.Generic;
using System.Text;
using System.Configuration;

using System.Xml;
using System.Security.Cryptography;
using System.Data;
using System.Data.Common;

using BravaLia.Pub;
using BravaLia.ZT.TelvoTix;
using CRMAppServerProc.Cache;
using BFLogFactory;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer {
    public partial class CrmAppServerPlatform {
        /// <summary>
        /// 操作结果类型（apiStatus）：0-成功 1-失败 2-参数错误
        /// </summary>
        public enum OperateResultType { success = 0, fail = 1, paraErr = 2 }

        private static object sync1 = new object();
        private static object sync2 = new object();
        private static int currentDbId = 0;
        /// <summary>
        /// Copied into config as a bool (nonzero means true) only on the first InitiateData run, so
        /// it must be set before Config is first read; later changes are not picked up.
        /// </summary>
        public static int DesEncryptVipCardTrackSecondly = 0;
        public static int IsPhoneJM = 0;
        public static int CurrentDbId {
            get {
                currentDbId = 0;  // for quickly locating in the codes
                return currentDbId;
            }
        }

        //用于crm前三本配置文件的获取，仅仅通过appName属性
        public static CrmConfig Config {
            // Calls InitiateData on every read, and only the first call does any work, so any code
            // reaching Config is guaranteed that appSettings have been loaded.
            get {
                InitiateData();
                return config;
            }
        }

        public static CrmServerPubData PubData = new CrmServerPubData();
        /// <summary>
        /// Filled by InitiateData. Its WxCacheTimeMin is the lifetime of every cache entry written
        /// by GetWechatPramFromBfpalt.
        /// </summary>
        private static CrmConfig config = new CrmConfig();

        //用于crmserver的连接crm配置文件的获取
        private static CrmConfig configsever = new CrmConfig();
        public static CrmConfig Configsever {
            get {
                // The field is overwritten on every read, so it only holds the last value read. A
                // miss triggers one reload and one more read. If the reload cached nothing, that
                // second result is returned unchanged, with no default substituted.
                configsever = CacheManager.GetCache<CrmConfig>("WeChat_crmConfig", new string[] { "2", "2" });

                if (configsever == null) {
                    GetWechatPramFromBfpalt("CRM服务");
                    configsever = CacheManager.GetCache<CrmConfig>("WeChat_crmConfig", new string[] { "2", "2" });
                }

                return configsever;
            }
        }

        //用于crmserver会员专属的连接crm配置文件的获取
        private static CrmConfig configsever_mzk = new CrmConfig();
        public static CrmConfig Configsever_mzk {
            get {
                // Same read, reload and reread pattern as Configsever, under its own cache key and
                // app name.
                configsever_mzk = CacheManager.GetCache<CrmConfig>("WeChat_mzkConfig", new string[] { "2", "2" });


                if (configsever_mzk == null) {
                    GetWechatPramFromBfpalt("MZK服务");
                    configsever_mzk = CacheManager.GetCache<CrmConfig>("WeChat_mzkConfig", new string[] { "2", "2" });
                }

                return configsever_mzk;
            }
        }

        //用于erpserver的连接erp配置文件的获取
        private static ErpConfig configsever_erp = new ErpConfig();
        public static ErpConfig Configsever_erp {
            get {
                // Same pattern, but builds an ErpConfig from the app row's url, key and secret.
                configsever_erp = CacheManager.GetCache<ErpConfig>("WeChat_erpConfig", new string[] { "2", "2" });

                if (configsever_erp == null) {
                    GetWechatPramFromBfpalt("ERP服务");
                    configsever_erp = CacheManager.GetCache<ErpConfig>("WeChat_erpConfig", new string[] { "2", "2" });
                }

                return configsever_erp;
            }
        }
        public static List<WXZFConfig> WXZFconfigs = new List<WXZFConfig>();
        public static List<WXZFConfig> WXZFConfigs {
            get {

                // The cached value is a list with one entry per matching app row, so several
                // merchants can be configured at once.
                WXZFconfigs = CacheManager.GetCache<List<WXZFConfig>>("WeChat_WXZFConfigs", new string[] { "2", "2" });

                if (WXZFconfigs == null) {
                    GetWechatPramFromBfpalt("WXZF");
                    WXZFconfigs = CacheManager.GetCache<List<WXZFConfig>>("WeChat_WXZFConfigs", new string[] { "2", "2" });
                }

                return WXZFconfigs;
            }
        }
        public static List<NoteConfig> NoteConfigs = new List<NoteConfig>();

        public static List<ParkConfig> Parkconfig1 = new List<ParkConfig>();
        public static List<ParkConfig> ParkConfigs {
            get {

                // The cached list comes from a JSON array in a single app row, with one ParkConfig
                // per array element.
                Parkconfig1 = CacheManager.GetCache<List<ParkConfig>>("WeChat_ParkConfigs", new string[] { "2", "2" });

                if (Parkconfig1 == null) {
                    GetWechatPramFromBfpalt("停车服务");
                    Parkconfig1 = CacheManager.GetCache<List<ParkConfig>>("WeChat_ParkConfigs", new string[] { "2", "2" });
                }

                return Parkconfig1;
            }
        }

        public static List<DbConnSettings> dbConnSettingsList = new List<DbConnSettings>();

        public static ImageConfig _ImageConfi = new ImageConfig();
        public static ImageConfig ImageConfig {
            get {

                // Same read, reload and reread pattern, here for image path settings.
                _ImageConfi = CacheManager.GetCache<ImageConfig>("WeChat_ImageConfig", new string[] { "2", "2" });

                if (_ImageConfi == null) {
                    GetWechatPramFromBfpalt("IMAGEPATH");
                    _ImageConfi = CacheManager.GetCache<ImageConfig>("WeChat_ImageConfig", new string[] { "2", "2" });
                }

                return _ImageConfi;
            }
        }

        public static BDConfig _BDConfig = new BDConfig();
        public static BDConfig BDConfig {
            get {
                // Same pattern. The cached object carries the OCR url, key, secret and app id.
                _BDConfig = CacheManager.GetCache<BDConfig>("WeChat_baiduocr", new string[] { "2", "2" });

                if (_BDConfig == null) {
                    GetWechatPramFromBfpalt("百度ocr");
                    _BDConfig = CacheManager.GetCache<BDConfig>("WeChat_baiduocr", new string[] { "2", "2" });
                }

                return _BDConfig;
            }
        }

        public static ParkConfig parkConfig = new ParkConfig();
        //电子印章设置（EchossManager 读 DZYZurl/DZYZAPPID/DZYZSecret），取法同 BDConfig
        public static CrmConfig CrmConfig {
            get {
                // Uses the same reload pattern as the other properties, but the cached value is
                // not kept in a field.
                CrmConfig dzyz = CacheManager.GetCache<CrmConfig>("WeChat_dzyz", new string[] { "2", "2" });
                if (dzyz == null) {
                    GetWechatPramFromBfpalt("电子印章");
                    dzyz = CacheManager.GetCache<CrmConfig>("WeChat_dzyz", new string[] { "2", "2" });
                }
                // Unlike the other cached properties, this one falls back to an empty CrmConfig
                // when nothing was cached, so callers never receive null here.
                return dzyz ?? new CrmConfig();
            }
        }
        public static WXZFConfig wXZFConfig = new WXZFConfig();
        public static NoteConfig noteConfig = new NoteConfig();
        static DailyLogFileWriter DataLogFileWriter = null;
        static LogFileWriter ErrorLogFileWriter = null;
        static DailyLogFileWriter DataLogFileWriter2 = null;
        static System.Threading.Thread autoRollBackTransThread = null;
        /// <summary>
        /// Set to true even when parsing throws. Settings parsed before the failure stay, the rest
        /// keep their defaults, and the read is not retried on later calls.
        /// </summary>
        public static bool isInitiated = false;
        private static object lockobj = new object();

        // ==========================================================
        public static void InitiateData() {
         
            string mAuthId = BaseUtil.getMAuthid();
            if (!isInitiated) {
                    try {

                        // Boolean settings are true only when the value equals "true" ignoring
                        // case. A missing key or any other text gives false.
                        string status = System.Configuration.ConfigurationManager.AppSettings["CrmDbCharSetIsNotChinese"];
                        config.DbCharSetIsNotChinese = status != null && status.ToLower().Equals("true");
                        status = System.Configuration.ConfigurationManager.AppSettings["WxCacheType"];
                        // int.Parse throws on non-numeric text, for example "abc". The catch below
                        // then logs the error, and every setting after this one keeps its default.
                        if (status != null)
                            config.WxCacheType = int.Parse(status);
                        status = System.Configuration.ConfigurationManager.AppSettings["WxCacheDisable"];
                        config.IsWxCacheDisable = status != null && status.ToLower().Equals("true");
                        status = System.Configuration.ConfigurationManager.AppSettings["IsUseTelvotixConfigCenter"];
                        // Only assigned when the key is present; otherwise the CrmConfig default
                        // stays in place.
                        if (status != null)
                            config.IsUseTelvotixConfigCenter = status.ToLower().Equals("true");
                        status = System.Configuration.ConfigurationManager.AppSettings["WxCacheTimeMin"];
                        if (status != null)
                            config.WxCacheTimeMin = int.Parse(status);
                        // Converts the two static int flags into bools, where nonzero means true.
                        config.DesEncryptVipCardTrackSecondly = DesEncryptVipCardTrackSecondly != 0;
                        config.IsPhoneJM = IsPhoneJM != 0;

                    } catch (Exception ex) {
                        WriteErrorLog("\r\n" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  System Init Error: " + ex.Message.ToString());
                    }
                    isInitiated = true;
            }
        }

        /// <summary>
        /// Stops the rollback thread and closes the log writers. Each is null-checked because it
        /// may never have been created.
        /// </summary>
        public static void FinalizeData() {
            if (autoRollBackTransThread != null)
                autoRollBackTransThread.Abort();
            if (DataLogFileWriter != null) {
                DataLogFileWriter.Close();
            }
            if (ErrorLogFileWriter != null) {
                ErrorLogFileWriter.Close();
            }
        }


        /// <summary>
        /// Runs a statement that should touch no rows and appends one HTML line for the table. A
        /// count of 0 gives OK, any other count gives NO, and an exception gives the not-exists
        /// text. Catching errors per table lets the remaining tables still be checked.
        /// </summary>
        private static void ExecSqlToCheckRecordsAffected(DbCommand cmd, string tableName, string sql, StringBuilder msg) {
            try {
                cmd.CommandText = sql;
                if (cmd.ExecuteNonQuery() == 0)
                    msg.Append("<br><br> 表 ").Append(tableName).Append(" ......OK");
                else
                    msg.Append("<br><br> 表 ").Append(tableName).Append(" ......NO");
            } catch (Exception) {
                msg.Append("<br><br> 表 ").Append(tableName).Append(" ......不存在");
            }
        }

        /// <summary>
        /// Runs a no-op update on each member table inside one transaction and returns the HTML
        /// report in msg. If the connection cannot be opened, msg holds only the connection error
        /// and the outer finally still closes the connection.
        /// </summary>
        public static void CheckTablesForRecordsAffectedAfterExecSql(out string msg, string m_authId) {
            msg = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
      
            DbCommand cmd = conn.CreateCommand();
            try {
                try {
                    conn.Open();
                } catch (Exception ex1) {
                    msg = "CRMDB 连接失败：" + ex1.Message;
                    return;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("<br><br> 检查一些表在执行update语句后，返回的影响行数是否有问题：");
                DbTransaction trans = conn.BeginTransaction();
                try {
                    cmd.Transaction = trans;
                    // The condition 1 = 2 matches no row, so a correct driver reports 0 affected
                    // rows and the table is reported as OK.
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_HYXX", "update HYK_HYXX set HYID = HYID where 1 = 2", sb);
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_JFZH", "update HYK_JFZH set HYID = HYID where 1 = 2", sb);
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_MDJF", "update HYK_MDJF set HYID = HYID where 1 = 2", sb);
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_JEZH", "update HYK_JEZH set HYID = HYID where 1 = 2", sb);
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_YHQZH", "update HYK_YHQZH set HYID = HYID where 1 = 2", sb);
                    ExecSqlToCheckRecordsAffected(cmd, "HYK_YEBD", "update HYK_YEBD set HYID = HYID where 1 = 2", sb);
                } finally {
                    trans.Commit();
                }
                msg = sb.ToString();
            } finally {
                conn.Close();
            }
        }

        #region 从微会员数据中获取，修改信息修改 这个方法两个平台各自有
        /// <summary>
        /// Loads the app rows and builds a settings object only for the row whose appName equals
        /// pramName; all other rows are skipped. Each matching row overwrites the cache entry for
        /// that name, so for single-object apps the last matching row wins. If the row list is
        /// null, nothing is cached and the calling property's second read yields whatever the cache
        /// still returns.
        /// </summary>
        private static void GetWechatPramFromBfpalt(string pramName) {
            BFPLATZTManager.ZT_CACHE_CONFIGInfo_P ZT_CACHE_CONFIGInfo_P = new BFPLATZTManager.ZT_CACHE_CONFIGInfo_P();
            List<BFPLATZTManager.ZT_CACHE_appInfo> ZT_CACHE_appInfos = new List<BFPLATZTManager.ZT_CACHE_appInfo>();            
            string msg1 = string.Empty;
            // Passed to the config center; Get_BFSYS_APPS filters on the same literal sysid.
            int sysID = 610;
            //获取微会员的缓存参数
            string zUserName = "";
            string utoken = "";


            // Reading Config here runs InitiateData, so config.WxCacheTimeMin used below has been
            // loaded before anything is cached.
            if (Config.IsUseTelvotixConfigCenter) {
                BFPLATZTProc.GetCacheServiceList(sysID, zUserName, utoken, out ZT_CACHE_appInfos, out msg1);
            } else {
                //直连微会员
                Get_BFSYS_APPS(out msg1, out  ZT_CACHE_appInfos);
            }

            string appName = "";
            // Declared outside the loop so that WXZF rows accumulate across iterations, while
            // every other branch builds a fresh object per row.
            List<WXZFConfig> wxzfconfig = new List<WXZFConfig>(); //每行 WXZF 一个商户，全部放入
            if (ZT_CACHE_appInfos == null) {
            } else {
                for (int i = 0; i < ZT_CACHE_appInfos.Count; i++) {
                    appName = ZT_CACHE_appInfos[i].appName;

                    List<ParkConfig> parkconfigs = new List<ParkConfig>();

                    //解析 appName 这下面首先是停车场参数的解析
                    if (appName == "停车服务" && pramName == appName) {
                        // For parking, the additional column holds a JSON array rather than a
                        // single object.
                        List<BFPLATZTManager.ZT_CACHE_appInfoitem> zcai_items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BFPLATZTManager.ZT_CACHE_appInfoitem>>(ZT_CACHE_appInfos[i].additional);
                        for (int j = 0; j < zcai_items.Count; j++) {
                            ParkConfig parkconfig1 = new ParkConfig();
                            parkconfig1.ParkingUrl = zcai_items[j].ParkingUrl;
                            parkconfig1.ParkingKey = zcai_items[j].ParkingKey;
                            parkconfig1.ParkingPsw = zcai_items[j].ParkingPsw;

                            parkconfig1.ParkingType = zcai_items[j].ParkType;
                            parkconfig1.ParkParkCode = zcai_items[j].ParkCode;
                            parkconfig1.ParkbusinesserCode = zcai_items[j].businesserCode;
                            parkconfig1.ParkSignKey = zcai_items[j].signKey;

                            parkconfig1.ParkLoginUrl = zcai_items[j].loginUrl;
                            parkconfig1.ParkingHost = zcai_items[j].cid;
                            parkconfig1.ParkingUser = zcai_items[j].use;
                            // Numeric fields are parsed only when non-empty. Non-numeric text
                            // makes int.Parse throw, and nothing here catches it, so the exception
                            // propagates out of the ParkConfigs getter.
                            if (!string.IsNullOrEmpty(zcai_items[j].rzStoreId))
                            { parkconfig1.storeId = int.Parse(zcai_items[j].rzStoreId); }
                            if (!string.IsNullOrEmpty(zcai_items[j].IsOtherPay))
                            { parkconfig1.ParkIsOtherPay = int.Parse(zcai_items[j].IsOtherPay); }
                            if (!string.IsNullOrEmpty(zcai_items[j].OtherPayAppid))
                            { parkconfig1.ParkOtherPayAppid = zcai_items[j].OtherPayAppid; }
                            if (!string.IsNullOrEmpty(zcai_items[j].OtherPayPath))
                            { parkconfig1.ParkOtherPayPath = zcai_items[j].OtherPayPath; }
                            if (!string.IsNullOrEmpty(zcai_items[j].PlateType))
                            { parkconfig1.ParkPlateType = int.Parse(zcai_items[j].PlateType); }
                            parkconfigs.Add(parkconfig1);
                        }

                        // Stores the whole list built from this row under one key.
                        CacheManager.AddCache("WeChat_ParkConfigs", config.WxCacheTimeMin, parkconfigs, new string[] { "2", "2" });
                    }
                    else if (appName == "CRM服务" && pramName == appName) {
                        CrmConfig crmConfig = new CrmConfig();
                        // The plain CRM settings come straight from the row's url, key and secret
                        // columns; the additional column is not read.
                        crmConfig.Crmurl = ZT_CACHE_appInfos[i].appUrl;
                        crmConfig.CrmKey = ZT_CACHE_appInfos[i].appKey;
                        crmConfig.CrmSecret = ZT_CACHE_appInfos[i].appSecret;
                        //放入cache
                        CacheManager.AddCache("WeChat_crmConfig", config.WxCacheTimeMin, crmConfig, new string[] { "2", "2" });
                    }
                    else if (appName == "MZK服务" && pramName == appName) {
                        CrmConfig crmConfig = new CrmConfig();
                        crmConfig.Crmurl = ZT_CACHE_appInfos[i].appUrl;
                        crmConfig.CrmKey = ZT_CACHE_appInfos[i].appKey;
                        crmConfig.CrmSecret = ZT_CACHE_appInfos[i].appSecret;
                        //放入cache
                        CacheManager.AddCache("WeChat_mzkConfig", config.WxCacheTimeMin, crmConfig, new string[] { "2", "2" });
                    }
                    else if (appName == "ERP服务" && pramName == appName) {
                        ErpConfig erpConfig = new ErpConfig(); ;
                        erpConfig.Erpurl = ZT_CACHE_appInfos[i].appUrl;
                        erpConfig.ErpKey = ZT_CACHE_appInfos[i].appKey;
                        erpConfig.ErpSecret = ZT_CACHE_appInfos[i].appSecret;
                        //放入cache
                        CacheManager.AddCache("WeChat_erpConfig", config.WxCacheTimeMin, erpConfig, new string[] { "2", "2" });
                    } else if (appName == "WXZF" && pramName == appName) {
                        WXZFConfig item = new WXZFConfig();
                        // Here additional is a single JSON object. The merchant key comes from
                        // appKey, the certificate path from appUrl and the certificate password
                        // from appSecret.
                        BFPLATZTManager.ZT_CACHE_appInfoitem zcai_item = Newtonsoft.Json.JsonConvert.DeserializeObject<BFPLATZTManager.ZT_CACHE_appInfoitem>(ZT_CACHE_appInfos[i].additional);

                        item.appId = zcai_item.appId;
                        item.MCHID = zcai_item.MCHID;
                        item.KEY = ZT_CACHE_appInfos[i].appKey;
                        item.SSLCERT_PATH=ZT_CACHE_appInfos[i].appUrl;
                        item.SSLCERT_PASSWORD =ZT_CACHE_appInfos[i].appSecret;
                        item.WechatPayUrl = zcai_item.WechatPayUrl;
                        item.WechatLimitPay = zcai_item.WechatLimitPay;
                        item.Sub_Appid = zcai_item.Sub_Appid;
                        item.sub_mch_id = zcai_item.sub_mch_id;
                        item.BankType = zcai_item.BankType;
                        // Convert.ToInt32 returns 0 for a null rzStoreId but throws on an empty
                        // string. The parking branch instead skips empty values.
                        item.storeId = Convert.ToInt32(zcai_item.rzStoreId);

                        wxzfconfig.Add(item);
                        // The cache is rewritten after each WXZF row with the same growing list.
                        // With three rows, it holds one entry after the first row and all three
                        // after the third.
                        CacheManager.AddCache("WeChat_WXZFConfigs", config.WxCacheTimeMin, wxzfconfig, new string[] { "2", "2" });
                    }
                    else if (appName == "IMAGEPATH" && pramName == appName) {
                        ImageConfig imageconfig = new ImageConfig();
                        imageconfig.TelvotixImageUrl = ZT_CACHE_appInfos[i].appUrl;
                        imageconfig.TelvotixImageScrect = ZT_CACHE_appInfos[i].appSecret;

                        BFPLATZTManager.ZT_CACHE_appInfoitem zcai_item = Newtonsoft.Json.JsonConvert.DeserializeObject<BFPLATZTManager.ZT_CACHE_appInfoitem>(ZT_CACHE_appInfos[i].additional);
                        imageconfig.BaseUrl_Wide = zcai_item.IP_PUB;
                        // The wide-area directory is always set to empty; only the local directory
                        // comes from the row.
                        imageconfig.BaseDir_Wide = string.Empty;
                        imageconfig.BaseUrl_Local = zcai_item.IP_NET;
                        imageconfig.BaseDir_Local = zcai_item.DIR;
                        imageconfig.BaseUrl_Link = zcai_item.FIRST_DIR;

                        //放入cache
                        CacheManager.AddCache("WeChat_ImageConfig", config.WxCacheTimeMin, imageconfig, new string[] { "2", "2" });
                    }
                    else if (appName == "NOTECONFIG" && pramName == appName) {
                        // Note settings are cached under "WeChat_noteConfig"; no property in this
                        // class reads that key.
                        NoteConfig note = new NoteConfig();
                        note.appUrl = ZT_CACHE_appInfos[i].appUrl;
                        note.appKey = ZT_CACHE_appInfos[i].appKey;
                        note.appSecret = ZT_CACHE_appInfos[i].appSecret;

                        BFPLATZTManager.ZT_CACHE_appInfoitem zcai_item = Newtonsoft.Json.JsonConvert.DeserializeObject<BFPLATZTManager.ZT_CACHE_appInfoitem>(ZT_CACHE_appInfos[i].additional);
                        note.SignName = zcai_item.SignName;
                        note.NoteType = zcai_item.NoteType;
                        note.SignatureMethod = zcai_item.SignatureMethod;
                        note.SignatureVersion = zcai_item.SignatureVersion;
                        note.Format = zcai_item.Format;
                        note.Version = zcai_item.version;

                        note.RegionId = zcai_item.RegionId;
                        note.sendmsg_type = zcai_item.sendmsg_type;
                        note.AccessKeyId = zcai_item.AccessKeyId;
                        note.Action = zcai_item.Action;

                        if (pramName == appName) {
                            //放入cache
                            CacheManager.AddCache("WeChat_noteConfig", config.WxCacheTimeMin, note, new string[] { "2", "2" });
                        }
                    } else if (appName == "电子印章" && pramName == appName) {
                        CrmConfig dzyzconfig = new CrmConfig();
                        // Cached under "WeChat_dzyz", the key read by the CrmConfig property. The
                        // app id comes from the additional JSON, not from the row columns.
                        dzyzconfig.DZYZurl = ZT_CACHE_appInfos[i].appUrl;
                        dzyzconfig.DZYZKey = ZT_CACHE_appInfos[i].appKey;
                        dzyzconfig.DZYZSecret = ZT_CACHE_appInfos[i].appSecret;

                        BFPLATZTManager.ZT_CACHE_appInfoitem zcai_item = Newtonsoft.Json.JsonConvert.DeserializeObject<BFPLATZTManager.ZT_CACHE_appInfoitem>(ZT_CACHE_appInfos[i].additional);
                        dzyzconfig.DZYZAPPID = zcai_item.appId;

                        if (pramName == appName) {
                            CacheManager.AddCache("WeChat_dzyz", config.WxCacheTimeMin, dzyzconfig, new string[] { "2", "2" });
                        }
                    } else if (appName == "百度ocr" && pramName == appName) {
                        BDConfig ocr = new BDConfig();
                        // Cached under "WeChat_baiduocr", the key read by BDConfig. The appID
                        // comes from the additional JSON.
                        ocr.APPURL = ZT_CACHE_appInfos[i].appUrl;
                        ocr.appKey = ZT_CACHE_appInfos[i].appKey;
                        ocr.appSecret = ZT_CACHE_appInfos[i].appSecret;

                        BFPLATZTManager.ZT_CACHE_appInfoitem zcai_item = Newtonsoft.Json.JsonConvert.DeserializeObject<BFPLATZTManager.ZT_CACHE_appInfoitem>(ZT_CACHE_appInfos[i].additional);
                        ocr.appID = zcai_item.appId;

                        if (pramName == appName) {
                            CacheManager.AddCache("WeChat_baiduocr", config.WxCacheTimeMin, ocr, new string[] { "2", "2" });
                        }
                    }

                }
            }
        }


        /*直连微会员*/
        public static void Get_BFSYS_APPS(out string msg, out List<BFPLATZTManager.ZT_CACHE_appInfo> resultInfo) {
            // resultInfo is set to an empty list first, so on any failure the caller gets an empty
            // or partial list rather than null, and msg holds a fixed error text. The outer
            // finally closes the connection on every path, including the early returns.
            msg = "";
            string logMsg = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder StringSql = new StringBuilder();
            resultInfo = new List<BFPLATZTManager.ZT_CACHE_appInfo>();
            try {
                /*------------------------------------------*/
                try {
                    conn.Open();
                } catch (Exception ex) {
                    msg = "微信服务处理出错";
                    if (ex is MyDbException) {
                        logMsg = msg + " " + ex.Message;
                    } else {
                        logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("Get_BFSYS_APPS:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    return;
                }

                /*------------------------------------------*/
                try {
                    StringSql.Length = 0;
                    StringSql.Append("SELECT APPNAME,APPURL,APPKEY,APPSECRET,ADDITIONAL  FROM BFSYS_APPS where sysid=610");
                    cmd.CommandText = StringSql.ToString();
                    // The SQL is logged before it runs, so a failing query still appears in the
                    // data log.
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read()) {
                        BFPLATZTManager.ZT_CACHE_appInfo zcai = new BFPLATZTManager.ZT_CACHE_appInfo();

                        // Every column is read through DbUtils.GetString using the charset flag
                        // from Config. Reading Config here also ensures InitiateData has run.
                        zcai.appName = DbUtils.GetString(dr, 0, Config.DbCharSetIsNotChinese, 200);
                        zcai.appUrl = DbUtils.GetString(dr, 1, Config.DbCharSetIsNotChinese, 200);
                        zcai.appKey = DbUtils.GetString(dr, 2, Config.DbCharSetIsNotChinese, 200);
                        zcai.appSecret = DbUtils.GetString(dr, 3, Config.DbCharSetIsNotChinese, 200);
                        zcai.additional = DbUtils.GetString(dr, 4, Config.DbCharSetIsNotChinese, 200);

                        resultInfo.Add(zcai);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                } catch (Exception ex) {
                    msg = "微信服务处理出错";
                    if (ex is MyDbException) {
                        logMsg = msg + " " + ex.Message;
                    } else {
                        logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("Get_BFSYS_APPS:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    return;
                }
                /*-------------------------------------*/
            } finally {
                conn.Close();
            }
        }
        #endregion

        public static void WriteErrorLog(string logText) {
            // Sends all text through Log_Error under a fixed category and source name.
            Log_Error.Error("Error", "WriteErrorLog", logText);
        }

        #region 不处理

        /// <summary>
        /// errorMsg is always the same generic text meant for clients, while errorLog carries the
        /// detail. A MyDbException is logged as either a connection error or an operation error,
        /// and the operation error appends its SQL when the SQL is non-empty. dbConnError is true
        /// only for a MyDbException whose IsConnError is set.
        /// </summary>
        public static void ParseException(out string errorMsg, out string errorLog, out bool dbConnError, Exception e) {
            errorMsg = string.Empty;
            errorLog = string.Empty;
            dbConnError = false;
            if (e is MyDbException) {
                dbConnError = (e as MyDbException).IsConnError;
                if (dbConnError)
                    errorLog = "微信 数据库连接出错 " + e.Message;
                else {
                    errorLog = "微信 数据库操作出错 " + e.Message;
                    if ((e as MyDbException).Sql.Length > 0)
                        errorLog += "\r\n " + (e as MyDbException).Sql;
                }
            } else {
                errorLog = "微信 服务处理出错 " + e.Message;
            }
            errorMsg = "微信服务器处理出错";
        }

        public static string Json_ToShortDateString(object json) {
            IsoDateTimeConverter timeConverter2 = new IsoDateTimeConverter();
            // Serializes as indented JSON and writes DateTime values as year-month-day only,
            // dropping the time part.
            timeConverter2.DateTimeFormat = "yyyy'-'MM'-'dd";
            return Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented, timeConverter2);
        }

        public static string Json_ToShortDateString2(object json) {
            IsoDateTimeConverter timeConverter2 = new IsoDateTimeConverter();
            // Same as Json_ToShortDateString, but keeps the time to the second; fractions of a
            // second are dropped.
            timeConverter2.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            return Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented, timeConverter2);
        }

        public static bool CheckToken(out string msg, out string uuid, string token) {
            msg = string.Empty;
            uuid = string.Empty;
            return msg.Length == 0;
        }

        public static bool CheckTokenIsLogin(out int vipId, out int appId, out int masterId, string token) {
            vipId = 0;
            appId = 0;
            masterId = 0;
            return true;
        }

        #endregion

        public static int GetChooseStoreId(string token) {
            // if linking multiple stores, get current store id; else return 0
            return 0;
        }
    }
}
