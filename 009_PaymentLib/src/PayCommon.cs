using System;
using System.Collections.Generic;

namespace PaymentLib
{
    /// <summary>
    /// 支付类型（配置 BankType：0微信支付 1支付宝支付）
    /// </summary>
    public enum BankType
    {
        /// <summary>
        /// These values match the numbers in the BankType setting, so renumbering breaks existing
        /// configuration.
        /// </summary>
        WxPay = 0,
        AliPay = 1
    }

    /// <summary>
    /// 返回结果类型
    /// </summary>
    public enum SuccessType
    {
        /// <summary>
        /// Fail is 0, so a new CallBackInfo reads as Fail until some step sets Type.
        /// </summary>
        Fail = 0,
        Success = 1,
        Error = 2,
        Wait = 3,
        SAVEERROR = 4,
        // Names some callers use for Success.
        SUCCESS = Success,
        /// <summary>
        /// These aliases share the value 1 with Success. Compare by value, because ToString on 1
        /// may give any of the three names.
        /// </summary>
        支付完成 = Success
    }

    /// <summary>
    /// 币种
    /// </summary>
    public enum CurrencyType
    {
        /// <summary>
        /// CNY is 0 and therefore the default OrderCurrency.
        /// </summary>
        CNY,
        USD
    }

    /// <summary>
    /// 支付返回信息
    /// </summary>
    public class CallBackInfo
    {
        public SuccessType Type { get; set; }
        /// <summary>信息（出错时的说明）</summary>
        public string Msg { get; set; }
        /// <summary>订单金额（分）</summary>
        public int OrderAmount { get; set; }
        public CurrencyType OrderCurrency { get; set; }
        /// <summary>商户订单号</summary>
        public string OrderNumber { get; set; }
        /// <summary>支付平台流水号</summary>
        public string Qid { get; set; }
        public DateTime RespTime { get; set; }
        public string CupReserved { get; set; }
        public string CupReserved2 { get; set; }
        public string VoucherNo { get; set; }
    }

    /// <summary>
    /// 支付基本参数（PaymentManager 按属性名从 WX_FKFSITEM 读入）
    /// </summary>
    public class PayBaseInfo
    {
        public BankType BankType { get; set; }
        /// <summary>商户号</summary>
        public string MerId { get; set; }
        /// <summary>签名密钥</summary>
        public string Sign { get; set; }
        /// <summary>下单地址</summary>
        public string FrontPayUri { get; set; }
        /// <summary>查询地址</summary>
        public string SchUri { get; set; }
        /// <summary>前台地址</summary>
        public string FrontEndUrl { get; set; }
        /// <summary>平台参数（Appid, Sub_Appid, sub_mch_id, Trade_type, UsedType ...）</summary>
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    /// <summary>
    /// 订单查询参数
    /// </summary>
    public class SchInfo
    {
        public string OrderNumber { get; set; }
        /// <summary>transaction_id / out_trade_no</summary>
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    /// <summary>
    /// 下单（二维码/预付单）参数
    /// </summary>
    public class EwmInfo
    {
        public SortedDictionary<string, string> AppPram { get; set; }
    }

    /// <summary>
    /// 支付类的基类，提供日志
    /// </summary>
    public class PayBase
    {
        /// <summary>
        /// Static, so every PayBase subclass writes through one shared writer named PaymentLib.
        /// </summary>
        protected static readonly PayLog log = new PayLog("PaymentLib");
    }

    /// <summary>
    /// 支付日志，写入 BFLogFactory
    /// </summary>
    public class PayLog
    {
        private readonly BFLogFactory.LogWriter _writer;

        public PayLog(string name)
        {
            _writer = new BFLogFactory.LogWriter(name);
        }

        public void Info(string title, params object[] obj)
        {
            _writer.Info(title, ToText(obj));
        }

        /// <summary>
        /// Warnings go through Info with a text prefix, so they share its log level.
        /// </summary>
        public void Woring(string title, params object[] obj)
        {
            _writer.Info("[WARN] " + title, ToText(obj));
        }

        private static object[] ToText(object[] obj)
        {
            // A null argument array is passed through unchanged.
            if (obj == null) return obj;
            // A new array leaves the caller's arguments as passed. Dictionaries become JSON so
            // their entries show in the log rather than a type name.
            var res = new object[obj.Length];
            for (int i = 0; i < obj.Length; i++)
                res[i] = obj[i] is System.Collections.IDictionary ? Newtonsoft.Json.JsonConvert.SerializeObject(obj[i]) : obj[i];
            return res;
        }
    }
}
