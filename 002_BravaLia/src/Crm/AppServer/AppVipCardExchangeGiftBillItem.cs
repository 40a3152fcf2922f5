/*
 * One gift-exchange bill with its gift lines. AppVipCardExchangeGiftBillItem holds the time, bill
 * number, total and a list of AppGiftItem rows. Quantities and money are held as preformatted
 * strings defaulting to "0" and "0.00", so they must be parsed before any sum.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    ///  会员兑换礼品日牌类
    /// Services/GetVipCardExchangeGiftBill
    /// </summary>
    public class AppGiftItem
    {
        public string giftName { get; set; } //礼品名称 
        public string quantity { get; set; } //数量
        public string giftPrice { get; set; } //礼品电商价格
        public string useCent { get; set; } //使用现金

        public AppGiftItem()
        {
            this.giftName = String.Empty;
            this.quantity = "0";
            this.giftPrice = "0.00";
            this.useCent = "0.00";
        }
    }

    public class AppVipCardExchangeGiftBillItem
    {
        public string timeShopping { get; set; } //时间
        public string billId { get; set; } //小票号
        public string totalUseCent { get; set; } //累计使用现金
        public List<AppGiftItem> giftItems { get; set; } //礼品明细

        public AppVipCardExchangeGiftBillItem()
        {
            this.timeShopping = String.Empty;
            this.billId = String.Empty;
            this.totalUseCent = "0.00";
            // Starts as an empty list, so a bill with no gifts still has a list to iterate.
            this.giftItems = new List<AppGiftItem>();
        }
    }
}
