/*
 * Describes the tracing configuration as nested plain objects: health-check settings, request-log
 * settings with per-route extension filters, and a list of routes excluded from logging. Apart
 * from excludeRouteList, every member is an auto-property with no logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileDor
{
    internal class BflogTraceConfig
    {
        private List<string> _excludeRouteList;
        /// <summary>
        /// 服务健康处理相关的配置
        /// </summary>
        public ServiceHealth serviceHealth { get; set; }
        /// <summary>
        /// 请求响应情况记录到日志的配置
        /// </summary>
        public BflogTrace bfLogTrace { get; set; }

        /// <summary>
        /// 排除日志记录路由列表（SDK主动排除）
        /// </summary>
        public List<string> excludeRouteList
        {
            // Creates the list if it is null and adds the GETLIST route if absent. That route is
            // the method the config lookup calls, and it stays excluded even when the
            // configuration omits it or sets the list to null. The Contains check stops it from
            // being added twice.
            get
            {
                if (_excludeRouteList == null)
                    _excludeRouteList = new List<string>();
                //SDK默认排除的路由
                if (!_excludeRouteList.Contains("TELVOTIX.BFLIB.SERVICE.GETLIST"))
                {
                    _excludeRouteList.Add("TELVOTIX.BFLIB.SERVICE.GETLIST");
                }
                return _excludeRouteList;
            }
            set
            {
                // Assigning null is allowed; the next read replaces it with a list holding only
                // the default route.
                _excludeRouteList = value;
            }
        }
        /// <summary>
        /// 服务健康处理相关的配置
        /// </summary>
        internal class ServiceHealth
        {
            public bool enabled { get; set; }
            /// <summary>
            /// 采集间隔时间(单位：秒)
            /// </summary>
            public int interval { get; set; }
        }
        /// <summary>
        /// 请求响应情况记录到日志的配置
        /// </summary>
        internal class BflogTrace
        {
            /// <summary>
            /// 拉取配置间隔时间(单位：毫秒)
            /// </summary>
            public int pullConfigInterval { get; set; }
            /// <summary>
            /// 是否启用日志记录
            /// </summary>
            public bool enabled { get; set; }
            /// <summary>
            /// 存储内容大小（单位，字符串长度）
            /// </summary>
            public int storageContentLength { get; set; }

            public List<BflogTraceRouteInfo> routeList { get; set; }
        }
        internal class BflogTraceRouteInfo
        {
            /// <summary>
            /// 路由配置字符串
            /// </summary>
            public string routeString { get; set; }
            /// <summary>
            /// 排除的后缀名列表
            /// </summary>
            public List<string> excludeExtensionList { get; set; }
            /// <summary>
            /// 包括的后缀名列表
            /// </summary>
            public List<string> includeExtensionList { get; set; }
        }
    }
}
