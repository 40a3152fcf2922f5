using System;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 定义：获取订单列表入参格式
    /// </summary>
    public class ZT_B2CWEB_ORDERLIST_QUERY_P
    {
        /// <summary>
        /// The filters are sent as strings, though the reply type carries orderStatus, orderType
        /// and payStatus as ints.
        /// </summary>
        public string userId;
        /// <summary>
        /// An empty string and null are both possible here; this type does not tell them apart.
        /// </summary>
        public string orderStatus;
        public string orderType;
        public string payStatus;
        /// <summary>
        /// The paging values are plain ints. If left unset they are 0, not absent, so always set
        /// pageNo and pageSize.
        /// </summary>
        public int pageNo;
        /// <summary>
        /// Both amounts and quantities in the reply are float, so large totals lose cents. For
        /// example, 1234567.89 is held as 1234567.875.
        /// </summary>
        public int pageSize;
    }

    /// <summary>
    /// 定义：获取订单列表出参格式
    /// </summary>
    [Serializable]
    public class ZT_B2CWEB_ORDERLIST_QUERY_R
    {

        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNo;

        /// <summary>
        /// 原始订单编号
        /// </summary>
        public string originalOrderNo;
        /// <summary>
        /// 订单状态
        /// </summary>
        public int orderStatus;
        /// <summary>
        /// 订单操作类型
        /// </summary>
        public int orderType;
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string foreignOrderNo;
        /// <summary>
        /// 渠道编码
        /// </summary>
        public string channelCode;

        /// <summary>
        /// 渠道appid
        /// </summary>
        public string channelAppid;

        /// <summary>
        /// 渠道机构编号
        /// </summary>
        public string channelNo;

        /// <summary>
        /// 渠道父机构编码
        /// </summary>
        public string channelMasterNo;


        /// <summary>
        /// 门店编号
        /// </summary>
        public string storeId;

        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName;


        /// <summary>
        /// 收银机号
        /// </summary>
        public string posNo;

        /// <summary>
        /// 操作工号
        /// </summary>
        public string orderEr;
        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string orderErName;

        /// <summary>
        /// 订单创建时间
        /// </summary>
        public string orderCreateDate;
        /// <summary>
        /// 订单金额
        /// </summary>
        public float orderAmount;
        /// <summary>
        /// 订单商品总数量
        /// </summary>
        public float orderProductQuantity;
        /// <summary>
        /// 订单信息
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_OrderInfo orderInfo;

        /// <summary>
        /// 支付状态
        /// </summary>
        public int payStatus;

        /// <summary>
        /// 支付方式列表
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_PayMode[] payModeList;

        /// <summary>
        /// 用户主次支付方式
        /// </summary>
        public int payMode;

        /// <summary>
        /// 商品明细
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_OrderItem[] productList;

        /// <summary>
        /// 订单补偿信息
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_BackInfo backInfo;
    }
}
