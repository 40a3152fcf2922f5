/*
 * Plain data classes for WeChat car binding, parking points, top-up statistics, payment codes and
 * parking records. They contain no logic beyond constructors that set starting values. Under
 * Newtonsoft.Json's default settings, the property names, with their mixed casing, become the JSON
 * field names.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Cars starts as null, not as an empty list, so code that reads it has to check before
    /// iterating.
    /// </summary>
    public class WeChatMyCarInfo
    {
        public List<BoundCars> Cars { get; set; }
        public WeChatMyCarInfo()
        {
            Cars = null;
        }
    }

    /// <summary>
    /// Like WeChatMyCarInfo, Cars starts as null; each entry holds a single plate string.
    /// </summary>
    public class WeChatMyCar
    {
        public List<WeChatMyCarList> Cars { get; set; }
        public WeChatMyCar()
        {
            Cars = null;
        }
    }

    public class WeChatMyCarList
    {
        public string carNo { get; set; }
    }

    /// <summary>
    /// No constructor sets defaults, so unionid and carno start as null and type starts as 0.
    /// </summary>
    public class WeChatVipCar
    {
        public string unionid { get; set; }

        public string carno { get; set; }

        public int type { get; set; }
    }
    /// <summary>
    /// Both strings start empty, so a new instance never carries null for carNumber or unionId.
    /// </summary>
    public class BoundCars
    {
        public string carNumber { get; set; }

        public string unionId { get; set; }

        public BoundCars()
        {
            carNumber = string.Empty;
            unionId = string.Empty;
        }
    }

    public class NoteCars
    {
        public string parkNote { get; set; }

        public NoteCars()
        {
            parkNote = string.Empty;
        }
    }
    public class WeChatUpdateMyCarInfo
    {
        public string carNumber { get; set; }

        public WeChatUpdateMyCarInfo()
        {
            carNumber = string.Empty;
        }
    }
    /// <summary>
    /// Carries carNumber alongside oldcarNumber, and both start empty.
    /// </summary>
    public class WeChatUpdateMyCarInfo2
    {
        public string carNumber { get; set; }

        public string oldcarNumber { get; set; }

        public WeChatUpdateMyCarInfo2()
        {
            carNumber = string.Empty;
            oldcarNumber = string.Empty;
        }
    }
    /// <summary>
    /// The constructor sets the three ints to 0, the same value the language default gives them.
    /// </summary>
    public class WeChatjifenmoney
    {
        public int VipType { get; set; }
        public int StoreId { get; set; }

        public int HYID { get; set; }

        public WeChatjifenmoney()
        {
            VipType = 0;
            StoreId = 0;
            HYID = 0;
        }
    }


    /// <summary>
    /// Entry and exit times are kept as strings, not DateTime, so their format is whatever the
    /// producer supplies; points and amount are doubles.
    /// </summary>
    public class WeChatSubmitParkJifen
    {
        /// <summary>
        /// 增加的主键
        /// </summary>
        public int gzid { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public int storeId { get; set; }

        /// <summary>
        /// 会员消费函积分
        /// </summary>
        public double point { get; set; }

        /// <summary>
        /// 会员消费函金额
        /// </summary>
        public double je { get; set; }

        /// <summary>
        /// 交易编号
        /// </summary>
        public string orderno { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string plateno { get; set; }

        /// <summary>
        /// 入场时间
        /// </summary>
        public string entertime { get; set; }

        /// <summary>
        /// 离场时间
        /// </summary>
        public string endtime { get; set; }

        /// <summary>
        /// 停车时间
        /// </summary>
        public int parkhour { get; set; }

        public WeChatSubmitParkJifen()
        {
            orderno = "";
            plateno = "";
            entertime = "";
            endtime = "";
            parkhour = 0;
            point = 0;
            je = 0;
            storeId = 0;
            gzid = 0;

        }
    }



    /// <summary>
    /// The constructor leaves jlbh, qdjf, dhjf and dhje unassigned; as numeric types they still
    /// start at 0, so every numeric field of a new instance is 0.
    /// </summary>
    public class WeChatjifenmoney2
    {
        /// <summary>
        /// 会员消费函ID
        /// </summary>
        public int jlbh { get; set; }

        public int VipType { get; set; }
        public int storeId { get; set; }

        public int HYID { get; set; }

        /// <summary>
        /// 会员用户积分（含倍数）
        /// </summary>
        public double sjdhjf { get; set; }

        /// <summary>
        /// 会员抵扣金额（含倍数）
        /// </summary>
        public double sjdhje { get; set; }

        /// <summary>
        /// 签到积分（含倍数）
        /// </summary>
        public double qdjf { get; set; }

        /// <summary>
        /// 可使用积分（倍数*积分）
        /// </summary>
        public double dhjf { get; set; }

        /// <summary>
        /// 可使用金额(标准单位：1:1)
        /// </summary>
        public double dhje { get; set; }

        public WeChatjifenmoney2()
        {
            VipType = 0;
            storeId = 0;
            HYID = 0;
            sjdhjf = 0;
            sjdhje = 0;

        }
    }

    /// <summary>
    /// Has the same three int fields as WeChatjifenmoney, all starting at 0.
    /// </summary>
    public class WeChatJFZFSRCH
    {
        public int VipType { get; set; }

        public int StoreId { get; set; }

        public int HYID { get; set; }

        public WeChatJFZFSRCH()
        {
            VipType = 0;
            StoreId = 0;
            HYID = 0;
        }
    }

    /// <summary>
    /// Pairs each total with an _LS counterpart and a date range of its own. ZFZJE_LS is not set in
    /// the constructor but, being a double, still starts at 0.
    /// </summary>
    public class WeChatJFZFSRCH2
    {
        public int jlbh { get; set; }

        public int VipType { get; set; }

        public int storeId { get; set; }

        public int HYID { get; set; }

        /// <summary>
        /// 门店总充金额
        /// </summary>
        public double ZFZJE { get; set; }

        /// <summary>
        /// 门店总充次数
        /// </summary>
        public int ZFCS { get; set; }

        /// <summary>
        /// 门店总充次数（充次的）
        /// </summary>
        public int ZFCS_CARD { get; set; }

        /// <summary>
        /// 门店总充金额（收现，含柜台，票务机，会员自助机）
        /// </summary>
        public double ZJESX { get; set; }

        public double SNWCLJF { get; set; }

        public DateTime beginTime { get; set; }

        public DateTime endTime { get; set; }

        public string QR_NEW { get; set; }

        public string QR_OLD { get; set; }

        /// <summary>
        /// 门店总充金额（流水）
        /// </summary>
        public double ZFZJE_LS { get; set; }

        /// <summary>
        /// 门店总充次数（流水）
        /// </summary>
        public int ZFCS_LS { get; set; }

        /// <summary>
        /// 门店总充次数（充次的）（流水）
        /// </summary>
        public int ZFCS_CARD_LS { get; set; }

        /// <summary>
        /// 门店总充金额（收现，含柜台，票务机，会员自助机）（流水）
        /// </summary>
        public double ZJESX_LS { get; set; }


        public DateTime beginTime_LS { get; set; }

        public DateTime endTime_LS { get; set; }


        public WeChatJFZFSRCH2()
        {
            VipType = 0;
            storeId = 0;
            HYID = 0;
            ZFZJE = 0;
            ZFCS = 0;
            ZFCS_CARD = 0;
            ZJESX = 0;
            SNWCLJF = 0;
            // DateTime.MinValue is also the default value of a DateTime, so these dates start as
            // if unset.
            beginTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            QR_NEW = "";
            QR_OLD = "";
            ZFCS_LS = 0;
            ZFCS_CARD_LS = 0;
            ZJESX_LS = 0;
            beginTime_LS = DateTime.MinValue;
            endTime_LS = DateTime.MinValue;

        }
    }


    /// <summary>
    /// freeMoney is numeric, while freeTime and parking_hour are strings; all strings start empty.
    /// </summary>
    public class WeChatPaySuccessCode
    {
        /// <summary>
        /// 二维码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 优惠券车牌
        /// </summary>
        public string plateNo { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double freeMoney { get; set; }

        /// <summary>
        /// 优惠时间（分钟）
        /// </summary>
        public string freeTime { get; set; }

        /// <summary>
        /// 车辆入场时间 
        /// </summary>
        public string entryTime { get; set; }

        public string parking_hour { get; set; }

        /// <summary>
        /// 交易编号 
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 优惠明细
        /// </summary>
        public string freeDetail { get; set; }

        public WeChatPaySuccessCode()
        {
            code = string.Empty;
            plateNo = string.Empty;
            freeMoney = 0;
            freeTime = string.Empty;
            entryTime = string.Empty;
            parking_hour = string.Empty;
            orderNo = string.Empty;
            freeDetail = string.Empty;
        }
    }

    /// <summary>
    /// jlbh is not set in the constructor and starts at 0.
    /// </summary>
    public class WeChatParkrecord
    {
        public string plateno { get; set; }  //车牌
        public string yearmonth { get; set; }
        public int jlbh { get; set; }

        public WeChatParkrecord()
        {
            plateno = string.Empty;
            yearmonth = string.Empty;
        }
    }
    public class WeChatParkRecordList
    {
        public string orderno { get; set; }
        public string plateno { get; set; }
        public string entertime { get; set; }
        public string endtime { get; set; }
        public int parktime { get; set; }
        public double totalmoney { get; set; }


        public string tjsj { get; set; }
        public double freetime { get; set; }
        public double yhqje { get; set; }
        public double jifenje { get; set; }
        public double zhekouje { get; set; }
        public int jlbh { get; set; }
        public string tips { get; set; }
        public string mdmc { get; set; }
        public double money { get; set; }
        public List<WeChatParkRecordListitem> listitem { get; set; }


        /// <summary>
        /// plateno is not set here, so it starts as null while the other strings start empty;
        /// listitem starts as null.
        /// </summary>
        public WeChatParkRecordList()
        {
            orderno = string.Empty;
            entertime = string.Empty;
            endtime = string.Empty;
            parktime = 0;
            totalmoney = 0;
            tjsj = "";
            freetime = 0;
            yhqje = 0;
            jifenje = 0;
            zhekouje = 0;
            tips = "";
            mdmc = "";
            money = 0;
            listitem = null;
        }
    }


    /// <summary>
    /// JYBH and ZFLX are doubles even though the ZFLX comment describes the codes 0, 1 and 2.
    /// </summary>
    public class WeChatParkRecordListitem
    {
        /// <summary>
        /// 交易ID
        /// </summary>
        public double JYBH { get; set; }
        /// <summary>
        /// 支付类型：0优惠券、1积分、2折扣券
        /// </summary>
        public double ZFLX { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public double FKJE { get; set; }
        /// <summary>
        /// 代金标志
        /// </summary>
        public string DKBZ { get; set; }
        /// <summary>
        /// 代金金额
        /// </summary>
        public string DKBZJMSC { get; set; }
        /// <summary>
        /// 备注说明（积分）
        /// </summary>
        public string DKBZJF { get; set; }
        /// <summary>
        /// 备注说明（半免券）
        /// </summary>
        public string DKBZBMQ { get; set; }
        /// <summary>
        /// 备注说明（优惠券）
        /// </summary>
        public string DKBZYHQ { get; set; }
        /// <summary>
        /// 备注说明（折扣）
        /// </summary>
        public string DKBZYJ { get; set; }


        public WeChatParkRecordListitem()
        {
            JYBH = 0;
            ZFLX = 0;
            FKJE = 0;
            DKBZ = string.Empty;
            DKBZJMSC = string.Empty;
            DKBZJF = string.Empty;
            DKBZBMQ = string.Empty;
            DKBZYHQ = string.Empty;
            DKBZYJ = string.Empty;
        }
    }

    /// <summary>
    /// money is an int here, while the other amount fields in these classes are doubles.
    /// </summary>
    public class WeChatPayCode
    {
        /// <summary>
        /// 二维码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 应收金额
        /// </summary>
        public int money { get; set; }

        public WeChatPayCode()
        {
            code = string.Empty;
            money = 0;
        }
    }

}
