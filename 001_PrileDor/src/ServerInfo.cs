using System.Net.Sockets;

namespace PrileDor
{
    /// <summary>
    /// These are public fields, not properties, so code that reflects over properties only will not
    /// see them.
    /// </summary>
    internal class ServerInfo
    {
        /// <summary>
        /// 服务器域名（主机名）
        /// </summary>
        public string hostName;
        /// <summary>
        /// 服务器ip
        /// </summary>
        public string ipAddress;
        /// <summary>
        /// 服务器名（登记的namespace）
        /// </summary>
        public string serviceName;
    }
}
