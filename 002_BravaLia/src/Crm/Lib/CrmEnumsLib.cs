namespace BravaLia.Crm.Lib
{
    /// <summary>
    /// 微信预约等业务的枚举
    /// </summary>
    public class CrmEnumsLib
    {
        /// <summary>
        /// 接口返回状态：0 成功，1 失败
        /// </summary>
        public enum AppApiStatusEnum
        {
            OK = 0,
            Faild = 1
        }

        public enum IsOrNotEnumInt
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// 预约记录状态（MOBILE_YDFWJL.STATUS）：0 已取消，1 已预约
        /// </summary>
        public enum WeChatReservationStatusEnum
        {
            Apply = 1
        }

        /// <summary>
        /// 公众号分组：Media（0）不按公众号过滤
        /// </summary>
        public enum WxAppLogGourpidEnum
        {
            Media = 0
        }

        /// <summary>
        /// 预约活动类型（MOBILE_YDFWDEF.TYPE）
        /// </summary>
        public enum WxMesssageTypeEnum
        {
            Reservation_Finished = 2
        }

        /// <summary>
        /// 账户变动的业务类型（WeChatType）
        /// </summary>
        public enum WeChatServiceTypeEnumInt
        {
            BespeackActive = 22
        }

        /// <summary>
        /// 积分类型（pointType）
        /// </summary>
        public enum CrmPointType
        {
            CrmReservationPoint = 5
        }
    }
}
