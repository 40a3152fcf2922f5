using System.Collections.Generic;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    // 码券业务策略查询的入参信息
    public class WeChatGetCouponByQuotaCentRule
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipNo { get; set; }

        /// <summary>
        /// 当前积分数量
        /// </summary>
        public double Point { get; set; }

        /// <summary>
        /// 会员类型代码
        /// </summary>
        public int vipType { get; set; }


        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vipTypeName { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vipName { get; set; }

        /// <summary>
        /// 店铺内码
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 优惠码列表
        /// </summary>
        public List<WeChatGetCouponByQuotaCentRuleCouponItem> item { get; set; }

        /// <summary>
        /// Strings start empty so a rule built here never carries null text fields.
        /// </summary>
        public WeChatGetCouponByQuotaCentRule()
        {
            billId = 0;
            vipNo = string.Empty;
            Point = 0;
            vipType = 0;
            vipName = string.Empty;
            StoreId = 0;
            StoreName = string.Empty;
            Note = string.Empty;
            vipTypeName = string.Empty;
            // item is left null rather than an empty list, so readers must check for null before
            // iterating; a rule with no coupons and a rule whose coupons were never loaded look
            // different.
            item = null;
        }
    }

    /// <summary>
    /// One coupon row in the per-store rule list; it has the same shape as the mall-wide item type,
    /// so a field added to one usually has to be added to the other to keep both lists alike.
    /// </summary>
    public class WeChatGetCouponByQuotaCentRuleCouponItem
    {
        /// <summary>
        /// 优惠码标识
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 优惠码类型
        /// </summary>
        public int couponType { get; set; }

        /// <summary>
        /// 优惠码名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 卡券面值
        /// </summary>
        public double couponAmount { get; set; }

        /// <summary>
        /// 优惠码兑换价格
        /// </summary>
        public double couponPrice { get; set; }

        /// <summary>
        /// 优惠码限制描述
        /// </summary>
        public string LimitNote { get; set; }

        /// <summary>
        /// 优惠码图片URL
        /// </summary>
        public string imageUrl { get; set; }

        /// <summary>
        /// 优惠码海报图
        /// </summary>
        public string picture { get; set; }

        /// <summary>
        /// 优惠码简要描述
        /// </summary>
        public string couponNote { get; set; }

        /// <summary>
        /// 优惠码数量
        /// </summary>
        public int couponCount { get; set; }

        /// <summary>
        /// 已兑换数量
        /// </summary>
        public int changedCount { get; set; }

        /// <summary>
        /// 付款方式 0现金，1金钱，2积分
        /// </summary>
        public int payType { get; set; }

        /// <summary>
        /// 支付的金钱数量
        /// </summary>
        public double payCent { get; set; }

        /// <summary>
        /// 需要付款的积分数量
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// 是否选中 0未选择 1已选择
        /// </summary>
        public int isChosen { get; set; }

        /// <summary>
        /// 图片是否显示遮罩层 false是未满300积分，true满300积分
        /// </summary>
        public bool isok { get; set; }

        /// <summary>
        /// 优惠券活动提示
        /// </summary>
        public string promNote { get; set; }

        /// <summary>
        /// Strings start empty and numbers start at zero so a freshly built item serializes with
        /// every field present; isok false and isChosen 0 mean a new item is shown masked and
        /// unselected until set.
        /// </summary>
        public WeChatGetCouponByQuotaCentRuleCouponItem()
        {
            couponId = 0;
            couponType = 0;
            couponName = string.Empty;
            couponAmount = 0;
            couponPrice = 0;
            LimitNote = string.Empty;
            imageUrl = string.Empty;
            picture = string.Empty;
            couponNote = string.Empty;
            isok = false;
            promNote = string.Empty;
            isChosen = 0;
            couponCount = 0;
            changedCount = 0;
            // payType defaults to 2 (points), so an item that never sets it is priced in points
            // rather than cash or money.
            payType = 2;
            payCent = 0;
            payMoney = 0;
        }
    }

    // 码券业务batch获取入参信息
    public class WeChatGetCouponByQuotaCentRuleBill
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 门店内码
        /// </summary>
        public int storeId { get; set; }

        /// <summary>
        /// 业务单据的修复方式：doNothing不作处理，payPaied微信异常
        /// </summary>
        public int fixMethod { get; set; }

        /// <summary>
        /// publicid gets no value in the constructor below, so it keeps the int default of 0 unless
        /// the request supplies one.
        /// </summary>
        public int publicid { get; set; }

        public WeChatGetCouponByQuotaCentRuleBill()
        {
            billId = 0;
            storeId = 0;
            fixMethod = 0;
        }
    }

    // 积分兑换优惠券的入参信息
    public class WeChatGetCouponByQuotaCentDetail_Param
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 优惠码内码
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 优惠码类型，1积分优惠码 2兑换优惠码 3限时优惠码
        /// </summary>
        public int couponType { get; set; }

        /// <summary>
        /// All three keys start at 0, so a parameter object missing couponId or couponType carries
        /// 0, which is outside the listed type codes 1 to 3.
        /// </summary>
        public WeChatGetCouponByQuotaCentDetail_Param()
        {
            billId = 0;
            couponId = 0;
            couponType = 0;
        }
    }
    /// <summary>
    /// Full coupon detail for one coupon; it repeats the list item's fields and adds the current
    /// point balance, the usage dates, couponDays and useDetail.
    /// </summary>
    public class WeChatGetCouponByQuotaCentDetail
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 当前积分
        /// </summary>
        public double currentPoint { get; set; }

        /// <summary>
        /// 优惠码内码
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 优惠码类型
        /// </summary>
        public int couponType { get; set; }

        /// <summary>
        /// 优惠码名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 卡券面值
        /// </summary>
        public double couponAmount { get; set; }

        /// <summary>
        /// 优惠码兑换价格
        /// </summary>
        public double couponPrice { get; set; }

        /// <summary>
        /// 优惠码使用日期
        /// </summary>
        public string useBeginDate { get; set; }

        /// <summary>
        /// 优惠码使用日期
        /// </summary>
        public string useEndDate { get; set; }

        /// <summary>
        /// 使用期限
        /// </summary>
        public int couponDays { get; set; }

        /// <summary>
        /// 优惠码限制描述
        /// </summary>
        public string LimitNote { get; set; }

        /// <summary>
        /// 优惠码图片URL
        /// </summary>
        public string imageUrl { get; set; }

        /// <summary>
        /// 优惠码海报图
        /// </summary>
        public string picture { get; set; }

        /// <summary>
        /// 优惠码简要描述
        /// </summary>
        public string couponNote { get; set; }

        /// <summary>
        /// 优惠码详细描述
        /// </summary>
        public string useDetail { get; set; }

        /// <summary>
        /// 优惠券数量
        /// </summary>
        public int couponCount { get; set; }

        /// <summary>
        /// 已兑换数量
        /// </summary>
        public int changedCount { get; set; }

        /// <summary>
        /// 付款方式 0现金，1金钱，2积分
        /// </summary>
        public int payType { get; set; }

        /// <summary>
        /// 支付的金钱数量
        /// </summary>
        public double payCent { get; set; }

        /// <summary>
        /// 需要付款的积分数量
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// 是否选中 0未选择 1已选择
        /// </summary>
        public int isChosen { get; set; }

        /// <summary>
        /// 图片是否显示遮罩层 false是未满300积分，true满300积分
        /// </summary>
        public bool isok { get; set; }

        /// <summary>
        /// 优惠券活动提示
        /// </summary>
        public string promNote { get; set; }

        /// <summary>
        /// The usage dates are kept as strings and start empty, so an unset date serializes as ""
        /// rather than null.
        /// </summary>
        public WeChatGetCouponByQuotaCentDetail()
        {
            billId = 0;
            currentPoint = 0;
            couponDays = 0;
            couponId = 0;
            couponType = 0;
            couponName = string.Empty;
            couponAmount = 0;
            couponPrice = 0;
            useBeginDate = string.Empty;
            useEndDate= string.Empty;
            LimitNote = string.Empty;
            imageUrl = string.Empty;
            picture = string.Empty;
            couponNote = string.Empty;
            useDetail = string.Empty;
            isok = false;
            promNote = string.Empty;
            isChosen = 0;
            couponCount = 0;
            changedCount = 0;
            // The detail view also starts at payType 2, matching the list item, so a detail built
            // without an explicit pay type agrees with the list entry it came from.
            payType = 2;
            payCent = 0;
            payMoney = 0;
        }
    }

    //批量延时执行的码券入参
    public class WeChatSubmitCouponByQuotaCent_Param
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 优惠码类型，1积分优惠码 2兑换优惠码 3限时优惠码 4批量兑换优惠码
        /// </summary>
        public int couponType { get; set; }

        /// <summary>
        /// 优惠码内码
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 兑换数量
        /// </summary>
        public int couponNumber { get; set; }

        /// <summary>
        /// 付款方式，0现金 1金钱 2积分
        /// </summary>
        public int payType { get; set; }

        /// <summary>
        /// 支付的金钱数量
        /// </summary>
        public double payCent { get; set; }

        /// <summary>
        /// 需要付款的积分数量
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// couponNumber starts at 0, so a submission that leaves it unset asks to redeem zero
        /// coupons.
        /// </summary>
        public WeChatSubmitCouponByQuotaCent_Param()
        {
            billId = 0;
            couponId = 0;
            couponType = 0;
            couponNumber = 0;
            payType = 2;
            payCent = 0;
            payMoney = 0;
        }
    }

    //批量查询优惠券返回
    public class WeChatGetCouponByQuotaCent
    {
        /// <summary>
        /// 商场码券list
        /// </summary>
        public List<WeChatGetCouponByQuotaCentRuleMC> itemList { get; set; }
    }

    // 码券业务策略查询的入参信息
    public class WeChatGetCouponByQuotaCentRuleMC
    {
        /// <summary>
        /// 业务实例标识
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 商场api请求的参数
        /// </summary>
        public int publicid { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipNo { get; set; }

        /// <summary>
        /// 当前积分数量
        /// </summary>
        public double Point { get; set; }

        /// <summary>
        /// 会员类型代码
        /// </summary>
        public int vipType { get; set; }


        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string vipTypeName { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vipName { get; set; }

        /// <summary>
        /// 店铺内码
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 优惠码列表
        /// </summary>
        public List<WeChatGetCouponByQuotaCentRuleCouponItemMC> item { get; set; }

        /// <summary>
        /// publicid is not set here and stays 0 unless filled in, while every string field starts
        /// empty so serialized output carries "" instead of null.
        /// </summary>
        public WeChatGetCouponByQuotaCentRuleMC()
        {
            billId = 0;
            vipNo = string.Empty;
            Point = 0;
            vipType = 0;
            vipName = string.Empty;
            StoreId = 0;
            StoreName = string.Empty;
            Note = string.Empty;
            vipTypeName = string.Empty;
            // As with the non-mall rule, item starts as null, so code walking the mall-wide coupon
            // list must handle null as well as empty.
            item = null;
        }
    }

    /// <summary>
    /// Mall-wide twin of the per-store coupon item, with the same fields and defaults, used inside
    /// the rule list returned for the whole mall.
    /// </summary>
    public class WeChatGetCouponByQuotaCentRuleCouponItemMC
    {
        /// <summary>
        /// 优惠码标识
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 优惠码类型
        /// </summary>
        public int couponType { get; set; }

        /// <summary>
        /// 优惠码名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 卡券面值
        /// </summary>
        public double couponAmount { get; set; }

        /// <summary>
        /// 优惠码兑换价格
        /// </summary>
        public double couponPrice { get; set; }

        /// <summary>
        /// 优惠码限制描述
        /// </summary>
        public string LimitNote { get; set; }

        /// <summary>
        /// 优惠码图片URL
        /// </summary>
        public string imageUrl { get; set; }

        /// <summary>
        /// 优惠码海报图
        /// </summary>
        public string picture { get; set; }

        /// <summary>
        /// 优惠码简要描述
        /// </summary>
        public string couponNote { get; set; }

        /// <summary>
        /// 优惠码数量
        /// </summary>
        public int couponCount { get; set; }

        /// <summary>
        /// 已兑换数量
        /// </summary>
        public int changedCount { get; set; }

        /// <summary>
        /// 付款方式 0现金，1金钱，2积分
        /// </summary>
        public int payType { get; set; }

        /// <summary>
        /// 支付的金钱数量
        /// </summary>
        public double payCent { get; set; }

        /// <summary>
        /// 需要付款的积分数量
        /// </summary>
        public double payMoney { get; set; }

        /// <summary>
        /// 是否选中 0未选择 1已选择
        /// </summary>
        public int isChosen { get; set; }

        /// <summary>
        /// 图片是否显示遮罩层 false是未满300积分，true满300积分
        /// </summary>
        public bool isok { get; set; }

        /// <summary>
        /// 优惠券活动提示
        /// </summary>
        public string promNote { get; set; }

        public WeChatGetCouponByQuotaCentRuleCouponItemMC()
        {
            couponId = 0;
            couponType = 0;
            couponName = string.Empty;
            couponAmount = 0;
            couponPrice = 0;
            LimitNote = string.Empty;
            imageUrl = string.Empty;
            picture = string.Empty;
            couponNote = string.Empty;
            isok = false;
            promNote = string.Empty;
            isChosen = 0;
            couponCount = 0;
            changedCount = 0;
            // Like the non-mall item, the mall-wide item defaults payType to 2, keeping both
            // coupon lists consistent when the source gives no pay type.
            payType = 2;
            payCent = 0;
            payMoney = 0;
        }
    }
}
