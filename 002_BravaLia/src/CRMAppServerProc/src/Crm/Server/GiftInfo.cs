namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// Gift order with shipping details. goods_info is a plain string rather than a typed list, so
    /// the item entries (see GoodsInfos) must be serialised into it before sending and parsed back
    /// on receipt.
    /// </summary>
    public class GiftInfo
    {
        // 订单号
        // 可空
        public string order_sn { get; set; }

        // 账户
        public string useraccount { get; set; }


        // 订单状态
        public int order_status { get; set; }

        // 收货人
        public string consignee { get; set; }

        // 省份
        public string province { get; set; }

        // 市区
        public string city { get; set; }

        // 区域
        public string district { get; set; }

        // 详细地址
        public string alladdress { get; set; }

        // 手机号
        public string mobile { get; set; }

        // 附言
        public string postscript { get; set; }

        // 支付状态
        public int pay_status { get; set; }

        // 商品信息
        public string goods_info { get; set; }

        // 签名
        public string sign { get; set; }

    }

    /// <summary>
    /// One item entry carried inside GiftInfo.goods_info; use_jifen is an integer, so points spent
    /// cannot be fractional here even though SubmitGiftByCent.payjf is a double.
    /// </summary>
    public class GoodsInfos
    {
        /// <summary>
        /// 商品Id
        /// </summary>
        public int good_id { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int number { get; set; }


        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }


        /// <summary>
        /// 使用积分
        /// </summary>
        public int use_jifen { get; set; }

    }
}
