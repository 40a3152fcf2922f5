using System.Collections.Generic;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 礼品订单详情
    /// </summary>
    public class GIFTORDERINFO
    {
        /// <summary>
        /// 订单总表信息
        /// </summary>
        public List<OrderInfo> orderinfo { get; set; }
    }

    /// <summary>
    /// Order header as returned for display. add_time is an int while shipping_time and
    /// receive_time are strings, so the two kinds of time need different parsing. integral (points)
    /// is also a string and must be parsed before any arithmetic. order_status is a string here but
    /// an int in GiftInfo, so the values cannot be copied across directly.
    /// </summary>
    public class OrderInfo
    {
        // 以下是订单总表
        /// <summary>
        /// 订单表标识号
        /// </summary>
        public string order_id { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string order_sn { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        public int add_time { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 配送代码
        /// </summary>
        public int shipping_code { get; set; }

        /// <summary>
        /// 快递名称
        /// </summary>
        public string shipping_name { get; set; }

        /// <summary>
        /// 发货时间
        /// </summary>
        public string shipping_time { get; set; }

        /// <summary>
        /// 送达时间
        /// </summary>
        public string receive_time { get; set; }

        /// <summary>
        /// 发货单号
        /// </summary>
        public string invoice_no { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string consignee { get; set; }

        /// <summary>
        /// 所在地区
        /// </summary>
        public string alladdress { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string zipcode { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 积分数
        /// </summary>
        public string integral { get; set; }

        /// <summary>
        /// 附言
        /// </summary>
        public string to_buyer { get; set; }
    }
}
