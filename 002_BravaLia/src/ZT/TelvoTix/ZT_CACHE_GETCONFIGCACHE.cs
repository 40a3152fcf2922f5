/*
 * Declares two classes with identical fields, an integer sysid plus companyCode, prefix and key
 * strings; only the first is documented as query input.
 */
namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 参数查询入参结构
    /// </summary>
    public class ZT_CACHE_GETCONFIGCACHEInfo_P
    {
        public int sysid;
        public string companyCode;
        public string prefix;
        public string key;

    }

    public class ZT_CACHE_CONFIGInfo {
        public int sysid;
        public string companyCode;
        public string prefix;
        public string key;
    }
    
}
