/*
 * Plain data holders for a gift package, with no logic. AppGiftGroup carries the package id,
 * counts, note, image and name. It also holds a list of AppGiftGroupVal values and a list of
 * AppGiftGroupItem entries, each with an id, type, validity date and amount.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppRule
{
    public class AppGiftGroupItem
    {
        public int GiftId = 0;

        public int GiftType = 0;

        /// <summary>
        /// 使用期间
        /// </summary>
        public DateTime ValidDate = DateTime.MinValue;

        /// <summary>
        /// 可优惠金额
        /// </summary>
        public double WonMoney = 0;
    }

    public class AppGiftGroup
    {
        public int Inx = 0;
        /// <summary>
        /// 礼包
        /// </summary>
        public int GiftGroupId = 0;

        /// <summary>
        /// 赠送数量
        /// </summary>
        public int GiftGroupNumber = 0;

        /// <summary>
        /// 每人每天限送数量
        /// </summary>
        public int LimitGiftGroupNumber = 0;

        /// <summary>
        /// 备注
        /// </summary>
        public string Note = string.Empty;

        public string GiftImg = string.Empty;

        /// <summary>
        /// Starts as an empty list, unlike GiftGroupItems, which stays null until assigned, so
        /// readers must null-check that one.
        /// </summary>
        public List<AppGiftGroupVal> ValList = new List<AppGiftGroupVal>();

        public string GiftGoupName = string.Empty;

        public List<AppGiftGroupItem> GiftGroupItems = null;
    }

    public class AppGiftGroupVal
    {
        public int Val = 0;
    }
}
