using System.Collections.Generic;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 平台地址查询返回
    /// </summary>
    public class PlatformArealistQueryRes
    {
        /// <summary>
        /// 省级列表
        /// </summary>
        public List<PlatformlistQueryRes> districtList = new List<PlatformlistQueryRes>();
    }

    /// <summary>
    /// 省级列表
    /// </summary>
    public class PlatformlistQueryRes
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string CODE;
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME;

        /// <summary>
        /// 市级列表
        /// </summary>
        public List<PlatformlistQueryCity> citys = new List<PlatformlistQueryCity>();
    }

    /// <summary>
    /// 市级列表
    /// </summary>
    public class PlatformlistQueryCity
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string CODE;
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME;
        /// <summary>
        /// 上级行政代码
        /// </summary>
        public string parent;

        /// <summary>
        /// 区/县级列表
        /// </summary>
        public List<PlatformlistQueryAreas> areas = new List<PlatformlistQueryAreas>();
    }

    /// <summary>
    /// 区/县级列表
    /// </summary>
    public class PlatformlistQueryAreas
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string CODE;
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME;
        /// <summary>
        /// 上级行政代码
        /// </summary>
        public string parent;

        /// <summary>
        /// 街/镇级列表
        /// </summary>
        public List<PlatformlistQueryStreets> streets = new List<PlatformlistQueryStreets>();
        }

    /// <summary>
    /// 街/镇级列表
    /// </summary>
    public class PlatformlistQueryStreets
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string CODE;
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME;
        /// <summary>
        /// 上级行政代码
        /// </summary>
        public string parent;
    }

    /// <summary>
    /// Flat area list reply. Unlike PlatformArealistQueryRes, districtList is not initialised, so
    /// it is null until assigned and an empty result may come back as null rather than an empty
    /// list.
    /// </summary>
    public class ArealistQueryRes
    {
        public List<listQueryRes> districtList;
    }

    /// <summary>
    /// One area with only code and name, with no parent link and no children, so levels cannot be
    /// rebuilt from this shape alone.
    /// </summary>
    public class listQueryRes
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string CODE;
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME;
    }

    /// <summary>
    /// Request for an area lookup. Both fields are public strings with no defaults, so an unset
    /// code or finalMark arrives as null.
    /// </summary>
    public class ArealistQueryReq
    {
        /// <summary>
        /// Administrative code to look up; child levels in the platform tree link back through
        /// their parent field to the CODE of the level above.
        /// </summary>
        public string code;
        public string finalMark;
    }
}
