/*
 * A generic request envelope: version, format and timestamp strings wrap a payload of type P in
 * data.
 */
using System;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 安付平台-中台接口请求参数定义
    /// </summary>
    /// <typeparam name="P"></typeparam>
    [Serializable]
    public class TelvotixZtApiParam<P>
    {
        public string version;
        public string format;
        public string timestamp;
        public P  data;
    }
}
