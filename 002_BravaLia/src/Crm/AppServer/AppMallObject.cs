/*
 * Plain data carriers for the app server: request shapes that pair a token string with ids and
 * often an action string, and response shapes that are either flat records or wrapper classes
 * holding one list. None of the types has behaviour beyond setting defaults. Constructors or field
 * initializers start strings empty, numbers at zero and dates at DateTime.MinValue, and most
 * nested objects and lists start null, so whoever builds a response must fill them in. Types fit
 * together by nesting: AppRestaurantLineDetail bundles a restaurant detail, a queue record and
 * table types; AppProblemType holds AppProblemInfo entries; AppGiftType holds AppGiftInfo1 items;
 * AppSubmitAddress wraps an AppMyAddress.
 */
using System;
using System.Collections.Generic;



namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 我的车牌号
    /// </summary>
    public class AppPlateNumber
    {
        public int id { get; set; }
        public string plateNumber { get; set; }
        /// <summary>
        /// Sets id to 0 and plateNumber to an empty string, so a new instance never carries a null
        /// plate string until a caller assigns one.
        /// </summary>
        public AppPlateNumber()
        {
            id = 0;
            plateNumber = String.Empty;
        }
    }

    /// <summary>
    /// app注册车牌和删除车牌请求数据
    /// </summary>
    public class AppSubmitPlateData
    {
        /// <summary>
        /// Like the other submit-style requests in this file, the request carries a token string
        /// next to its ids; the constructor starts it empty rather than null.
        /// </summary>
        public string token { get; set; }
        public int id { get; set; }
        public string plateNumber { get; set; }
        /// <summary>
        /// The class puts no limit on the action text; it starts as an empty string, so a request
        /// built without one carries "" rather than null.
        /// </summary>
        public string action { get; set; }
        public AppSubmitPlateData()
        {
            this.token = String.Empty;
            this.id = 0;
            this.plateNumber = string.Empty;
            this.action = string.Empty;
        }
    }
    /// <summary>
    /// 车场通知条目信息
    /// </summary>
    public class AppParkNoticeItem
    {
        public string title { get; set; }
        public string detail { get; set; }
        /// <summary>
        /// Both strings start empty, so a notice item built without data serializes or prints as
        /// blank text rather than null.
        /// </summary>
        public AppParkNoticeItem()
        {
            title = string.Empty;
            detail = string.Empty;
        }
    }

    /// <summary>
    ///  我的通知信息
    /// </summary>
    public class AppParkNotice
    {
        public string carparkName { get; set; }
        public string parkFee { get; set; }
        /// <summary>
        /// Starts null rather than as an empty list, so callers must test for null before iterating
        /// or adding items.
        /// </summary>
        public List<AppParkNoticeItem> items { get; set; }
        public AppParkNotice()
        {
            carparkName = String.Empty;
            parkFee = string.Empty;
            items = null;
        }
    }

    /// <summary>
    /// 附近车场
    /// </summary>
    public class AppNearbyCarpark
    {
        public string carparkName { get; set; }
        public string address { get; set; }
        /// <summary>
        /// Distance, fee and both coordinates are stored as strings, so any numeric formatting
        /// happens before the values land here; the constructor starts each one empty.
        /// </summary>
        public string distance { get; set; }
        public string parkFee { get; set; }
        public string parkLongitude { get; set; }
        public string parkLatitude { get; set; }
        public string title { get; set; }
        public string detail { get; set; }
        public bool isUnderground { get; set; }
        public AppNearbyCarpark()
        {
            carparkName = string.Empty;
            address = string.Empty;
            distance = string.Empty;
            parkFee = string.Empty;
            parkLongitude = string.Empty;
            parkLatitude = string.Empty;
            title = string.Empty;
            detail = string.Empty;
            isUnderground = false;
        }
    }

    /// <summary>
    /// 附近车场列表
    /// </summary>
    public class AppNearbyCarparkList
    {
        /// <summary>
        /// The wrapper holds only this list, which starts null; an instance with no carparks added
        /// has a null list, not an empty one.
        /// </summary>
        public List<AppNearbyCarpark> carparkList { get; set; }
        public AppNearbyCarparkList()
        {
            carparkList = null;
        }
    }

    /// <summary>
    /// 车场记录项
    /// </summary>
    public class AppParkRecordItem
    {
        /// <summary>
        /// This class has no constructor, so all four strings start null, unlike the empty-string
        /// defaults used by most neighbouring classes.
        /// </summary>
        public string plateNumber { get; set; }
        public string parkTime { get; set; }
        public string leaveTime { get; set; }
        public string parkFee { get; set; }
    }

    /// <summary>
    /// 车场优惠停车信息平台
    /// </summary>
    public class AppCarparkNoteInfo
    {
        public string LayoutUrl { get; set; }
        public string parkBenefits { get; set; }
        /// <summary>
        /// Nested notice, null until assigned; its own items list is also null by default, so
        /// reaching a notice item takes two null checks.
        /// </summary>
        public AppParkNotice parkNotice { get; set; }
        public AppCarparkNoteInfo()
        {
            LayoutUrl = String.Empty;
            parkBenefits = String.Empty;
            parkNotice = null;
        }
    }
    /// <summary>
    /// APP餐厅详情
    /// </summary>
    public class AppRestaurantDetail
    {
        public int id { get; set; }
        public string name { get; set; }
        public string typeName { get; set; }
        public string telephone { get; set; }
        public string address { get; set; }
        public string imageUrl { get; set; }
        public string openingHours { get; set; }
        /// <summary>
        /// netStatus, openStatus and lineStatus are plain ints whose meanings this class does not
        /// define; each holds 0 on a new instance, openStatus through the int default.
        /// </summary>
        public int netStatus { get; set; }
        public int openStatus { get; set; }
        public int lineStatus { get; set; }
        public int lineTotalNumber { get; set; }
        public int likeTotalNumber { get; set; }
        /// <summary>
        /// The queue window bounds are strings, not DateTime, and start empty, so parsing or
        /// comparing them is up to the reader.
        /// </summary>
        public string lineBeginTime { get; set; }
        public string lineEndTime { get; set; }
        /// <summary>
        /// maxNumber starts at 0; this class does not tie it to lineTotalNumber or likeTotalNumber.
        /// </summary>
        public int maxNumber { get; set; }
        public AppRestaurantDetail()
        {
            id = 0;
            name = String.Empty;
            typeName = String.Empty;
            imageUrl = String.Empty;
            telephone = String.Empty;
            address = String.Empty;
            openingHours = String.Empty;
            netStatus = 0;
            openingHours = String.Empty;
            lineStatus = 0;
            lineTotalNumber = 0;
            likeTotalNumber = 0;
            lineBeginTime = String.Empty;
            lineEndTime = String.Empty;
            maxNumber = 0;
        }
    }
    /// <summary>
    /// APP餐厅详情
    /// </summary>
    public class AppRestaurantInfo
    {
        /// <summary>
        /// A store summary beside the list of its restaurants; both start null, and the constructor
        /// does not create either one.
        /// </summary>
        public AppStoreInfo storeInfo { get; set; }
        public List<AppRestaurantDetail> restaurantDetailList { get; set; }
        public AppRestaurantInfo()
        {
            storeInfo = null;
            restaurantDetailList = null;
        }
    }

    /// <summary>
    /// 餐厅餐台类型信息
    /// </summary>
    public class AppTableType
    {
        public int typeId { get; set; }
        public string typeName { get; set; }
        /// <summary>
        /// waitNumber and lineCode start at 0 and an empty string, so a table type with no queue
        /// shows zero waiting and a blank code.
        /// </summary>
        public int waitNumber { get; set; }
        public string lineCode { get; set; }
        public AppTableType()
        {
            typeId = 0;
            typeName = string.Empty;
            waitNumber = 0;
            lineCode = string.Empty;
        }
    }

    /// <summary>
    /// 餐厅排队记录信息
    /// </summary>
    public class AppRestaurantLineRecord
    {
        public int billId { get; set; }
        public string lineCode { get; set; }
        public int lineStatus { get; set; }
        public int tableTypeId { get; set; }
        public string tableTypeName { get; set; }
        /// <summary>
        /// The queue time is a string rather than a DateTime, and preLineNumber starts at 0 like
        /// the other integers here.
        /// </summary>
        public string lineTime { get; set; }
        public int preLineNumber { get; set; }
        public AppRestaurantLineRecord()
        {
            billId = 0;
            lineCode = string.Empty;
            lineStatus = 0;
            tableTypeId = 0;
            tableTypeName = string.Empty;
            lineTime = string.Empty;
            preLineNumber = 0;
        }
    }
    /// <summary>
    /// 餐厅排队详细信息
    /// </summary>
    public class AppRestaurantLineDetail
    {
        /// <summary>
        /// Combines the restaurant's details, one queue record and the table types; all three start
        /// null and are set independently, so any of them may stay null.
        /// </summary>
        public AppRestaurantDetail restaurantInfo { get; set; }
        public AppRestaurantLineRecord lineRecordInfo { get; set; }
        public List<AppTableType> tableTypeList { get; set; }
        public AppRestaurantLineDetail()
        {
            restaurantInfo = null;
            lineRecordInfo = null;
            tableTypeList = null;
        }
    }



    /// <summary>
    /// 我的排队记录信息
    /// </summary>
    public class AppMyLineCodeInfo
    {
        /// <summary>
        /// Puts queue fields (billId through preLineNumber) and restaurant contact fields (id
        /// through address) into one flat row, so a list of these needs no nested objects.
        /// </summary>
        public int billId { get; set; }
        public string lineCode { get; set; }
        public string lineTime { get; set; }
        public int preLineNumber { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string telephone { get; set; }
        public string address { get; set; }
        public AppMyLineCodeInfo()
        {
            billId = 0;
            lineCode = string.Empty;
            lineTime = string.Empty;
            preLineNumber = 0;
            id = 0;
            name = string.Empty;
            telephone = string.Empty;
            address = string.Empty;
        }
    }

    /// <summary>
    /// 我的排队记录列表
    /// </summary>
    public class AppMyLineCodeList
    {
        /// <summary>
        /// Null until filled; an instance with no queue records has a null list, not an empty one.
        /// </summary>
        public List<AppMyLineCodeInfo> lineCodeList { get; set; }
        public AppMyLineCodeList()
        {
            lineCodeList = null;
        }
    }

    /// <summary>
    /// 提交排队数目
    /// </summary>
    public class AppSubmitNumber
    {
        public string token { get; set; }
        public int id { get; set; }
        public int number { get; set; }
        public AppSubmitNumber()
        {
            token = string.Empty;
            id = 0;
            // number defaults to 1 rather than 0, so an instance built without setting it asks for
            // one.
            number = 1;
        }
    }
    /// <summary>
    /// 远程取号信息
    /// </summary>
    public class AppRemoteTakeCode
    {
        /// <summary>
        /// Carries the chosen table type with its idle count, the issued bill and queue code with
        /// its time and position, the wait count, and the same lineCodes and tableTypeList pair
        /// that AppRestaurantWaitInfo holds.
        /// </summary>
        public int tableTypeId { get; set; }
        public string tableTypeName { get; set; }
        public int idleTableNumber { get; set; }
        public int billId { get; set; }
        public string lineCode { get; set; }
        public string lineTime { get; set; }
        public int preLineNumber { get; set; }
        public int waitNumber { get; set; }
        public List<string> lineCodes { get; set; }//排队号
        public List<AppTableType> tableTypeList { get; set; }
        public AppRemoteTakeCode()
        {
            tableTypeId = 0;
            tableTypeName = String.Empty;
            idleTableNumber = 0;
            billId = 0;
            lineCode = String.Empty;
            lineTime = String.Empty;
            preLineNumber = 0;
            waitNumber = 0;
            lineCodes = null;
            // Both lists start null, so a response sent without them carries no entries and
            // readers must check for null.
            tableTypeList = null;
        }
    }

    /// <summary>
    /// 餐厅等位信息
    /// </summary>
    public class AppRestaurantWaitInfo
    {
        /// <summary>
        /// Only waitNumber starts at a value (0); both lists start null.
        /// </summary>
        public int waitNumber { get; set; }
        public List<string> lineCodes { get; set; }
        public List<AppTableType> tableTypeList { get; set; }
        public AppRestaurantWaitInfo()
        {
            waitNumber = 0;
            lineCodes = null;
            tableTypeList = null;
        }
    }

    /// <summary>
    /// 餐厅菜类已点菜式数
    /// </summary>
    public class AppFoodTypeOrderInfo
    {
        public int foodTypeId { get; set; }
        public string foodTypeName { get; set; }
        /// <summary>
        /// Per-type order count, 0 by default; AppFoodTypeOrderList keeps a separate overall total
        /// beside a list of these.
        /// </summary>
        public int orderNumber { get; set; }
        public AppFoodTypeOrderInfo()
        {
            foodTypeId = 0;
            foodTypeName = String.Empty;
            orderNumber = 0;
        }
    }
    /// <summary>
    /// 菜类已点菜式数列表
    /// </summary>
    public class AppFoodTypeOrderList
    {
        public int billId { get; set; }
        /// <summary>
        /// totalOrderNumber is stored apart from orderList; nothing here keeps it equal to the sum
        /// of each entry's orderNumber, so whoever fills the list must set both.
        /// </summary>
        public int totalOrderNumber { get; set; }
        public List<AppFoodTypeOrderInfo> orderList { get; set; }
        public AppFoodTypeOrderList()
        {
            totalOrderNumber = 0;
            orderList = null;
            billId = 0;
        }
    }
    /// <summary>
    /// 餐厅点菜的条件
    /// </summary>
    public class AppSubmitFoodCondition
    {
        /// <summary>
        /// Query for the dishes of one food type: token, an id, foodTypeId and billId, all empty or
        /// 0 by default.
        /// </summary>
        public string token { get; set; }
        public int id { get; set; }
        public int foodTypeId { get; set; }
        public int billId { get; set; }
        public AppSubmitFoodCondition()
        {
            token = string.Empty;
            id = 0;
            foodTypeId = 0;
            billId = 0;
        }
    }

    /// <summary>
    /// 菜式信息
    /// </summary>
    public class AppFoodDetail
    {
        public int foodId { get; set; }
        public string foodName { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// Both prices are doubles starting at 0.00, so sums of them carry binary floating-point
        /// rounding and need rounding before display.
        /// </summary>
        public double price { get; set; }
        public double vipPrice { get; set; }
        public string imageUrl { get; set; }
        /// <summary>
        /// status and orderNumber are ints starting at 0; this class does not define what status
        /// values mean.
        /// </summary>
        public int status { get; set; }
        public int orderNumber { get; set; }
        public AppFoodDetail()
        {
            foodId = 0;
            foodName = String.Empty;
            unit = String.Empty;
            price = 0.00;
            vipPrice = 0.00;
            imageUrl = String.Empty;
            status = 0;
            orderNumber = 0;
        }
    }

    /// <summary>
    /// 菜式点菜请求信息
    /// </summary>
    public class AppSubmitFoodOrderActionInfo
    {
        public string token { get; set; }
        public int id { get; set; }
        public int foodId { get; set; }
        public double price { get; set; }
        public int foodTypeId { get; set; }
        public int orderNumber { get; set; }
        /// <summary>
        /// action is free text starting empty, and billId starts at 0; the class itself does not
        /// tie action to any set of values.
        /// </summary>
        public string action { get; set; }
        public int billId { get; set; }
        public AppSubmitFoodOrderActionInfo()
        {
            token = string.Empty;
            id = 0;
            foodId = 0;
            price = 0.00;
            foodTypeId = 0;
            orderNumber = 0;
            action = string.Empty;
            billId = 0;
        }
    }
    /// <summary>
    /// 菜式点菜应答信息
    /// </summary>
    public class AppFoodOrderActionRespone
    {
        public int billId { get; set; }
        /// <summary>
        /// Pairs a per-dish orderNumber with a bill-wide totalOrderNumber; both start at 0 and are
        /// set independently.
        /// </summary>
        public int orderNumber { get; set; }
        public int totalOrderNumber { get; set; }
        public AppFoodOrderActionRespone()
        {
            billId = 0;
            orderNumber = 0;
            totalOrderNumber = 0;
        }
    }
    /// <summary>
    /// 菜式信息列表
    /// </summary>
    public class AppFoodDetailList
    {
        /// <summary>
        /// The list member is named foodDetaiList as written; it starts null.
        /// </summary>
        public List<AppFoodDetail> foodDetaiList { get; set; }
        public AppFoodDetailList()
        {
            foodDetaiList = null;
        }
    }

    /// <summary>
    /// 餐厅订单信息列表
    /// </summary>
    public class AppRestaurantOrderInfoList
    {
        /// <summary>
        /// The element type is declared below; C# does not care about declaration order within a
        /// namespace, and the list starts null.
        /// </summary>
        public List<AppRestaurantOrderInfo> restaurantOrderInfoList { get; set; }
        public AppRestaurantOrderInfoList()
        {
            restaurantOrderInfoList = null;
        }
    }

    /// <summary>
    /// 餐厅订单信息
    /// </summary>
    public class AppRestaurantOrderInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string telephone { get; set; }
        public int totalOrderNumber { get; set; }
        public AppRestaurantOrderInfo()
        {
            id = 0;
            name = string.Empty;
            address = string.Empty;
            telephone = string.Empty;
            totalOrderNumber = 0;
        }
    }

    /// <summary>
    /// Order summary of billId, a name, totalMoney and the ordered dishes; totalMoney is a separate
    /// double and is not computed from foodList here, which starts null.
    /// </summary>
    public class AppFoodOrderInfo
    {
        public int billId { get; set; }
        public string name { get; set; }
        public double totalMoney { get; set; }
        public List<AppFoodDetail> foodList { get; set; }
        public AppFoodOrderInfo()
        {
            billId = 0;
            name = string.Empty;
            totalMoney = 0.00;
            foodList = null;
        }
    }
    /// <summary>
    /// APP获取电子券请求
    /// </summary>
    public class AppConditionOfFaceValue
    {
        public string token { get; set; }
        public int id { get; set; }
        public double faceValue { get; set; }
        public AppConditionOfFaceValue()
        {
            token = string.Empty;
            id = 0;
            // The int literal 0 converts implicitly to the double 0.0.
            faceValue = 0;
        }
    }
    /// <summary>
    /// APP请求购买电子券请求数据包
    /// </summary>
    public class AppSubmitCodeCouponData
    {
        public string token { get; set; }
        public int billId { get; set; }
        public int codeCouponId { get; set; }
        public double faceValue { get; set; }
        public int quantity { get; set; }
        public AppSubmitCodeCouponData()
        {
            token = string.Empty;
            billId = 0;
            codeCouponId = 0;
            faceValue = 0.00;
            // quantity defaults to 0, unlike the count fields of AppSubmitNumber,
            // AppSubmitReservationNumber and AppSubmitGiftInfo, which default to 1; a caller that
            // does not set it sends zero.
            quantity = 0;
        }
    }

    /// <summary>
    /// 领取电子券的基本信息
    /// </summary>
    public class AppReceiveCodeCouponInfo
    {
        /// <summary>
        /// Declared as public fields with initializers and no constructor, so code that reflects
        /// only over properties will not see these members.
        /// </summary>
        public int billId = 0;
        public int promId = 0;
        public string promName = string.Empty;
        public int codeCouponId = 0;
        public string codeCouponName = string.Empty;
        /// <summary>
        /// DateTime cannot be null, so DateTime.MinValue stands for a date not yet filled; compare
        /// against it rather than null.
        /// </summary>
        public DateTime beginDate = DateTime.MinValue;
        public DateTime endDate = DateTime.MinValue;
        /// <summary>
        /// Starts at -1 rather than 0, so an unset coupon type stays distinct from a type id of 0.
        /// </summary>
        public int couponTypeId = -1;
        public DateTime useBeginDate = DateTime.MinValue;
        public DateTime useEndDate = DateTime.MinValue;
        public int useDays = 0;
        public string anotherCodeCouponName = string.Empty;
        public double faceValue = 0.00;
        public int ruleId = 0;
        public string ruleName = string.Empty;
        /// <summary>
        /// Four limit counters, each paired by name with one of the four prompt strings below; all
        /// counters start at 0 and all prompts empty.
        /// </summary>
        public int limitNumber = 0;
        public int limitNumberOfEveryDay = 0;
        public int limitNumberOfSingleMember = 0;
        public int limitNumberOfSingleMemberEveryDay = 0;
        public string promptOfAllLimit = string.Empty;
        public string promptOfEveryDayLimit = string.Empty;
        public string promptOfSingleMemberLimit = string.Empty;
        public string promptOfSingleMemberEveryDayLimit = string.Empty;
    }

    /// <summary>
    /// AIP我的电子券
    /// </summary>
    public class AppCodeCoupon
    {
        public int CouponType = -1;                                         // 电子券类型
        public string CouponTypeName = string.Empty;           // 电子券类型名称，如消费券
        public DateTime useBeginDate = DateTime.MinValue;      // 电子券有效期开始时间
        public DateTime useEndDate = DateTime.MinValue;        // 电子券有效期结束时间
        public double Balance = 0;                                          // 余额，大于0，说明有余额，此时电子券才有效，如果小于等于0，则此电子券失效
        public int CodeLength = 0;                                          // 电子券卡号长度，不包含前后缀，如“优惠券123456代电子券”，此时是6
        public string CodePrefix = string.Empty;                  // 电子券卡号前缀，如“优惠券123456代电子券”，此时前缀是“优惠券”
        public string CodeSuffix = string.Empty;                  // 电子券卡号后缀，如“优惠券123456代电子券”，此时后缀是“代电子券”
        /// <summary>
        /// Unlike the list members elsewhere in this file, this list starts as an empty instance,
        /// so codes can be added at once without a null check.
        /// </summary>
        public List<string> codes = new List<string>();             // 电子券卡号
    }

    /// <summary>
    /// APP消息中心模板
    /// </summary>
    public class AppMessageCenter
    {
        /// <summary>
        /// Public fields only, with no constructor; every string starts empty and needLogin starts
        /// false.
        /// </summary>
        public string rel = string.Empty;
        public string href = string.Empty;
        public string method = string.Empty;
        public string text = string.Empty;
        public bool needLogin = false;
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public class AppMessageType
    {
        public int messageTypeId { get; set; }
        public string messageTypeName { get; set; }
        public string newMessageContent { get; set; }
        /// <summary>
        /// sendTime is a DateTime starting at DateTime.MinValue, while AppMessageDetail keeps its
        /// time as a string.
        /// </summary>
        public DateTime sendTime { get; set; }
        public int unreadMessageNumber { get; set; }
        public AppMessageType()
        {
            messageTypeId = 0;
            messageTypeName = string.Empty;
            newMessageContent = string.Empty;
            sendTime = DateTime.MinValue;
            unreadMessageNumber = 0;
        }
    }

    /// <summary>
    /// 消息类型列表
    /// </summary>
    public class AppMessageTypeList
    {
        public List<AppMessageType> messageTypeList { get; set; }
        public AppMessageTypeList()
        {
            messageTypeList = null;
        }
    }
    /// <summary>
    /// APP消息详细
    /// </summary>
    public class AppMessageDetail
    {
        public int messageId { get; set; }
        public string messageContent { get; set; }
        public string time { get; set; }
        public bool isUnread { get; set; }
        public AppMessageDetail()
        {
            messageId = 0;
            messageContent = string.Empty;
            time = string.Empty;
            // New messages start unread (true), not false, so an instance built without this flag
            // set counts as unread.
            isUnread = true;
        }
    }

    /// <summary>
    /// 消息的列表
    /// </summary>
    public class AppMessageList
    {
        public List<AppMessageDetail> messageList { get; set; }
        public AppMessageList()
        {
            // Null until filled; callers must check for null before iterating.
            messageList = null;
        }
    }

    /// <summary>
    /// 客户亲情服务信息
    /// </summary>
    public class AppIntimateServiceInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string imageUrl { get; set; }
        public string telephone { get; set; }
        public string address { get; set; }
        public AppIntimateServiceInfo()
        {
            // Every string starts empty and id starts at 0.
            id = 0;
            name = string.Empty;
            imageUrl = string.Empty;
            telephone = string.Empty;
            address = string.Empty;
        }
    }

    /// <summary>
    /// 客户亲情服务信息列表
    /// </summary>
    public class AppIntimateServiceInfoList
    {
        public List<AppIntimateServiceInfo> intimateServiceInfoList { get; set; }
        public AppIntimateServiceInfoList()
        {
            intimateServiceInfoList = null;
        }
    }

    /// <summary>
    /// 常见问题类型
    /// </summary>
    public class AppProblemType
    {
        public int typeId { get; set; }
        public string typeName { get; set; }
        public string imageUrl { get; set; }
        /// <summary>
        /// Each problem type owns its problems list, which starts null; AppProblemTypeList then
        /// wraps a list of these types, so two levels of null checks are needed.
        /// </summary>
        public List<AppProblemInfo> problems { get; set; }
        public AppProblemType()
        {
            typeId = 0;
            typeName = string.Empty;
            imageUrl = string.Empty;
            problems = null;
        }
    }

    /// <summary>
    /// 常见问题信息
    /// </summary>
    public class AppProblemInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string answerContent { get; set; }
        public AppProblemInfo()
        {
            id = 0;
            name = string.Empty;
            // id is 0 and both strings are empty until set.
            answerContent = string.Empty;
        }
    }

    /// <summary>
    /// 常见问题类型列表
    /// </summary>
    public class AppProblemTypeList
    {
        public List<AppProblemType> problemTypeList { get; set; }
        public AppProblemTypeList()
        {
            problemTypeList = null;
        }
    }


    /// <summary>
    /// 提交解决问题的应答
    /// </summary>
    public class AppSubmitProblemResponse
    {
        public string token { get; set; }
        public int id { get; set; }
        public int response { get; set; }//0未解决，1解决
        public AppSubmitProblemResponse()
        {
            token = string.Empty;
            id = 0;
            // response starts at 0.
            response = 0;
        }
    }

    /// <summary>
    /// 我的足迹信息
    /// </summary>
    public class AppMyTrailInfo
    {
        public int metDays { get; set; }
        public int yearOfCreateMember { get; set; }
        public int monthOfCreateMember { get; set; }
        public int dayOfCreateMember { get; set; }
        public int currentYear { get; set; }
        public int transNumber { get; set; }
        public int transNumberOfCurrMonth { get; set; }
        public int numberLessThanLastMonth { get; set; }
        public double shoppingAmountOfCurrYear { get; set; }
        public double shoppingAmountOfCurrMonth { get; set; }
        public double amountThanLastMonth { get; set; }
        public AppMyTrailInfo()
        {
            metDays = 0;
            // Chained assignment evaluates right to left: numberLessThanLastMonth gets 0 first and
            // that value flows up the chain to yearOfCreateMember, so all seven ints start at 0.
            yearOfCreateMember =
            monthOfCreateMember =
            dayOfCreateMember =
            currentYear =
            transNumber =
            transNumberOfCurrMonth =
            numberLessThanLastMonth = 0;
            // The three amount fields are doubles set separately to 0.00; amountThanLastMonth and
            // numberLessThanLastMonth hold values the class does not compute itself.
            shoppingAmountOfCurrYear = 0.00;
            shoppingAmountOfCurrMonth = 0.00;
            amountThanLastMonth = 0.00;
        }
    }

    /// <summary>
    /// 电子券账户信息
    /// </summary>
    public class AppCodeCouponAccount
    {
        public int codeCouponId { get; set; }
        public string codeCouponName { get; set; }
        public double faceValue { get; set; }
        public string useDetail { get; set; }
        /// <summary>
        /// Validity dates are strings here, unlike the DateTime fields of AppCodeCoupon, so they
        /// hold whatever text the filler produced.
        /// </summary>
        public string useBeginDate { get; set; }
        public string useEndDate { get; set; }
        /// <summary>
        /// Holds one code string, while AppCodeCoupon keeps a list of codes.
        /// </summary>
        public string code { get; set; }
        public AppCodeCouponAccount()
        {
            codeCouponId = 0;
            codeCouponName = string.Empty;
            faceValue = 0.00;
            useDetail = string.Empty;
            useBeginDate = string.Empty;
            useEndDate = string.Empty;
            code = string.Empty;
        }
    }
    /// <summary>
    /// 电子券账户信息列表
    /// </summary>
    public class AppCodeCouponAccountList
    {
        public List<AppCodeCouponAccount> accountList { get; set; }
        public AppCodeCouponAccountList()
        {
            accountList = null;
        }
    }

    /// <summary>
    /// 预定数目
    /// </summary>
    public class AppSubmitReservationNumber
    {
        public string token { get; set; }
        public int id { get; set; }
        public int number { get; set; }
        public string memberName { get; set; }
        public string telephone { get; set; }
        public AppSubmitReservationNumber()
        {
            token = string.Empty;
            id = 0;
            // number defaults to 1, and the contact name and telephone start empty.
            number = 1;
            memberName = string.Empty;
            telephone = string.Empty;
        }
    }

    /// <summary>
    /// 礼品类型
    /// </summary>
    public class AppGiftType
    {
        public int typeId { get; set; }
        public string typeCode { get; set; }
        public string typeName { get; set; }
        /// <summary>
        /// The constructor does not set gifts, so it stays null through the reference-type default.
        /// </summary>
        public List<AppGiftInfo1> gifts { get; set; }
        public AppGiftType()
        {
            typeId = 0;
            typeCode = String.Empty;
            typeName = String.Empty;
        }
    }

    /// <summary>
    /// 礼品信息
    /// </summary>
    public class AppGiftInfo1
    {
        public int giftId { get; set; }
        public string giftShortName { get; set; }
        public string imageUrl { get; set; }
        /// <summary>
        /// giftPoint is a double while giftPrice is a string, so the price keeps whatever
        /// formatting it was given.
        /// </summary>
        public double giftPoint { get; set; }
        public string giftPrice { get; set; }

        public AppGiftInfo1()
        {
            giftId = 0;
            giftShortName = String.Empty;
            imageUrl = String.Empty;
            giftPoint = 0;
            giftPrice = String.Empty;
        }
    }

    /// <summary>
    /// 礼品列表
    /// </summary>
    public class AppGiftInfoList
    {
        public List<AppGiftType> giftList { get; set; }
        public AppGiftInfoList()
        {
            giftList = null;
        }
    }

    /// <summary>
    /// 礼品详情
    /// </summary>
    public class AppGiftDetail
    {
        public double currentPoint { get; set; }
        public string giftShortName { get; set; }
        public string giftFullName { get; set; }
        public string imageUrl { get; set; }
        public double giftPoint { get; set; }
        public string giftPrice { get; set; }
        public int surplusNumber { get; set; }
        public string giftBrief { get; set; }
        public int status { get; set; }
        public List<AppGiftInfo1> otherGifts { get; set; }
        public AppGiftDetail()
        {
            // The empty literal "" used here is the same value as string.Empty used elsewhere;
            // otherGifts starts null.
            currentPoint = 0;
            giftShortName = "";
            giftFullName = "";
            imageUrl = "";
            giftPoint = 0;
            giftPrice = "";
            surplusNumber = 0;
            giftBrief = "";
            status = 0;
            otherGifts = null;
        }
    }

    /// <summary>
    /// 礼品兑换请求
    /// </summary>
    public class AppSubmitGiftInfo
    {
        public string token { get; set; }
        public int giftId { get; set; }
        public int giftNumber { get; set; }
        public AppSubmitGiftInfo()
        {
            token = String.Empty;
            giftId = 0;
            // giftNumber defaults to 1, so an instance built without a count asks for one gift.
            giftNumber = 1;
        }
    }


    /// <summary>
    /// 我的地址
    /// </summary>
    public class AppMyAddress
    {
        public int id { get; set; }
        public string name { get; set; }
        public string telephone { get; set; }
        public string address { get; set; }
        public string postCode { get; set; }
        /// <summary>
        /// isDefault starts false; this class does nothing to keep only one address in a list
        /// marked as default.
        /// </summary>
        public bool isDefault { get; set; }
        public AppMyAddress()
        {
            id = 0;
            name = string.Empty;
            telephone = string.Empty;
            address = string.Empty;
            postCode = string.Empty;
            isDefault = false;
        }
    }

    /// <summary>
    /// 我的地址列表
    /// </summary>
    public class AppMyAddressList
    {
        public List<AppMyAddress> addressList { get; set; }
        public AppMyAddressList()
        {
            addressList = null;
        }
    }

    /// <summary>
    /// APP提交地址
    /// </summary>
    public class AppSubmitAddress
    {
        public string token { get; set; }
        public string action { get; set; }
        public AppMyAddress myAddress { get; set; }
        public AppSubmitAddress()
        {
            token = string.Empty;
            action = string.Empty;
            // The nested address starts null, so a request without address data carries only token
            // and action.
            myAddress = null;
        }

    }

    /// <summary>
    /// 记录未读取的信息记录
    /// </summary>
    public class AppUnreaderMessage
    {
        /// <summary>
        /// Two public int fields starting at 0, with no constructor.
        /// </summary>
        public int messageId = 0;
        public int messageTypeId = 0;

    }

    /// <summary>
    /// APP修改密码
    /// </summary>
    public class AppUpdatePassword
    {
        public string token { get; set; }
        public string mobile { get; set; }
        /// <summary>
        /// The old and new passwords sit in separate fields; all five strings start empty.
        /// </summary>
        public string password_old { get; set; }
        public string password { get; set; }
        public string action { get; set; }
        public AppUpdatePassword()
        {
            token = String.Empty;
            mobile = String.Empty;
            password_old = String.Empty;
            password = String.Empty;
            action = String.Empty;
        }
    }
}
