/*
 * Data holders for store gift rules. A rule header carries store, auth id, validity date and note
 * fields, plus a list of WeChatGiftRuleItem entries. Each entry describes one gift: its points,
 * its per-member and per-promotion limits with their prompt texts, its stock, and its postage and
 * amount fields. FindRulItem scans that list for a gift id. WeChatNormalGiftRule has the same
 * header without vipType, vipTypeName and RefreshBillId, and it has no lookup method.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppRule
{
    public class WeChatGiftRule
    {
        /// <summary>
        /// 基本规则ID
        /// </summary>
        public int BillId = 0;
        public int StoreId = 0;
        public string m_authId = "0";
        public string StoreName = string.Empty;
        public DateTime prizeValidDate = DateTime.MinValue;
        public string Note = string.Empty;
        public int vipType = 0;
        public int iCLFS = 0;
        public string vipTypeName = string.Empty;
        public int RefreshBillId = 0; //接收门店礼品修改单时的门店礼品单ID
        /// <summary>
        /// 门店礼品规则明细
        /// </summary>
        public List<WeChatGiftRuleItem> item = null;
        /// <summary>
        /// Linear scan that returns the first entry whose GiftId matches, or null when there is no
        /// match. With duplicate ids only the earliest is found: for GiftIds [5, 9, 9] and GiftId
        /// 9, the element at index 1 is returned and the one at index 2 never is.
        /// </summary>
        public WeChatGiftRuleItem FindRulItem(int GiftId)
        {
            // This guard is needed because item defaults to null; without it the foreach would
            // throw a NullReferenceException on a rule with no entries.
            if (item != null)
            {
                foreach (WeChatGiftRuleItem rule in this.item)
                {
                    if (rule.GiftId == GiftId)
                    {
                        return rule;
                    }
                }
            }
            return null;
        }
    }

    public class WeChatGiftRuleItem
    {

        #region 属性
        /// <summary>
        /// 礼品ID
        /// </summary>
        public int GiftId = 0;
        /// <summary>
        /// 礼品名称
        /// </summary>
        public string GiftName = string.Empty;
        /// <summary>
        /// 兑换积分
        /// </summary>
        public double GiftPoint = 0;
        /// <summary>
        /// 会员卡号限制兑换数量
        /// </summary>
        public int LimitNumberOfSingleMember = 0;
        /// <summary>
        /// 会员卡号限制兑换提示
        /// </summary>
        public string LimitSingleMemberNote = string.Empty;
        /// <summary>
        /// 会员生日每？天兑换礼品数量
        /// </summary>
        public int LimitNumberOfSingleMemberEveryDay = 0;
        /// <summary>
        /// 会员卡号每天兑换数量提示
        /// </summary>
        public string LimitSingleMemberEveryDayNote = string.Empty;
        /// <summary>
        /// 单款限制数
        /// </summary>
        public int LimitNumberOfOnePromotion = 0;
        /// <summary>
        /// 单款限制数提示
        /// </summary>
        public string LimitOnePromotionNote = string.Empty;
        /// <summary>
        /// ?天限制数
        /// </summary>
        public int LimitNumberOfOnePromotionEveryDay = 0;
        /// <summary>
        /// ？天限制数提示
        /// </summary>
        public string LimitOnePromotionEveryDayEveryDayNote = string.Empty;
        /// <summary>
        /// 礼品图片
        /// </summary>
        public string image = string.Empty;
        /// <summary>
        /// 礼品图片地址
        /// </summary>
		public string Picture = string.Empty;
		/// <summary>
		/// 备注
		/// </summary>
		public string GiftNote = string.Empty;
        /// <summary>
        /// 库存数量
        /// </summary>
        public int GiftNumber = 0;
        public int storId = 0;
        public DateTime prizeValidDate = DateTime.MinValue;
        public int iCLFS = 0;
        public string GiftJS = string.Empty;
        public double lpje = 0;
        public int kcsl = 0;   // 1-修改库存
        public int isLove = 0;   // 1-爱心礼品
        public string giftFullName = string.Empty;   // 礼品全称
        public double exchangeCent = 0;   // 抵用多少分
        public double fhfs = 0;   // 发货数量
        public double yjje = 0;   // 邮费金额
        public double lpjfs = 0;   // 礼品积分
        public double lpjes = 0;    // 礼品金额
        public double jfdx = 0;    // 获得积分
        public int bjpay = 0;    // 1-收费
        public int bjwkc = 0;    // 1-无库存
        public int jflxid = 0;   //积分类型
        #endregion


    }
    /// <summary>
    /// Same header shape as WeChatGiftRule, but without FindRulItem, so a caller has to search its
    /// item list itself.
    /// </summary>
    public class WeChatNormalGiftRule
    {
        /// <summary>
        /// 基本规则ID
        /// </summary>
        public int BillId = 0;
        public int StoreId = 0;
        public string m_authId = "0";
        public string StoreName = string.Empty;
        public DateTime prizeValidDate = DateTime.MinValue;
        public string Note = string.Empty;
        public int iCLFS = 0;
        /// <summary>
        /// 门店礼品规则明细
        /// </summary>
        public List<WeChatGiftRuleItem> item = null;
    }

}
