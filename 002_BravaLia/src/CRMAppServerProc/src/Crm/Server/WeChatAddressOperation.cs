using System.Collections.Generic;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// -用于写会员地址信息
    /// </summary>
    public class WeChatAddressOperation
    {
        /// <summary>
        /// -表示添加或修改的类型：0-添加；1-修改
        /// </summary>
        public int opertaionid { get; set; }

        /// <summary>
        /// -省
        /// </summary>
        public string province { get; set; }

        /// <summary>
        /// -市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// -区
        /// </summary>
        public string district { get; set; }

        /// <summary>
        /// -详细地址
        /// </summary>
        public string alladdress { get; set; }

        /// <summary>
        /// -手机号码
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// -附言
        /// </summary>
        public string postscript { get; set; }

        /// <summary>
        /// -收件人
        /// </summary>
        public string consignee { get; set; }

        /// <summary>
        /// -是否默认：0-默认；1-添加
        /// </summary>
        public int mradd { get; set; }

        /// <summary>
        /// -邮编
        /// </summary>
        public string postnum { get; set; }

        /// <summary>
        /// -会员Id号
        /// </summary>
        public int vipid { get; set; }

        /// <summary>
        /// -会员个性地址记录标识
        /// </summary>
        public int jlbh { get; set; }
    }

    /// <summary>
    /// -用于填充会员收货地址
    /// </summary>
    public class AddressItem
    {
        /// <summary>
        /// Holds the member's delivery addresses; never initialised here, so it stays null until
        /// assigned, and readers must check for null before iterating.
        /// </summary>
        public List<AddressList> addlist { get; set; }
    }

    /// <summary>
    /// -收货地址实体
    /// </summary>
    public class AddressList
    {
        /// <summary>
        /// -省
        /// </summary>
        public string province { get; set; }

        /// <summary>
        /// -市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// -区
        /// </summary>
        public string district { get; set; }

        /// <summary>
        /// -详细地址
        /// </summary>
        public string alladdress { get; set; }

        /// <summary>
        /// -手机号码
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// -收货人
        /// </summary>
        public string consignee { get; set; }

        /// <summary>
        /// -是否默认：0-默认；1-添加
        /// </summary>
        public int mradd { get; set; }

        /// <summary>
        /// -邮编
        /// </summary>
        public string postnum { get; set; }

        /// <summary>
        /// -会员标识编号
        /// </summary>
        public int vipid { get; set; }

        /// <summary>
        /// -会员个性地址标识号
        /// </summary>
        public int jlbh { get; set; }
    }
}
