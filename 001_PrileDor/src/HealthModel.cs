using System;

namespace PrileDor
{
    /// <summary>
    /// 服务健康检查实体类
    /// </summary>
    internal class HealthModel
    {
        /// <summary>
        /// 主机名
        /// </summary>
        public string hostName { get; set; }
        /// <summary>
        /// 服务名
        /// </summary>
        public string serviceName { get; set; }
        /// <summary>
        /// ip地址
        /// </summary>
        public string ipAddress { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createtime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// The createtime and updateTime properties above stay DateTime.MinValue unless assigned.
        /// val has no fixed format in this class.
        /// </summary>
        public string val { get; set; }
    }
}
