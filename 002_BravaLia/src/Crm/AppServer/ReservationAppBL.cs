/*
 * Defines the data-carrier classes for the reservation and activity features of the app server.
 * Some are request shapes a member sends: a booking with head count, a submission, an id with a
 * timeorder value, and a collect or cancel action. The rest are response shapes: lists, one
 * reservation's detail, collected reservations and the member's own bookings. The classes have no
 * logic beyond constructors that seed defaults; any field a constructor skips keeps the language
 * default of null, 0 or DateTime.MinValue. Lists nest from AppReservationListMC to
 * AppReservationList, which groups reservations, kinds and activities, and AppReservationDetail
 * carries HDStore entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Booking request that names the member, the head count, the person making the reservation and
    /// the store.
    /// </summary>
    public class WeChatSubmitReservationNumber
    { 
        /// <summary>会员ID</summary>
        public Int32 id { get; set; }
        /// <summary>预约人数</summary>
        public Int32 number { get; set; }
        /// <summary>姓名</summary>
        public string memberName { get; set; }
        /// <summary>联系电话</summary>
        public string telephone { get; set; }
        /// <summary>预约人 姓名</summary>
        public string yyrName { get; set; }
        /// <summary>预约人手机号码</summary>
        public string yyrPhone { get; set; }
        /// <summary>门店ID</summary>
        public Int32 storeId { get; set; }
        /// <summary>
        /// number starts at 1, so an object whose count is never assigned books one person. yyrName
        /// and yyrPhone stay null and storeId stays 0 unless set.
        /// </summary>
        public WeChatSubmitReservationNumber()
        {
            this.id = 0;
            this.number = 1;
            this.memberName = String.Empty;
            this.telephone = String.Empty;
        }
    }
    /// <summary>
    /// One entry in a reservation list. It holds both the activity dates (ksrq, jsrq, HDKSSJ,
    /// HDJSSJ) and the booking window (YYKSRQ, YYJSRQ), and it uses the same status code set as
    /// AppReservationDetail.
    /// </summary>
    public class AppReservationInfo
    {
        /// <summary>ID</summary>
        public Int32 id { get; set; }
        /// <summary>预约名称</summary>
        public String promName { get; set; }
        /// <summary>预约图片</summary>
        public String imageUrl { get; set; }
        /// <summary>活动时间简介</summary>
        public String timeBrief { get; set; }        
        /// <summary>活动开始日期</summary>
        public DateTime ksrq { get; set; }
        /// <summary>活动结束日期</summary>
        public DateTime jsrq { get; set; }
        /// <summary>地点</summary>
        public string address { get; set; }
        /// <summary>活动价格</summary>
        public Int32 amount { get; set; }
        /// <summary>0为预约中，1为已满员，2为预约已结束，3为预约未开始 ,4报名已结束(预约截止) 5活动进行中 6 活动已结束</summary>
        public Int32 status { get; set; }
        /// <summary>预约开始日期</summary>
        public DateTime YYKSRQ { get; set; }
        /// <summary>预约结束日期</summary>
        public DateTime YYJSRQ { get; set; }
        /// <summary>活动开始时间</summary>
        public String HDKSSJ { get; set; }
        /// <summary>活动结束时间</summary>
        public String HDJSSJ { get; set; }
        /// <summary>举办费用</summary>
        public Int32 KJJF { get; set; }
        /// <summary>已预约人数</summary>
        public Int32 XZRS { get; set; }
        /// <summary>是否可用优惠券 1 能用 0不能用</summary>
        public Int32 HYU { get; set; }
        ///<summary>图文素材内容</summary>
        public string content { get; set; }
        /// <summary>
        /// YYKSRQ and YYJSRQ are set to DateTime.MinValue explicitly, the same as their default, so
        /// a consumer can test for MinValue to tell an unset booking window. ksrq and jsrq also
        /// stay MinValue, HDKSSJ and HDJSSJ stay null, and KJJF, XZRS and HYU stay 0.
        /// </summary>
        public AppReservationInfo()
        {
            this.id = 0;
            promName = String.Empty;
            imageUrl = String.Empty;
            timeBrief = String.Empty;
            address = String.Empty;
            this.amount = 0;
            this.status = 0;
            this.YYKSRQ = DateTime.MinValue;
            this.YYJSRQ = DateTime.MinValue;
            content = String.Empty;
        }

    }

    /// <summary>
    /// Outer wrapper with no constructor, so Activelist is null until a caller assigns a list.
    /// </summary>
    public class AppReservationListMC
    {       
        /// <summary>活动</summary>
        public List<AppReservationList> Activelist { get; set; }       
    }
    /// <summary>
    /// Groups reservations, their kinds and member activities in one response object.
    /// </summary>
    public class AppReservationList
    {
        /// <summary>预约活动列表</summary>
        public List<AppReservationInfo> reservationList { get; set; }
        /// <summary>预约活动分类</summary>
        public List<AppReservationKindInfo> reservationKindList { get; set; }
        /// <summary>会员活动</summary>
        public List<ActivityInfo> ActivityList { get; set; }
        /// <summary>
        /// The two reservation lists start empty, so callers can Add to them at once. ActivityList
        /// is not created and stays null until assigned, so adding to it first requires assigning a
        /// list.
        /// </summary>
        public AppReservationList()
        {
            reservationList = new List<AppReservationInfo>();
            reservationKindList = new List<AppReservationKindInfo>();
        }
    }

    /// <summary>
    /// Kind entry shown beside the reservation list, with id 0 and an empty name by default.
    /// </summary>
    public class AppReservationKindInfo
    {
        /// <summary>ID</summary>
        public Int32 id { get; set; }
        /// <summary>预约分类名称</summary>
        public string Name { get; set; }
        public AppReservationKindInfo()
        {
            this.id = 0;
            this.Name = String.Empty;
        }
    }

    /// <summary>
    /// Member activity entry. sp is an Int32 flag and stays 0 when not set.
    /// </summary>
    public class ActivityInfo
    {
        /// <summary>活动名称</summary>
        public String name { get; set; }
        /// <summary>活动图片</summary>
        public String img { get; set; }
        /// <summary>活动内容</summary>
        public String content { get; set; }
        /// <summary>活动开始时间</summary>
        public DateTime kssj { get; set; }
        /// <summary>活动结束时间</summary>
        public DateTime jssj { get; set; }
        /// <summary>是否是热门素材 </summary>
        public Int32 sp { get; set; }
        /// <summary>
        /// img gets "", which equals String.Empty, so every string field here starts empty and both
        /// times start at DateTime.MinValue.
        /// </summary>
        public ActivityInfo()
        {
            this.img = "";
            name = String.Empty;
            content = String.Empty;
            kssj = DateTime.MinValue;
            jssj = DateTime.MinValue;
        }
    }

    /// <summary>
    /// 预约活动详情
    /// </summary>
    public class AppReservationDetail
    {
        /// <summary>预约名称</summary>
        public string promName { get; set; }
        /// <summary>预约图片</summary>
        public string imageUrl { get; set; }
        /// <summary>预约时间简介</summary>
        public string timeBrief { get; set; }
        /// <summary>地点</summary>
        public string address { get; set; }
        /// <summary>活动价格（举办费用）</summary>
        public Int32 amount { get; set; }
        /// <summary>0为预约中，1为已满员，2为预约已结束，3为预约未开始 ,4报名已结束(预约截止) 5活动进行中 6 活动已结束</summary>
        public Int32 status { get; set; }
        /// <summary>预约详情</summary>
        public string promDetail { get; set; }
        /// <summary>预约名额</summary>
        public Int32 limitcount { get; set; }
        /// <summary>名额限制   </summary>
        public Int32 limitpeople { get; set; }
        /// <summary>是否允许放朋友预约1允许0不允许</summary>
        public Int32 isJoin { get; set; }
        /// <summary>我已预约的数量</summary>
        public Int32 joinNumber { get; set; }
        /// <summary>预约开始日期</summary>
        public DateTime ksyyrq { get; set; }
        /// <summary>预约结束日期</summary>
        public DateTime jsyyrq { get; set; }
        /// <summary>申请预约电话	</summary>
        public string phone { get; set; }
        /// <summary>活动说明	</summary>
        public string rule { get; set; }
        /// <summary>可预约人员 	</summary>
        public string yypeople { get; set; }
        /// <summary>预约说明</summary>
        public string yynr { get; set; }
        /// <summary>举办费用</summary>
        public Int32 KJJF { get; set; }
        /// <summary>已预约人数</summary>
        public Int32 Syrs { get; set; }
        /// <summary>
        /// point, viptype and vipname have no constructor defaults and start as 0, 0 and null.
        /// </summary>
        public double point { get; set; }
        public Int32 viptype { get; set; }
        public string vipname { get; set; }
        /// <summary>活动开始时间</summary>
        public string HDKSSJ { get; set; }
        /// <summary>活动结束时间</summary>
        public string HDJSSJ { get; set; }
        /// <summary>是否收藏</summary>
        public Int32 isLove { get; set; }
        /// <summary>门店列表</summary>
        public List<HDStore> storelist { get; set; }        
        /// <summary>
        /// Only the fields listed here are seeded. ksyyrq and jsyyrq stay DateTime.MinValue, and
        /// phone, rule, yynr, HDKSSJ and HDJSSJ stay null. storelist stays null, so code that walks
        /// the stores must assign a list first. KJJF, Syrs and isLove stay 0.
        /// </summary>
        public AppReservationDetail()
        {
            promName = String.Empty;
            imageUrl = String.Empty;
            timeBrief = String.Empty;
            address = String.Empty;
            this.amount = 0;
            this.status = 0;
            promDetail = String.Empty;
            limitcount = 0;
            this.limitpeople = 0;
            this.isJoin = 0;
            // Starts at 0, so a detail built without a lookup shows no bookings for the member.
            this.joinNumber = 0;
            this.yypeople = String.Empty;
        }
    }
    /// <summary>
    /// 活动门店
    /// </summary>
    public class HDStore
    {
        /// <summary>
        /// 门店id
        /// </summary>
       public Int32 storeId{ get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
       public string storeName{ get; set; }
    }
    /// <summary>
    /// Plain submission of a booking for an activity. Here memberNumber starts at 0, unlike
    /// WeChatSubmitReservationNumber, whose number starts at 1.
    /// </summary>
    public class AppSubmitReservation
    {
        /// <summary>活动ID</summary>
        public Int32 id { get; set; }
        /// <summary>姓名</summary>
        public string vipName { get; set; }
        /// <summary>手机号码 </summary>
        public string telephone { get; set; }
        /// <summary>预约人数 </summary>
        public Int32 memberNumber { get; set; }
        public AppSubmitReservation()
        {
            this.id = 0;
            vipName = String.Empty;
            telephone = String.Empty;
            this.memberNumber = 0;
        }
    }
    /// <summary>
    /// Request carrying an id and a timeorder value, both 0 by default.
    /// </summary>
    public class WeChatConditionOfId2
    {
        public int id { get; set; }
        public Int32 timeorder { get; set; }
        public WeChatConditionOfId2()
        {
            id = 0;
            timeorder = 0;
        }
    }
    /// <summary>
    /// 活动收藏
    /// </summary>
    public class SubscribeReservationParam
    {
        /// <summary>活动ID</summary>
        public Int32 id { get; set; }
        /// <summary>参数：to_collect收藏，to_cancle取消收藏</summary>
        public String action { get; set; }

        /// <summary>
        /// action starts empty, which matches neither to_collect nor to_cancle, so an object whose
        /// action is never assigned carries neither command.
        /// </summary>
        public SubscribeReservationParam()
        {
            this.id = 0;

            this.action = String.Empty;
        }
    }
    /// <summary>
    /// Row for a collected reservation. Dates are kept as strings here rather than DateTime.
    /// </summary>
    public class SubscribeReservationsInfo
    {
        ///<summary>ID</summary>
        public Int32 id { get; set; }
        ///<summary>预约名称</summary>
        public String promName { get; set; }
        ///<summary>预约图片</summary>
        public String imageUrl { get; set; }
        ///<summary>活动详情</summary>
        public String promDetail { get; set; }
        public String address { get; set; }
        /// <summary>开始日期</summary>
        public String beginTime { get; set; }

        /// <summary>结束日期</summary>
        public String endTime { get; set; }

        /// <summary>收藏人数</summary>
        public Int32 collectionCount { get; set; }

        /// <summary>
        /// Every string starts empty, including address, which has no summary, and collectionCount
        /// starts at 0, so a row filled only in part still serializes without nulls.
        /// </summary>
        public SubscribeReservationsInfo()
        {
            this.id = 0;

            this.promName = String.Empty;

            this.imageUrl = String.Empty;

            this.promDetail = String.Empty;

            this.beginTime = String.Empty;

            this.endTime = String.Empty;

            this.collectionCount = 0;
            this.address = String.Empty;
        }
    }

    /// <summary>
    /// Row describing one reservation the member has made. Its times and phone are strings, and
    /// jionCount holds the booked count under that spelling.
    /// </summary>
    public class WeChatGetMyReservations_R
    {
        /// <summary>活动ID</summary>
        public Int32 id { get; set; }


        /// <summary>预约名称</summary>
        public String promName { get; set; }


        /// <summary>预约图片</summary>
        public String imageUrl { get; set; }

        /// <summary>开始时间</summary>
        public String beginTime { get; set; }

        /// <summary>结束时间</summary>
        public String endTime { get; set; }

        /// <summary>预约时间</summary>
        public String orderTime { get; set; }

        /// <summary>已预约人数</summary>
        public Int32 jionCount { get; set; }

        /// <summary>联系电话</summary>
        public String connectPhone { get; set; }
        public String address { get; set; }

        /// <summary>
        /// Each field is seeded: strings empty and the two counts 0. No property is left null on a
        /// freshly built row.
        /// </summary>
        public WeChatGetMyReservations_R()
        {
            this.id = 0;

            promName = String.Empty;

            imageUrl = String.Empty;

            this.beginTime = String.Empty;

            this.endTime = String.Empty;

            this.orderTime = String.Empty;

            this.connectPhone = String.Empty;

            this.jionCount = 0;
            this.address = String.Empty;
        }
    }
}
