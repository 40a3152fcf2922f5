/*
 * Caches objects per caller behind a configurable backend. CacheManager checks the global disable
 * switch, normalises the timeout, appends the current MAuthid to the key and dispatches to one
 * backend class. Types with no matching branch go to the ASP.NET runtime cache. ServerCacheProc
 * builds the final key by joining the extra values with underscores and stores the object with an
 * absolute expiry. Add and Get must receive the same key and values in the same order to reach the
 * same entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;

namespace CRMAppServerProc.Cache
{
    /// <summary>
    /// 缓存管理
    /// </summary>
    public class CacheManager
    {    

        /// <summary>
        /// Read once, when the type is initialised, so a later change to the config value does not
        /// switch backends in a running process.
        /// </summary>
        public static WxCacheType CurrentCacheType = (WxCacheType)BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.WxCacheType;

        public static void AddCache(string key, int? timeout, object obj, params string[] values)
        {
            if (BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.IsWxCacheDisable) return;

            // A null timeout compares false here and stays null; ServerCacheProc then uses 10
            // minutes. Zero or negative values are replaced by the configured minimum.
            if (timeout <= 0)
            {
                timeout = BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.WxCacheTimeMin;
            }
            // Appending the MAuthid keeps entries apart per caller, so a value cached under one id
            // is never returned to another.
            key += BravaLia.Crm.AppServer.BaseUtil.getMAuthid();
            if (CurrentCacheType == WxCacheType.ServerCache)
            {
                ServerCacheProc.AddCache(key, timeout, obj, values);
            }
            else if (CurrentCacheType == WxCacheType.RedisCache)
            {
                 RedisCacheProc.AddCache(key, timeout, obj, values);
            }
            else if (CurrentCacheType == WxCacheType.MemberCache)
            {
                MemberCacheProc.AddCache(key, timeout, obj, values);
            }
            else
            {           
                ServerCacheProc.AddCache(key, timeout, obj, values);
            }
        }

        public static T GetCache<T>(string key, params string[] values) where T : class
        {
            T t = default(T);
            // A disabled cache reads as a miss (null), so callers must reload the data themselves.
            if (BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.IsWxCacheDisable) return t;

            key += BravaLia.Crm.AppServer.BaseUtil.getMAuthid();

            if (CurrentCacheType == WxCacheType.ServerCache)
            {
                t = ServerCacheProc.GetCache<T>(key, values);
            }
            else if (CurrentCacheType == WxCacheType.RedisCache)
            {
                t = RedisCacheProc.GetCache<T>(key, values);
            }
            else if (CurrentCacheType == WxCacheType.MemberCache)
            {
                t = MemberCacheProc.GetCache<T>(key, values);
            }
            else
            {                
                t = ServerCacheProc.GetCache<T>(key, values);               
            }
            return t;
        }
    }

    /// <summary>
    /// 服务器Cache
    /// </summary>
    public class ServerCacheProc
    {
        public static void AddCache(string key, int? timeout, object obj, params string[] values)
        {
            // Declared outside the try so the catch can log whatever key was built before the
            // failure.
            string strKey = string.Empty;
            try
            {
                // Null objects are never stored, so a null from GetCache always means a miss.
                if (obj == null) return;

                // For example, key "MenuA1" with values "x","y" gives "MenuA1_x_y". With no values
                // it gives "MenuA1_", so the trailing underscore is always present.
                strKey = key + "_" + string.Join("_", values);
                // Cache.Add leaves an existing entry in place instead of replacing it, so the old
                // entry is removed first to make this call an overwrite.
                if (HttpRuntime.Cache[strKey] != null)
                {
                    HttpRuntime.Cache.Remove(strKey);
                }
                var _timeout = timeout.HasValue ? timeout.Value : 10;
                // The expiry is absolute. An entry added with 5 minutes at 10:00 is gone at 10:05
                // however often it is read.
                HttpRuntime.Cache.Add(strKey, obj, null, DateTime.Now.AddMinutes(_timeout), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.High, null);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers only see that the value was not
                // cached.
                BravaLia.Crm.AppServer.Log_Cache.Error("CacheManager", "AddCache", strKey, obj, ex.ToString());
            }
        }


        public static T GetCache<T>(string key, params string[] values) where T : class
        {
            T t = default(T);
            string strKey = string.Empty;
            try
            {
                strKey = key + "_" + string.Join("_", values);
                // The as cast turns a stored object of another type into null, which reads as a
                // miss instead of an exception.
                t = HttpRuntime.Cache[strKey] as T;
            }
            catch (Exception ex)
            {
                t = default(T);
                BravaLia.Crm.AppServer.Log_Cache.Error("CacheManager", "GetCache", strKey, ex.ToString());
            }
            return t;
        }

    }

    /// <summary>
    /// Redis缓存
    /// </summary>
    public class RedisCacheProc
    {
        public static void AddCache(string key, int? timeout, object obj, params string[] values)
        {
            string strKey = string.Empty;
            try
            {
                
            }
            catch (Exception ex)
            {
                BravaLia.Crm.AppServer.Log_Cache.Error("RedisCacheProc", "AddCache", strKey, obj, ex.ToString());
            }
        }

        public static T GetCache<T>(string key, params string[] values) where T : class
        {
            T t = default(T);
            string strKey = string.Empty;
            try
            {

            }
            catch (Exception ex)
            {               
                t = default(T);
                BravaLia.Crm.AppServer.Log_Cache.Error("RedisCacheProc", "GetCache", strKey, ex.ToString());
            }
            return t;
        }
    }


    /// <summary>
    /// Member缓存
    /// </summary>
    public class MemberCacheProc
    {
        public static void AddCache(string key, int? timeout, object obj, params string[] values)
        {
            string strKey = string.Empty;
            try
            {


            }
            catch (Exception ex)
            {
                BravaLia.Crm.AppServer.Log_Cache.Error("MemberCacheProc", "AddCache", strKey, obj, ex.ToString());
            }
        }


        public static T GetCache<T>(string key, params string[] values) where T : class
        {
            T t = default(T);
            string strKey = string.Empty;
            try
            {

            }
            catch (Exception ex)
            {
                t = default(T);
                BravaLia.Crm.AppServer.Log_Cache.Error("MemberCacheProc", "GetCache", strKey, ex.ToString());
            }
            return t;
        }

    }
}
