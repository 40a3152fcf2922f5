using System.Collections.Generic;

namespace ICrmLib.Model.Sale
{
    /// <summary>
    /// 带明细接口
    /// </summary>
    public class CRM_VIP_GETSALEITEM_P
    {
        /// <summary>
        /// 会员id(必选)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 开始交易时间(可不填,默认传'')
        /// </summary>
        public string time_Begin = string.Empty;
        /// <summary>
        ///  结束交易时间(可不填,默认传'')
        /// </summary>
        public string time_End = string.Empty;
        /// <summary>
        ///  门店编码(根据门店来查,可不填,默认传'')
        /// </summary>
        public string storeCode = string.Empty;
        /// <summary>
        ///  系统编码(可不填,默认传'')
        /// </summary>
        public string posId = string.Empty;
        /// <summary>
        ///  小票单据号(可不填,默认传0)
        /// </summary>
        public int billId = 0;
    }

    /// <summary>
    /// VipSaleItems is null when the reply omits it.
    /// </summary>
    public class CRM_VIP_GETSALEITEM_R
    {
        /// <summary>
        /// 带明细列表
        /// </summary>
        public List<CRM_VIP_SaleItemInfo> VipSaleItems;
    }

    /// <summary>
    /// 带明细
    /// </summary>
    public class CRM_VIP_SaleItemInfo
    {
        /// <summary>
        /// 交易日期
        /// </summary>
        public string saleTime;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName;
        /// <summary>
        /// 系统编码
        /// </summary>
        public string posId;
        /// <summary>
        /// 小票单据号
        /// </summary>
        public int billId;
        /// <summary>
        /// 部门名称
        /// </summary>
        public string deptName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string articleName;
        /// <summary>
        /// 消费数量
        /// </summary>
        public double saleNum;
        /// <summary>
        /// 消费总价
        /// </summary>
        public double saleMoney;
        /// <summary>
        /// 获得积分
        /// </summary>
        public double gainedCent;
        /// <summary>
        /// 折扣
        /// </summary>
        public double discount;
    }


    /// <summary>
    /// 不带明细接口
    /// </summary>
    public class CRM_VIP_GETSALE_P
    {
        /// <summary>
        /// 会员id(必选)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 开始交易时间(可不填,默认传'')
        /// </summary>
        public string time_Begin = string.Empty;
        /// <summary>
        ///  结束交易时间(可不填,默认传'')
        /// </summary>
        public string time_End = string.Empty;
        /// <summary>
        ///  门店编码(根据门店来查,可不填,默认传'')
        /// </summary>
        public string storeCode = string.Empty;
        /// <summary>
        ///  系统编码(可不填,默认传0)
        /// </summary>
        public int saleBillId = 0;
    }

    /// <summary>
    /// Uses the same key, VipSaleItems, as the detailed reply, but each element is a bill with its
    /// own articleList. Unknown keys are ignored, so reading one reply as the other type leaves
    /// fields at defaults instead of failing.
    /// </summary>
    public class CRM_VIP_GETSALE_R
    {
        /// <summary>
        /// 带明细列表
        /// </summary>
        public List<CRM_VIP_SaleInfo> VipSaleItems;
    }

    /// <summary>
    /// saleMoney and saleNum are doubles, so sums can pick up binary rounding: 0.1 + 0.2 gives
    /// 0.30000000000000004.
    /// </summary>
    public class BillArticle
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int inx;
        /// <summary>
        ///  消费总价
        /// </summary>
        public double saleMoney;
        /// <summary>
        /// 商品编码
        /// </summary>
        public string articleCode;
        /// <summary>
        ///  合同编码
        /// </summary>
        public string contractCode;
        /// <summary>
        /// 合同ID
        /// </summary>
        public int contractId;
        /// <summary>
        /// 消费数量
        /// </summary>
        public double saleNum;


    }

    /// <summary>
    /// 带明细
    /// </summary>
    public class CRM_VIP_SaleInfo
    {
        /// <summary>
        /// Int型，会员ID
        /// </summary>
        public int vipId;
        /// <summary>
        /// Int型
        /// </summary>
        public int saleBillId;
        /// <summary>
        /// 交易时间
        /// </summary>
        public string saleDate;
        /// <summary>
        /// 门店编号
        /// </summary>
        public string storeCode;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName;
        /// <summary>
        ///  系统编码
        /// </summary>
        public string posId;
        /// <summary>
        /// 小票单据号
        /// </summary>
        public int billId;
        /// <summary>
        /// 消费数量
        /// </summary>
        public double saleNum;

        /// <summary>
        ///  消费总价
        /// </summary>
        public double saleMoney;

        /// <summary>
        ///  获得积分
        /// </summary>
        public double gainedCent;

        /// <summary>
        ///  商品明细
        /// </summary>
        public List<BillArticle> articleList;


    }
}
