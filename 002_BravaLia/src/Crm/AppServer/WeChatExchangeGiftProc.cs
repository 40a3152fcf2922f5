/*
 * Defines the data shapes used for exchanging gifts against member points. ExchangeGiftList
 * carries the point balance, its name and a list of AppGiftInfoList3 groups. Each group carries a
 * scheme billId, a store, a price-validity date and a list of AppGiftInfo2 gifts, and each gift
 * may list giftstores stock rows. WeChatNormalExchangeGift and WeChatGetNormalGiftDetail carry the
 * ids a request needs, and the exchange request also carries a count. None of the classes has
 * logic beyond constructor defaults, and every list starts null.
 */
using EVVONEX.Pub;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 兑换礼品列表
    /// </summary>
    public class ExchangeGiftList
    {
        /// <summary>
        /// 积分
        /// </summary>
        public Double point
        {
            get;
            set;
        }

        /// <summary>
        /// 积分名
        /// </summary>
        public string pointName
        {
            get;
            set;
        }


        /// <summary>
        /// 门店库存
        /// </summary>
        public List<AppGiftInfoList3> giftListMD
        {
            get;
            set;
        }


        /// <summary>
        /// Starts with zero points, an empty name and a null giftListMD, so check the list before
        /// iterating it.
        /// </summary>
        public ExchangeGiftList()
        {
            point = 0;
            pointName = "";
            giftListMD = null;
        }
    }



    /// <summary>
    /// 礼品详细信息
    /// </summary>
    public class AppGiftInfo2
    {

        /// <summary>
        /// 礼品Id
        /// </summary>
        public int giftId
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品名称
        /// </summary>
        public string giftShortName
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品全名
        /// </summary>
        public string giftFullName
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品图片
        /// </summary>
        public string imageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品积分
        /// </summary>
        public Double giftPoint
        {
            get;
            set;
        }


        /// <summary>
        /// 礼品价格
        /// </summary>
        public string giftPrice
        {
            // giftPrice is a string, unlike the numeric giftPoint and ExchangeCent, so the price
            // travels as text.
            get;
            set;
        }

        /// <summary>
        /// 礼品折价
        /// </summary>
        public Double ExchangeCent
        {
            get;
            set;
        }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime prizeValidDate
        {
            get;
            set;
        }

        /// <summary>
        /// 兑换方法（0-直接兑换，1-准备后兑换）
        /// </summary>
        public int fixMethod
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品描述
        /// </summary>
        public string giftBrief
        {
            get;
            set;
        }


        /// <summary>
        /// 礼品数量
        /// </summary>
        public Double giftCount
        {
            // The gift count is a Double rather than an int, unlike giftNumber in
            // WeChatNormalExchangeGift.
            get;
            set;
        }


        /// <summary>
        /// 是否已收藏（0-表示未收藏，1－表示收藏）
        /// </summary>
        public int isLove
        {
            get;
            set;
        }

        /// <summary>
        /// 当前可用积分
        /// </summary>
        public Double currentPoint
        {
            get;
            set;
        }

        /// <summary>
        /// 图片二进制数据
        /// </summary>
        public string picture
        {
            get;
            set;
        }

        /// <summary>
        /// 本人兑换次数，根据限兑规则
        /// </summary>
        public int ChangedCount
        {
            get;
            set;
        }


        /// <summary>
        /// 翻倍概率，根据翻倍规则
        /// </summary>
        public Double fhfs
        {
            get;
            set;
        }

        /// <summary>
        /// 原价，根据翻倍中奖表
        /// </summary>
        public Double yjje
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品价方式，根据翻倍中奖表
        /// </summary>
        public Double lpjfs
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品价格，根据翻倍中奖表
        /// </summary>
        public Double lpjes
        {
            get;
            set;
        }

        /// <summary>
        /// 积分与兑现金比例对象，根据翻倍中奖表
        /// </summary>
        public Double jfdx
        {
            get;
            set;
        }

        /// <summary>
        /// 积分，根据翻倍中奖表
        /// </summary>
        public Double dxjf
        {
            get;
            set;
        }

        /// <summary>
        /// 兑现金额，根据翻倍中奖表
        /// </summary>
        public Double dxje
        {
            get;
            set;
        }

        /// <summary>
        /// 支付方式：1=积分兑换、2=积分+金额兑换、3=积分依比例兑换不足部分用金额补
        /// </summary>
        public Double zffs
        {
            // The value is held as a Double, although the payment codes it takes are whole
            // numbers.
            get;
            set;
        }

        /// <summary>
        /// 是否有手机可用卡
        /// </summary>
        public int bjwkc
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品最迟有效期
        /// </summary>
        public DateTime ljyxq
        {
            get;
            set;
        }

        /// <summary>
        /// 门店库存
        /// </summary>
        public List<giftstores> storeinfo
        {
            // The list is typed giftstores, not giftstore, even though the two classes have the
            // same members.
            get;
            set;
        }

        /// <summary>
        /// Sets every member except bjwkc, ljyxq and storeinfo. bjwkc stays 0, ljyxq keeps
        /// default(DateTime), which equals the DateTime.MinValue given to prizeValidDate, and
        /// storeinfo stays null.
        /// </summary>
        public AppGiftInfo2()
        {
            giftId = 0;
            giftShortName = "";
            giftFullName = "";
            imageUrl = "";
            ExchangeCent = 0;
            giftPoint = 0;
            giftPrice = "";
            prizeValidDate = DateTime.MinValue;
            fixMethod = 0;
            giftBrief = "";
            giftCount = 0;
            isLove = 0;
            currentPoint = 0;
            picture = "";

            ChangedCount = 0;
            fhfs = 0;
            yjje = 0;
            lpjfs = 0;
            lpjes = 0;
            jfdx = 0;
            dxjf = 0;
            dxje = 0;
            zffs = 0;
        }
    }

    /// <summary>
    /// 门店库存详细
    /// </summary>
    public class giftstore
    {
        /// <summary>
        /// giftstore has no constructor, so storename starts null and the ints start at 0. kcsl
        /// holds the per-store stock count.
        /// </summary>
        public int giftid
        {
            get;
            set;
        }

        public int storeid
        {
            get;
            set;
        }

        public string storename
        {
            get;
            set;
        }

        public int kcsl
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Same four members as giftstore. This is the type that AppGiftInfo2.storeinfo lists.
    /// </summary>
    public class giftstores
    {
        public int giftid
        {
            get;
            set;
        }

        public int storeid
        {
            get;
            set;
        }

        public string storename
        {
            get;
            set;
        }

        public int kcsl
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 用于收藏的礼品列表
    /// </summary>
    public class AppGiftInfoList2
    {
        /// <summary>
        /// 礼品列表
        /// </summary>
        public List<AppGiftInfo2> giftList
        {
            get;
            set;
        }

        /// <summary>
        /// giftList starts null until it is filled.
        /// </summary>
        public AppGiftInfoList2()
        {
            giftList = null;
        }
    }

    /// <summary>
    /// 请求领取礼品的库存数量
    /// </summary>
    public class storedlist
    {
        public int storeId
        {
            get;
            set;
        }

        /// <summary>
        /// storeId starts at 0 until a request sets it.
        /// </summary>
        public storedlist()
        {
            storeId = 0;
        }
    }


    /// <summary>
    /// 用于获取礼品兑现金
    /// </summary>
    public class AppGiftInfoList3
    {
        /// <summary>
        /// 当前会员可用积分
        /// </summary>
        public Double currentPoint
        {
            get;
            set;
        }

        /// <summary>
        /// 兑换方案ID
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 门店ID
        /// </summary>
        public int storeId
        {
            get;
            set;
        }

        /// <summary>
        /// 兑换方法（0-直接兑换，1-准备后兑换）
        /// </summary>
        public int fixMethod
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品价格有效期
        /// </summary>
        public DateTime priceValidDate
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品列表
        /// </summary>
        public List<AppGiftInfo2> giftList
        {
            get;
            set;
        }

        /// <summary>
        /// All members start at 0, DateTime.MinValue or null, and giftList must be filled before it
        /// is read.
        /// </summary>
        public AppGiftInfoList3()
        {
            currentPoint = 0;
            billId = 0;
            storeId = 0;
            fixMethod = 0;
            priceValidDate = DateTime.MinValue;
            giftList = null;
        }
    }

    /// <summary>
    /// 普通礼品兑现金
    /// </summary>
    public class WeChatNormalExchangeGift
    {
        /// <summary>
        /// 礼品ID
        /// </summary>
        public int giftId
        {
            get;
            set;
        }

        /// <summary>
        /// 兑换数量
        /// </summary>	
        public int giftNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 兑换方案
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// All three values start at 0. A request that never sets them carries giftId 0, billId 0
        /// and a giftNumber of 0.
        /// </summary>
        public WeChatNormalExchangeGift()
        {
            giftId = 0;
            giftNumber = 0;
            billId = 0;
        }
    }

    /// <summary>
    /// 查询普通礼品兑现金需要抵扣的积分
    /// </summary>
    public class WeChatGetNormalGiftDetail
    {
        /// <summary>
        /// 兑换方案
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 礼品ID
        /// </summary>
        public int giftId
        {
            get;
            set;
        }

        /// <summary>
        /// Both ids start at 0. billId and giftId together pick the gift within a scheme.
        /// </summary>
        public WeChatGetNormalGiftDetail()
        {
            billId = 0;
            giftId = 0;
        }
    }
}
