using BFLogFactory;
using Newtonsoft.Json;
using PaymentLib;
using System.Collections.Concurrent;
using System.Collections.Generic;





namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 查询年月的字段对象类
    /// </summary>
    public class WeChatConditionOfYearMonth
    {
        /// <summary>
        /// yearmonth
        /// </summary>
        public string yearmonth { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public WeChatConditionOfYearMonth()
        {
            yearmonth = string.Empty;
        }
    }
    /// <summary>
    /// 简易获取对象个人消费记录的条件数据类
    /// </summary>
    public class WeChatConditionOfDate
    {
        /// <summary>
        /// beginDate
        /// </summary>
        public string beginDate { get; set; }
        /// <summary>
        /// endDate
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public WeChatConditionOfDate()
        {
            beginDate = string.Empty;
            endDate = string.Empty;
        }
    }
    /// <summary>
    /// 简易获取对象个人消费记录的条件数据类
    /// </summary>
    public class WeChatConditionMonth
    {
        /// <summary>
        /// months
        /// </summary>
        public int months { get; set; }
        /// <summary>
        /// 交易id
        /// </summary>
        public int saleBillId { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public WeChatConditionMonth()
        {
            months = 0;
            saleBillId = 0;
        }
    }
    /// <summary>
    /// One purchased line in an AppVipCardSaleBillItem receipt; numeric fields are strings so they
    /// reach the client already formatted, with "0.00" as the default for money and points.
    /// </summary>
    public class AppSaleArticleItem
    {
        public int inx { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string articleName { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brandName { get; set  ; }
        /// <summary>
        /// 购买数量
        /// </summary>


        public string quantity { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string saleMoney { get; set; }
        /// <summary>
        /// gainCent is kept as text like saleMoney; an item with no points earned reads "0.00"
        /// rather than null.
        /// </summary>
        public string gainCent { get; set; }
        public AppSaleArticleItem()
        {
            inx = 0;
            articleName = string.Empty;
            brandName  =string.Empty;
            // quantity defaults to "0" without decimals, unlike the money fields, so a client that
            // parses it as an integer still works on an empty item.
            quantity = "0";
            saleMoney = "0.00";
            gainCent = "0.00";
        }

    }
    /// <summary>
    /// One receipt in a member's purchase history, holding its items and payment lines; totals are
    /// preformatted strings while point is a number.
    /// </summary>
    public class AppVipCardSaleBillItem
    {
        public int id { get; set; }



        public string timeShopping { get; set; }




        public string billId { get; set; }


        public string posId { get; set; }



        public string storeName { get; set; }


        public string totalMoney { get; set; }
        public string totalCent { get; set; }

        public List<AppSaleArticleItem> articleItems { get; set; }

        /// <summary>
        /// weekOfMonth
        /// </summary>
        public int weekOfMonth { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public double point { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardcode { get; set; }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vipTypeName { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public List<AppSaleZFFSItem> zffsItems { get; set; }




        public AppVipCardSaleBillItem()
        {
            id = 0;
            timeShopping = string.Empty;
            billId = string.Empty;
            posId = string.Empty;
            storeName = string.Empty;
            totalMoney = "0.00";
            totalCent = "0.00";
            // articleItems and zffsItems start null, not empty, so callers must check for null
            // before iterating, and a receipt with no lines serialises these as null.
            articleItems = null;
            weekOfMonth = 0;
            zffsItems = null;
            point = 0.0;
            cardcode = string.Empty;
            vipTypeName = string.Empty;
        }
    }
    /// <summary>
    /// One payment line of a receipt; zffsid identifies the payment kind and zffsmc carries its
    /// display text.
    /// </summary>
    public class AppSaleZFFSItem
    {
        public int inx { get; set; }
        public int zffsid { get; set; }
        /// <summary>
        /// zffsmc
        /// </summary>
        public string zffsmc { get; set; }
         
        /// <summary>
        /// 金额
        /// </summary>
        public string saleMoney { get; set; }
 
        public AppSaleZFFSItem()
        {
            inx = 0;
            zffsid = 0;
            zffsmc = string.Empty;
            saleMoney = "0.00";
        }
    }
    /// <summary>
    /// 单据详情
    /// </summary>
    public class WeChatGetSaleDetail
    {
        /// <summary>
        /// 门店id
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName { get; set; }
        /// <summary>
        /// 交易单id
        /// </summary>
        public int saleBillId { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string saleTime { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public double saleMoney { get; set; }
        /// <summary>
        /// 小票编号
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// posId is a string here while billId is an int, so the two must not be joined as numbers.
        /// </summary>
        public string posId { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public double quantity { get; set; }
        /// <summary>
        /// 会员id
        /// </summary>
        public int vipId { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipNo { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vipTypeName { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public double cent { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public double discount { get; set; }
        /// <summary>
        /// 收款员
        /// </summary>
        public string cashier { get; set; }


        /// <summary>
        /// Unlike the app receipt classes, detail items and payments use double amounts; values are
        /// not rounded here, so any formatting to two places happens where they are shown.
        /// </summary>
        public List<SaleArticleItem> ArticleItem { get; set; }
        public List<SalePayItem> PayItem { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public WeChatGetSaleDetail()
        {
            storeId = 0;
            storeName = string.Empty;
            saleBillId = 0;
            saleTime = string.Empty;
            saleMoney = 0;
            billId = 0;
            quantity = 0;
            vipId = 0;
            vipNo = string.Empty;
            cent = 0;
            discount = 0;
            // Both lists stay null until filled; a detail with no items or payments keeps null
            // rather than an empty list.
            this.ArticleItem = null;
            PayItem = null;
            vipType = 0;
            vipTypeName = string.Empty;
            cashier = string.Empty;
            posId = string.Empty;
        }
    }

    /// <summary>
    /// Item line of WeChatGetSaleDetail; totalMoney and saleMoney are separate fields and nothing
    /// here keeps them consistent with discount.
    /// </summary>
    public class SaleArticleItem
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string articlecode { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public double saleMoney { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string articleName { get; set; }
        /// <summary>
        /// 购买数量
        /// </summary>
        public double quantity { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public double discount { get; set; }
        /// <summary>
        /// 总计金额
        /// </summary>
        public double totalMoney { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public SaleArticleItem()
        {
            articlecode = string.Empty;
            articleName = string.Empty;
            saleMoney = 0;
            quantity = 0;
            discount = 0;
            totalMoney = 0;
        }
    }


    /// <summary>
    /// Payment line of WeChatGetSaleDetail; payName is free text and payId is the key to match on.
    /// </summary>
    public class SalePayItem
    {
        /// <summary>
        /// 支付方式
        /// </summary>
        public int payId { get; set; }

        public string payName { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public double payMoney { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public SalePayItem()
        {
            payId = 0;
            payName = string.Empty;
            payMoney = 0;
        }
    }
    /// <summary>
    /// Account summary built with public fields rather than properties; Newtonsoft.Json serialises
    /// both, so the JSON names stay the field names as written.
    /// </summary>
    public class WeChatServerMyAccount
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public int vipId = 0;
        /// <summary>
        /// 有效日期
        /// </summary>
        public string validdate = string.Empty;
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vipTypeName = string.Empty;
        /// <summary>
        /// 会员类型
        /// </summary>
        public int vipType = 0;
        /// <summary>
        /// 积分数量
        /// </summary>
        public double point = 0;
        /// <summary>
        /// 消费总额
        /// </summary>
        public double sellMoney = 0;
        /// <summary>
        /// 本期获得积分
        /// </summary>
        public double monthgetpoint = 0;
        /// <summary>
        /// 本期使用积分
        /// </summary>
        public double monthuespoint = 0;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipCard = string.Empty;
        /// <summary>
        /// 门店积分
        /// </summary>
        public List<WeChatServerStorePoint> storePointDetail = null;
        /// <summary>
        /// 月份消费
        /// </summary>
        public List<WeChatServerMonthSale> monthSaleDetail = null;
        /// <summary>
        /// 月份积分变动
        /// </summary>
        public List<WeChatServerMonthPointChange> monthPointDetail = null;
    }
    /// <summary>
    /// Points held at one store; inx orders the entries for display and is not a store key, storeId
    /// is.
    /// </summary>
    public class WeChatServerStorePoint
    {
        public int inx = 0;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName = string.Empty;
        /// <summary>
        /// 门店id
        /// </summary>
        public int storeId = 0;
        /// <summary>
        /// 当前门店积分
        /// </summary>
        public double storePoint = 0;
    }
    /// <summary>
    /// One point movement within a period; mdid and mdmc name the store of the movement.
    /// </summary>
    public class WeChatServerMonthPointChange
    {
        public string cllxname = string.Empty;
        public int cllx = 0;
        /// <summary>
        /// 积分数量
        /// </summary>
        public double point = 0;
        public string pointdetail = string.Empty;
        public string xfsj = string.Empty;
        /// <summary>
        /// 门店id
        /// </summary>
        public int mdid = 0;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string mdmc = string.Empty;
    }
    /// <summary>
    /// Spending for one month; sellMoney is a preformatted string defaulting to "0.00", while the
    /// account total sellMoney is a double.
    /// </summary>
    public class WeChatServerMonthSale
    {
        public string month = string.Empty;
        /// <summary>
        /// 消费金额
        /// </summary>
        public string sellMoney = "0.00";
    }
    /// <summary>
    /// Request carrying the single id used to look up one purchase record.
    /// </summary>
    public class WeChatSellBillDetail
    {
        public int xfjlid { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        public WeChatSellBillDetail()
        {
            xfjlid = 0;
        }
    }

    /// <summary>
    /// 查询主条件类查询订单
    /// </summary>
    public class WeChatGetOrderListForBplateForm_P
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStatus;
        /// <summary>
        /// 订单类型
        /// </summary>
        public string orderType;
        /// <summary>
        /// 支付状态
        /// </summary>
        public string payStatus;
        /// <summary>
        /// pageNo
        /// </summary>
        public int pageNo;
        /// <summary>
        /// pageSize
        /// </summary>
        public int pageSize;
    }
    /// <summary>
    /// 查询订单数据
    /// </summary>
    public class WeChatGetOrderInfoForBplateForm_P
    {
        /// <summary>
        /// orderNo
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 单据类型
        /// </summary>
        public string typeCode;
        /// <summary>
        /// 门店
        /// </summary>
        public string store;
    }
}
