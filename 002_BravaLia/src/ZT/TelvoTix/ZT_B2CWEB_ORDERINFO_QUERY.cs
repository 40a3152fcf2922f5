using System;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 定义：获取订单详情入参格式
    /// </summary>
    public class ZT_B2CWEB_ORDERINFO_QUERY_P
    {
        /// <summary>
        /// This is the request for one order's details. Its reply, unlike the list reply, declares
        /// most numbers nullable, so a field left unfilled stays null rather than 0. payStatus is
        /// still a plain int and reads 0 when unfilled.
        /// </summary>
        public string userId;
        /// <summary>
        /// This is the same order number as orderNo in the list reply, so a row from the list can
        /// feed this request.
        /// </summary>
        public string orderNo;
        /// <summary>
        /// typeCode is a free string, and this type puts no check on its values.
        /// </summary>
        public string typeCode;

        //添加门店编码，作为入参
        public string store;
    }

    /// <summary>
    /// 定义：获取订单详情出参格式
    /// </summary>
    [Serializable]
    public class ZT_B2CWEB_ORDERINFO_QUERY_R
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
        public  int? orderStatus;
        /// <summary>
        /// 订单操作类型
        /// </summary>
        public  int? orderType;
        /// <summary>
        /// 外部订单号
        /// </summary>
        public  string foreignOrderNo;
        /// <summary>
        /// 渠道编码
        /// </summary>
        public  string channelCode;

        /// <summary>
        /// 渠道appid
        /// </summary>
        public string channelAppid;

        /// <summary>
        /// 渠道机构编号
        /// </summary>
        public  string channelNo;

        /// <summary>
        /// 渠道父机构编码
        /// </summary>
        public  string channelMasterNo;
       
        
        /// <summary>
        /// 门店编号
        /// </summary>
        public  string storeId;

        /// <summary>
        /// 门店名称
        /// </summary>
        public  string storeName;


        /// <summary>
        /// 收银机号
        /// </summary>
        public  string posNo;

        /// <summary>
        /// 操作工号
        /// </summary>
        public  string orderEr;
        /// <summary>
        /// 操作人姓名
        /// </summary>
        public  string orderErName;
       
        /// <summary>
        /// 订单创建时间
        /// </summary>
        public  string orderCreateDate;
        /// <summary>
        /// 订单金额
        /// </summary>
        public  float? orderAmount;
        /// <summary>
        /// 订单商品总数量
        /// </summary>
        public float? orderProductQuantity;
        /// <summary>
        /// 订单信息
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_OrderInfo orderInfo;
        
        /// <summary>
        /// 支付状态
        /// </summary>
        public  int payStatus;

        /// <summary>
        /// 支付方式列表
        /// </summary>
        public ZT_B2CWEB_ORDER_QUERY_PayMode[] payModeList;
        
        /// <summary>
        /// 用户主次支付方式
        /// </summary>
        public int? payMode;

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
