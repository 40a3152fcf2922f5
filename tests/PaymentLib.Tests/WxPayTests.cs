// PaymentLib.PayLib (WeChat Pay) as the parking/coupon/recharge services call it, against
// StandIns.PayWxStandIn on 127.0.0.1:8241 (in the program: https://api.mch.weixin.qq.com).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StandIns;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test starts the gateway on 8241, and Dispose
    /// releases it before the next test.
    /// </summary>
    public class WxPayTests : IDisposable
    {
        /// <summary>
        /// The gateway is given the same Key, so only a PayLib built with it produces signatures
        /// the gateway accepts.
        /// </summary>
        private const string Key = "0123456789abcdef0123456789abcdef", MchId = "1900000109", AppId = "wx0test00000001";
        private readonly PayWxStandIn _wx = new PayWxStandIn { Key = Key };

        public WxPayTests() { _wx.Start("http://127.0.0.1:8241/"); }

        public void Dispose() { _wx.Dispose(); }

        private static PayLib Lib(string key)
        {
            var bi = new PayBaseInfo();
            bi.AppPram = new SortedDictionary<string, string> { { "Appid", AppId }, { "Sub_Appid", "" }, { "sub_mch_id", "" }, { "Trade_type", "JSAPI" }, { "UsedType", "MINIAPP" } };
            bi.MerId = MchId;
            bi.FrontPayUri = "http://127.0.0.1:8241/pay/unifiedorder";
            bi.SchUri = "http://127.0.0.1:8241/pay/orderquery";
            // Enum.Parse accepts the numeric string and gives the BankType member whose value is
            // 0.
            bi.BankType = (BankType)Enum.Parse(typeof(BankType), "0");
            bi.Sign = key;
            return new PayLib(bi);
        }

        private static CallBackInfo Sch(PayLib lib, SortedDictionary<string, string> p, string orderNo)
        {
            // Every query passes the whole dictionary p, including the order fields once they have
            // been added.
            return lib.Sch(new SchInfo { AppPram = p, OrderNumber = orderNo });
        }

        [Fact]
        public void UnifiedOrder_ThenQuery_ReportsUnpaidUntilPaid()
        {
            var lib = Lib(Key);
            string orderNo = "P" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var p = new SortedDictionary<string, string> { { "transaction_id", "" }, { "out_trade_no", orderNo } };
            var first = Sch(lib, p, orderNo);
            // An order number the gateway has never seen is reported as Fail.
            Assert.Equal(SuccessType.Fail, first.Type);

            p.Add("Body", "停车场支付");
            p.Add("Nonce_str", PaymentLib.Wx.CommonUtil.CreateNoncestr(32));
            // Out_trade_no differs from the existing out_trade_no only in case, so both keys can
            // sit in p without Add throwing.
            p.Add("Out_trade_no", orderNo);
            p.Add("Productid", "1");
            p.Add("Spbill_create_ip", "");
            p.Add("Total_fee", "1250");
            p.Add("Trade_type", "JSAPI");
            p.Add("Openid", "oTestOpenId");
            p.Add("notify_url", "http://127.0.0.1/WeChatPayInformation.ashx");
            var ewm = lib.GetEwm(new EwmInfo { AppPram = p });

            Assert.Null(ewm.Msg);
            // The last request to the unified-order path; its recorded field names are lowercase,
            // although p's keys are capitalised.
            var order = _wx.Received.Last(r => r.Item1 == "/pay/unifiedorder");
            Assert.True(order.Item3);
            Assert.Equal("1250", order.Item2["total_fee"]);
            Assert.Equal(orderNo, order.Item2["out_trade_no"]);
            Assert.Equal("oTestOpenId", order.Item2["openid"]);
            // CupReserved2 is a JSON object of payment parameters: package wraps the prepay id the
            // gateway stored, and paySign is recomputed with Key over every other field.
            var js = JsonConvert.DeserializeObject<Dictionary<string, string>>(ewm.CupReserved2);
            Assert.Equal("prepay_id=" + _wx.Orders[orderNo].PrepayId, js["package"]);
            Assert.Equal(PayWxStandIn.Sign(js.Where(x => x.Key != "paySign").ToDictionary(x => x.Key, x => x.Value), Key), js["paySign"]);
            Assert.StartsWith("weixin://wxpay/bizpayurl", ewm.CupReserved);

            var unpaid = Sch(lib, p, orderNo);
            Assert.Equal(SuccessType.Fail, unpaid.Type);
            // Msg carries the trade state the gateway reports for an unpaid order.
            Assert.Equal("NOTPAY", unpaid.Msg);
            Assert.True(_wx.Received.Last().Item3);

            _wx.MarkPaid(orderNo);
            var paid = Sch(lib, p, orderNo);
            Assert.Equal(SuccessType.Success, paid.Type);
            // Total_fee 1250 comes back as the number 1250, and Qid is the gateway's transaction
            // id.
            Assert.Equal(1250, paid.OrderAmount);
            Assert.Equal(orderNo, paid.OrderNumber);
            Assert.Equal(_wx.Orders[orderNo].TransactionId, paid.Qid);
        }

        [Fact]
        public void WrongKey_OrderIsRefusedWithItsMessage()
        {
            string orderNo = "P" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var p = new SortedDictionary<string, string> { { "Body", "储值卡充值" }, { "Out_trade_no", orderNo }, { "Total_fee", "100" }, { "Trade_type", "JSAPI" }, { "Openid", "o1" }, { "notify_url", "http://127.0.0.1/n" }, { "Nonce_str", "abc" } };
            var ewm = Lib("wrong-key").GetEwm(new EwmInfo { AppPram = p });

            // With the wrong key the order is refused as Error with the gateway's message, and no
            // order is stored.
            Assert.Equal(SuccessType.Error, ewm.Type);
            Assert.Equal("签名错误", ewm.Msg);
            Assert.False(_wx.Received.Last().Item3);
            Assert.False(_wx.Orders.ContainsKey(orderNo));
        }
    }
}
