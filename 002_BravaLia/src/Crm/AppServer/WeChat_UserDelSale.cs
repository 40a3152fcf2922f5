/*
 * Plain data classes for the WeChat purchase-threshold prize game: rule bills with their stores,
 * sales and gift groups, request parameters, draw results, honor lists, prize records and display
 * images. None of them has any behaviour. Their constructors only put each member in a known
 * starting state: zero for numbers, empty strings for text, DateTime.MinValue for dates and null
 * for lists. Larger types are built from smaller ones, such as a rule holding lists of stores and
 * sale lines, or a prize detail holding its sale lines. Code that fills these objects has to
 * create each list itself before adding to it.
 */
using System;
using System.Collections.Generic;
using BravaLia.Crm.AppRule;
using System.ServiceModel;
using System.Reflection.Emit;
using System.ServiceModel.Channels;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 购物满额有礼新建单据类
    /// </summary>
    public class WeChatSellGameRule
    {
        public int billId { get; set; }
        public int ruleId { get; set; }
        public string ruleName { get; set; }
        public string ruleBrief { get; set; }
        public int ruleType { get; set; }
        public int ruleCalcType { get; set; }
        public DateTime prizeValidDate { get; set; }
        public string brief { get; set; }
        public DateTime beginDate { get; set; }
        public DateTime endDate { get; set; }
        public int status { get; set; }
        public int limitNumber { get; set; }
        public string limitNote { get; set; }

        public int limitNumberDay { get; set; }
        public string limitNoteDay { get; set; }
        public int limitNumberHy { get; set; }
        public string limitNoteHy { get; set; }
        public int limitNumberHyDay { get; set; }
        public string limitNoteHyDay { get; set; }

        public int storeId { get; set; }
        public string gameImg { get; set; }
        public double saleMoney { get; set; }
        public int usedStatus { get; set; }
        public List<WeChatSellGameRuleStore> storeItem { get; set; }
        public List<WeChatSellGameSaleInfos> saleItem { get; set; }
        public List<WeChatSellGameGiftGroup> giftGroups { get; set; }
        public List<WeChatSellGameGZItem_CSXZ> countList { get; set; }
        /// <summary>
        /// The constructor does not assign the daily and Hy limit fields or saleItem, so those keep
        /// CLR defaults: the three extra limit counts are 0, their three notes are null rather than
        /// empty, and saleItem is null. Code reading limitNoteDay, limitNoteHy or limitNoteHyDay on
        /// a fresh object must allow for null.
        /// </summary>
        public WeChatSellGameRule()
        {
            billId = 0;
            ruleId = 0;
            ruleName = string.Empty;
            ruleBrief = string.Empty;
            ruleType = 0;
            ruleCalcType = 0;
            // DateTime.MinValue is the "not set" marker for all three dates here, so comparing a
            // fresh rule's endDate with the current time always finds it already past.
            prizeValidDate = DateTime.MinValue;
            brief = string.Empty;
            // storeItem, giftGroups and countList start as null, not empty, so enumerating them on
            // a freshly built rule throws NullReferenceException until a list is assigned.
            storeItem = null;
            limitNumber = 0;
            limitNote = string.Empty;
            giftGroups = null;
            countList = null;

            beginDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            status = 0;

            storeId = 0;
            gameImg = string.Empty;
            saleMoney = 0.0;
            usedStatus = 0;
        }
    }
    /// <summary>
    /// Links one rule bill to one store. A bill that covers several stores needs one entry per
    /// store in the storeItem list of WeChatSellGameRule.
    /// </summary>
    public class WeChatSellGameRuleStore
    {
        public int billId { get; set; }
        public int storeId { get; set; }
        public WeChatSellGameRuleStore()
        {
            billId = 0;
            storeId = 0;
        }
    }
    /// <summary>
    /// Request shape that carries a bill id, an mdid and an rpt string. All three start as zero or
    /// empty, so a caller that sets only some of them sends defaults for the rest.
    /// </summary>
    public class WeChatGetSaleDetailByRPT
    {
        public int billId { get; set; }
        public int mdid { get; set; }
        public string rpt { get; set; }
        public WeChatGetSaleDetailByRPT()
        {
            billId = 0;
            mdid = 0;
            rpt = string.Empty;
        }
    }
    /// <summary>
    /// One sale line. saleTime is kept as a string, not a DateTime, so its format is whatever the
    /// producer writes, and sorting it compares text, not time.
    /// </summary>
    public class WeChatSellGameSaleInfos
    {
        public int serverBillId { get; set; }
        public int storeId { get; set; }
        public string storeName { get; set; }
        public string saleTime { get; set; }
        public int saleBillId { get; set; }
        public double saleMoney { get; set; }
        public string cashier { get; set; }
        public WeChatSellGameSaleInfos()
        {
            serverBillId = 0;
            storeId = 0;
            storeName = string.Empty;
            saleTime = string.Empty;
            saleBillId = 0;
            saleMoney = 0.0;
            cashier = string.Empty;
        }
    }
    /// <summary>
    /// Wraps a single count so that it can be returned as an object rather than a bare integer.
    /// </summary>
    public class WeChatSaleGameValidCounts
    {
        public int validCounts { get; set; }
        public WeChatSaleGameValidCounts()
        {
            validCounts = 0;
        }
    }
    /// <summary>
    /// Groups sale lines under one bill, rule and store. saleItem starts as null and must be
    /// assigned before lines are added.
    /// </summary>
    public class WeChatSetSaleGameNumSub
    {
        public int billId { get; set; }
        public int ruleId { get; set; }
        public int ruleType { get; set; }
        public int storeId { get; set; }
        public List<WeChatSetSaleGameSaleList> saleItem { get; set; }
        public WeChatSetSaleGameNumSub()
        {
            billId = 0;
            ruleId = 0;
            ruleType = 0;
            storeId = 0;
            saleItem = null;
        }
    }
    public class WeChatSetSaleGameSaleList
    {
        public int serverBillId { get; set; }
        /// <summary>
        /// totalCount is a double although it is assigned the integer literal 0, so fractional
        /// counts can be carried here.
        /// </summary>
        public double totalCount { get; set; }
        public WeChatSetSaleGameSaleList()
        {
            serverBillId = 0;
            totalCount = 0;
        }
    }
    public class WeChatSaleCountDetail
    {
        /// <summary>
        /// The summary totalCount is an int while each item's count is a double. Adding the items'
        /// counts into this total needs an explicit cast, which drops any fraction.
        /// </summary>
        public int totalCount { get; set; }
        public List<WeChatSaleCountDetailItem> detailItem { get; set; }
        public WeChatSaleCountDetail()
        {
            totalCount = 0;
            detailItem = null;
        }
    }
    public class WeChatSaleCountDetailItem
    {
        public int billId { get; set; }
        public string unionId { get; set; }
        public int serverBillId { get; set; }
        public double validMoney { get; set; }
        public double totalMoney { get; set; }
        public double count { get; set; }
        public int categoryId { get; set; }
        public double totalValidMoney { get; set; }
        public int totalCount { get; set; }
        public int inx { get; set; }
        /// <summary>
        /// count is not assigned here but defaults to 0.0 like the other numeric members, so every
        /// numeric member starts at zero.
        /// </summary>
        public WeChatSaleCountDetailItem()
        {
            billId = 0;
            unionId = string.Empty;
            serverBillId = 0;
            validMoney = 0;
            totalMoney = 0;
            categoryId = 0;
            totalValidMoney = 0;
            totalCount = 0;
            inx = 0;
        }
    }
    /// <summary>
    /// sortCon is a public field, not a property, and starts as null, so callers must create the
    /// list before adding conditions.
    /// </summary>
    public class WeChatSaleSortConList
    {
        public List<WeChatSaleSortCon> sortCon = null;
    }
    /// <summary>
    /// There is no constructor, so every string here starts as null rather than empty. A check that
    /// only compares against string.Empty misses an unset value.
    /// </summary>
    public class WeChatSellGameShowInfo
    {
        public int billId { get; set; }
        public string mainImg { get; set; }
        public string mainUrl { get; set; }
        public string grbImg { get; set; }
        public string grbUrl { get; set; }
        public string showImg { get; set; }
        public string showUrl { get; set; }
        public string gameImg { get; set; }
        public string ruleName { get; set; }
        public string ruleBrief { get; set; }
    }
    /// <summary>
    /// There is no constructor, so publicId starts at 0 and both strings start as null.
    /// </summary>
    public class WeChatPublicSubscribeInfo
    {
        public int publicId { get; set; }
        public string publicName { get; set; }
        public string subscribeHref { get; set; }
    }
    /// <summary>
    /// Uses public fields with initializers, not properties. Two of the fields start as empty
    /// strings and iFLID starts at 0.
    /// </summary>
    public class WeChatSaleSortCon
    {
        public string sSHDM = string.Empty;
        public string sFLDM = string.Empty;
        public int iFLID = 0;
    }
    /// <summary>
    /// Request that names a bill and a store. Both start at 0, so an unset value reaches the
    /// receiver as zero, not as a missing value.
    /// </summary>
    public class WeChatSubmitSaleGameInfo
    {
        public int billId { get; set; }
        public int storeId { get; set; }
        public WeChatSubmitSaleGameInfo()
        {
            billId = 0;
            storeId = 0;
        }
    }
    public class WeChatSubmitSaleGameMyLuckInfo
    {
        /// <summary>
        /// prizeFlag and prizeLevel both start at 0, so a freshly built result reads the same as a
        /// draw where no prize was set.
        /// </summary>
        public int prizeFlag { get; set; }
        public int prizeLevel { get; set; }
        public int prizeBillId { get; set; }//0 表示没有中奖 不为0 则表示中奖单号
        public int angleNumber { get; set; }//转盘次数
        public string prompt { get; set; }//提示
        public string signStr { get; set; }//中奖单凭证码
        public WeChatSubmitSaleGameMyLuckInfo()
        {
            prizeFlag = 0;
            prizeLevel = 0;
            prizeBillId = 0;
            prompt = string.Empty;
            angleNumber = 0;
            signStr = string.Empty;
        }
    }
    /// <summary>
    /// count starts at 0. Code that reads it as a row limit gets zero rows unless it sets a value.
    /// </summary>
    public class WeChatGetHonorListCon
    {
        public int billId { get; set; }
        public int count { get; set; }
        public WeChatGetHonorListCon()
        {
            count = 0;
            billId = 0;
        }
    }
    /// <summary>
    /// hasSell is an int, not a bool, and starts at 0.
    /// </summary>
    public class WeChatSellGameStore
    {
        public int storeId { get; set; }
        public int billId { get; set; }
        public int hasSell { get; set; }
        public WeChatSellGameStore()
        {
            storeId = 0;
            billId = 0;
            hasSell = 0;
        }
    }
    /// <summary>
    /// Shares the rpt string with WeChatGetSaleDetailByRPT but pairs it with storeId instead of a
    /// bill id.
    /// </summary>
    public class GetSellGameBillRuleByIdParam
    {
        public int storeId { get; set; }
        public string rpt { get; set; }
        public GetSellGameBillRuleByIdParam()
        {
            storeId = 0;
            rpt = string.Empty;
        }
    }
    public class GetSellGameBillInfoParam
    {
        public int billId { get; set; }
        public GetSellGameBillInfoParam()
        {
            billId = 0;
        }
    }
    /// <summary>
    /// count and maxCount both start at 0, and honorList starts as null, so an empty result has to
    /// be told apart from an unfilled one by checking the list for null.
    /// </summary>
    public class WeChatHonorList
    {
        public int count { get; set; }
        public int maxCount { get; set; }
        public List<WeChatHonorListItem> honorList { get; set; }
        public WeChatHonorList()
        {
            count = 0;
            maxCount = 0;
            honorList = null;
        }
    }
    public class WeChatHonorListItem
    {
        /// <summary>
        /// Each member starts empty or zero, so a row with missing data serializes as empty
        /// strings, not nulls.
        /// </summary>
        public string honorCode { get; set; }
        public string vipName { get; set; }
        public int giftGroupId { get; set; }
        public string giftGroupName { get; set; }
        public string prizeTime { get; set; }
        public string mobile { get; set; }
        public WeChatHonorListItem()
        {
            honorCode = string.Empty;
            giftGroupId = 0;
            giftGroupName = string.Empty;
            prizeTime = string.Empty;
            vipName = string.Empty;
            mobile = string.Empty;
        }
    }
    /// <summary>
    /// Request that picks out a sale by bill, cashier, sale bill id and amount. Every member starts
    /// empty or zero.
    /// </summary>
    public class WeChatGetSaleDetailCon
    {
        public int billId { get; set; }
        public string cashier { get; set; }
        public int saleBillId { get; set; }
        public double saleMoney { get; set; }
        public WeChatGetSaleDetailCon()
        {
            billId = 0;
            cashier = string.Empty;
            saleBillId = 0;
            saleMoney = 0;
        }
    }
    /// <summary>
    /// There is no constructor, so both prizeList and unprizeList start as null and must be
    /// assigned before records are added.
    /// </summary>
    public class WeChatGetMySaleGamePrizeList
    {
        public List<WeChatMySalePrizeRecords> prizeList { get; set; }
        public List<WeChatMySalePrizeRecords> unprizeList { get; set; }
    }
    public class WeChatMySalePrizeRecords
    {
        public int prizeLevel { get; set; }
        public string prizeLevelName { get; set; }
        public int giftGroupId { get; set; }
        public string giftGroupName { get; set; }
        public string giftGroupImage { get; set; }
        public string prizeTime { get; set; }
        public string prizeLocation { get; set; }
        public string validTime { get; set; }
        public string image { get; set; }
        /// <summary>
        /// prizeValidDate holds the expiry as a DateTime, while validTime and prizeTime hold text.
        /// The two forms are set separately and nothing here keeps them in step.
        /// </summary>
        public DateTime prizeValidDate { get; set; }
        public int seqId { get; set; }
        public int billId { get; set; }
        public int storeId { get; set; }
        public string storeName { get; set; }
        /// <summary>
        /// expireBj is an int flag that starts at 0.
        /// </summary>
        public int expireBj { get; set; }
        public WeChatMySalePrizeRecords()
        {
            prizeLevel = 0;
            prizeLevelName = string.Empty;
            giftGroupId = 0;
            giftGroupName = string.Empty;
            prizeTime = string.Empty;
            prizeLocation = string.Empty;
            validTime = string.Empty;
            image = string.Empty;
            giftGroupImage = string.Empty;
            prizeValidDate = DateTime.MinValue;
            seqId = 0;
            billId = 0;
            storeId = 0;
            storeName = string.Empty;
            expireBj = 0;
        }
    }
    public class WeChatSaleGamePrizeShowParam
    {
        public int billId { get; set; }
        public WeChatSaleGamePrizeShowParam()
        {
            billId = 0;
        }
    }
    /// <summary>
    /// showList starts as null. Readers must check for null before enumerating it.
    /// </summary>
    public class WeChatSaleGamePrizeShow
    {
        public List<SaleGamePrizeShowList> showList { get; set; }
        public WeChatSaleGamePrizeShow()
        {
            showList = null;
        }
    }
    /// <summary>
    /// signshowList starts as null, the same as showList in WeChatSaleGamePrizeShow.
    /// </summary>
    public class WeChatSignShow
    {
        public List<SignShowList> signshowList { get; set; }
        public WeChatSignShow()
        {
            signshowList = null;
        }
    }
    public class SaleGamePrizeShowList
    {
        public int giftGroupId { get; set; }
        public string giftGroupName { get; set; }
        public int inx { get; set; }
        public string prizeBrief { get; set; }
        public string prizeContent { get; set; }
        public string img { get; set; }
        public string url { get; set; }
        public SaleGamePrizeShowList()
        {
            giftGroupId = 0;
            giftGroupName = string.Empty;
            inx = 0;
            prizeBrief = string.Empty;
            prizeContent = string.Empty;
            img = string.Empty;
            url = string.Empty;
        }
    }
    /// <summary>
    /// Holds one image and link pair, both starting empty.
    /// </summary>
    public class SignShowList
    {
        public string img { get; set; }
        public string url { get; set; }
        public SignShowList()
        {
            img = string.Empty;
            url = string.Empty;
        }
    }
    /// <summary>
    /// A prize detail is picked out by seqId together with billId. Both start at 0.
    /// </summary>
    public class WeChatGetMyPrizeDetailCon
    {
        public int seqId { get; set; }
        public int billId { get; set; }
        public WeChatGetMyPrizeDetailCon()
        {
            seqId = 0;
            billId = 0;
        }
    }
    public class WeChatGetMySaleGamePrizDetail
    {
        public int giftGroupId { get; set; }
        public string giftGroupName { get; set; }
        public string giftGroupImage { get; set; }
        public string prizeTime { get; set; }
        public string prizeLocation { get; set; }
        public string validTime { get; set; }
        public DateTime prizeValidDate { get; set; }
        public List<WeChatSellGameSaleInfos> saleList { get; set; }
        public int seqId { get; set; }
        public int storeId { get; set; }
        public string storeName { get; set; }
        public int expireBj { get; set; }
        /// <summary>
        /// expireBj is not assigned here, so it starts at the int default 0, the same starting
        /// value that WeChatMySalePrizeRecords sets for it explicitly.
        /// </summary>
        public WeChatGetMySaleGamePrizDetail()
        {
            giftGroupId = 0;
            giftGroupName = string.Empty;
            prizeTime = string.Empty;
            prizeLocation = string.Empty;
            validTime = string.Empty;
            giftGroupImage = string.Empty;
            prizeValidDate = DateTime.MinValue;
            saleList = null;
            seqId = 0;
            storeId = 0;
            storeName = string.Empty;
        }
    }
    /// <summary>
    /// billCounts starts as null and must be assigned before counts are added.
    /// </summary>
    public class WecChatCalcServerBills
    {
        public List<WecChatDoCalcServerBillCount> billCounts { get; set; }
        public WecChatCalcServerBills()
        {
            billCounts = null;
        }
    }
    /// <summary>
    /// The properties are written with set before get. The order has no effect on behaviour. All
    /// three counts are doubles, so the difference between totalCount and usedCount can hold a
    /// fraction.
    /// </summary>
    public class WecChatDoCalcServerBillCount
    {
        public int serverBillId { set; get; }
        public double totalCount { set; get; }//消费总次数
        public double count { set; get; }    //当前次数
        /// <summary>
        /// flagUsed is an int flag that starts at 0.
        /// </summary>
        public int flagUsed { set; get; }
        public double usedCount { set; get; }
        public WecChatDoCalcServerBillCount()
        {
            serverBillId = 0;
            totalCount = 0;
            count = 0;
            flagUsed = 0;
            usedCount = 0;
        }
    }

    /// <summary>
    /// Holds three image and link pairs: main, hornor and show. All six strings start as empty
    /// strings, not null.
    /// </summary>
    public class WeChatGetSaleImg
    {
        public string img_main { get; set; }
        public string url_main { get; set; }
        public string img_hornor { get; set; }
        public string url_hornor { get; set; }
        public string img_show { get; set; }
        public string url_show { get; set; }
        public WeChatGetSaleImg()
        {
            img_main = string.Empty;
            url_main = string.Empty;
            img_hornor = string.Empty;
            url_hornor = string.Empty;
            img_show = string.Empty;
            url_show = string.Empty;
        }
    }

    /// <summary>
    /// prizeBillId and signStr have the same names and types as the fields in
    /// WeChatSubmitSaleGameMyLuckInfo, so values from a draw result can be copied across directly.
    /// </summary>
    public class WeChatSubmitPrizeOwnerInfo
    {
        public int prizeBillId { get; set; }
        public string signStr { get; set; }
        public string name { get; set; }
        public string mphone { get; set; }
        /// <summary>
        /// name, mphone and idCard all start as empty strings, so a submission that leaves any of
        /// them out sends an empty string, not null.
        /// </summary>
        public string idCard { get; set; }
        public WeChatSubmitPrizeOwnerInfo()
        {
            prizeBillId = 0;
            signStr = string.Empty;
            name = string.Empty;
            mphone = string.Empty;
            idCard = string.Empty;
        }
    }
}
