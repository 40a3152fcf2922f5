/*
 * Data-only classes with public get/set properties and no logic of their own: three request
 * shapes, one result row and a wrapper that holds a list of id/name pairs. Every constructor sets
 * each int to 0 and each string to an empty string, so a property the caller never fills reads as
 * 0 or "" rather than null. The one exception is actList, which starts null.
 */
using System.Collections.Generic;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;


namespace BravaLia.Crm.AppServer
{
    public class WeChatGetLotteryCon
    {
        public int storeId { get; set; }
        public string beginNo { get; set; }
        public string endNo { get; set; }
        public int vipId { get; set; }
        public string vipNo { get; set; }
        public int actId { get; set; }

        public WeChatGetLotteryCon()
        {
            storeId = 0;
            beginNo = string.Empty;
            endNo = string.Empty;
            vipId = 0;
            vipNo = string.Empty;
            actId = 0;
        }
    }


    public class WeChatLotteryReturn
    {
        public int prizeId { get; set; }
        public string prizeName { get; set; }
        public int giftId { get; set; }
        public string giftName { get; set; }
        public int storeId { get; set; }
        public string storeName { get; set; }
        public int lotteryId { get; set; }
        public string lotteryName { get; set; }
        public string lotteryNo { get; set; }
        public string lotteryDate { get; set; }
        /// <summary>
        /// The property is spelled recieveDate; renaming it changes the member name that any caller
        /// or serializer binds to.
        /// </summary>
        public string recieveDate { get; set; }
        public int lotteryStatus { get; set; }

        public WeChatLotteryReturn()
        {
            prizeId = 0;
            prizeName = string.Empty;
            giftId = 0;
            giftName = string.Empty;
            storeId = 0;
            storeName = string.Empty;
            lotteryId = 0;
            lotteryName = string.Empty;
            lotteryNo = string.Empty;
            lotteryDate = string.Empty;
            lotteryStatus = 0;
            recieveDate = string.Empty;
        }
    }


    public class WeChatGetActByStoreCon
    {
        public int storeId { get; set; }

        public WeChatGetActByStoreCon()
        {
            storeId = 0;
        }
    }

    public class WeChatGetCJNObyRPT
    {
        public string rpt { get; set; }
        public int storeId { get; set; }
        public WeChatGetCJNObyRPT()
        {
            rpt = string.Empty;
            storeId = 0;
        }
    }

    public class WeChatActsByStore
    {
        public List<ActsByStore> actList { get; set; }
        public WeChatActsByStore()
        {
            // actList starts null rather than as an empty list, so code that reads it must check
            // for null before iterating; "no list" and "an empty list" are different states here.
            actList = null;
        }
    }

    public class ActsByStore
    {
        public int actId { get; set; }
        public string actName { get; set; }
        public ActsByStore()
        {
            actId = 0;
            actName = string.Empty;
        }
    }
}
