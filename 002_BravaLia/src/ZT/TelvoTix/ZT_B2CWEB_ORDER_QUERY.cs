namespace BravaLia.ZT.TelvoTix
{
    //订单信息
    public class ZT_B2CWEB_ORDER_QUERY_OrderInfo
    {
        /// <summary>
        /// 订单积分
        /// </summary>
        public float? orderScore;

    }

    /// <summary>
    /// This type is the element of payModeList in both the list and the detail replies. payAmount
    /// is nullable, so a sum over the list must treat null as missing rather than as 0. Amounts are
    /// float and hold about seven significant digits, so 123456.78 is stored as 123456.78125. Round
    /// before comparing the sum of payAmount with orderAmount. payCode and payName are free
    /// strings; no fixed set of codes is defined in this type, so map them by exact text.
    /// </summary>
    public class ZT_B2CWEB_ORDER_QUERY_PayMode
    {
        /// <summary>
        /// 支付方式编码
        /// </summary>
        public string payCode;

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string payName;

        /// <summary>
        /// 支付金额
        /// </summary>
        public float? payAmount;
    }

    //订单补偿信息
    public class ZT_B2CWEB_ORDER_QUERY_BackInfo
    {
        /// <summary>
        /// 退还金额
        /// </summary>
        public float? backAmount;

        /// <summary>
        /// 退还积分
        /// </summary>
        public float? returnScore;

        /// <summary>
        /// 账户交易积分
        /// </summary>
        public float? backScore;
    }

    /// <summary>
    /// 商品信息列表
    /// </summary>
    public class ZT_B2CWEB_ORDER_QUERY_OrderItem
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 商品总数
        /// </summary>
        public float? productQuantity;
        /// <summary>
        /// 商品sku编号
        /// </summary>
        public long? skuId;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string name;
        /// <summary>
        /// 原价
        /// </summary>
        public string price;
        /// <summary>
        /// 数量
        /// </summary>
        public float? quantity;
        /// <summary>
        /// 现价
        /// </summary>
        public float? curPrice;
        /// <summary>
        /// 是否在售(yes:在售 no:不在售)
        /// </summary>
        public string isOnSale;
        /// <summary>
        /// 商品主图
        /// </summary>
        public string mainPicUrl;
        /// <summary>
        /// 安全编号
        /// </summary>
        public string secureId;
        /// <summary>
        /// 店铺编码
        /// </summary>
        public long? storeId;
        /// <summary>
        /// 销量
        /// </summary>
        public float? sales;
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brandName;
        /// <summary>
        /// 展示价
        /// </summary>
        public string onSalePrice;
        /// <summary>
        /// 是否参与促销(0：无促销、1：优惠)
        /// </summary>
        public int? onSale;
        /// <summary>
        /// 优惠活动图
        /// </summary>
        public string promotionPicUrl;
        /// <summary>
        /// 属性账号
        /// </summary>
        public string[] nameList;
    }

    //物流信息
    public class ZT_B2CWEB_ORDER_QUERY_OrderLogistics
    {
        /// <summary>
        /// 物流详情
        /// </summary>
        public string shContent;

        /// <summary>
        /// 物流时间
        /// </summary>
        public string shTime;

        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string shrName;

        /// <summary>
        /// 收货地址
        /// </summary>
        public string shrAddress;

        /// <summary>
        /// 收货人电话
        /// </summary>
        public string shrPhone;
    }
}
