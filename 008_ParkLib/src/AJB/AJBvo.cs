using System.Collections.Generic;

namespace ParkLib.AJB
{
    /// <summary>
    /// 重庆安居宝停车库查询下行数据结构
    /// </summary>
    public class ParkCarInfoout
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool status;
        /// <summary>
        /// 返回码：0 请求成功，-1 请求失败
        /// </summary>
        public string code;
        /// <summary>
        /// 信息
        /// </summary>
        public string message;
        /// <summary>
        /// code is a string, so the "0" success value is compared as text. data stays null when the
        /// reply omits it.
        /// </summary>
        public ParkCarInfooutitem data;
        /// <summary>
        /// 重庆安居宝停车库查询下行数据附属结构
        /// </summary>
        public class ParkCarInfooutitem
        {
            /// <summary>
            /// 当前所在页
            /// </summary>
            public string page;
            /// <summary>
            /// 每页记录条数
            /// </summary>
            public string pageSize;
            /// <summary>
            /// 总页数
            /// </summary>
            public string pageCount;
            /// <summary>
            /// 总条数
            /// </summary>
            public string count;
            /// <summary>
            /// Paging values are strings, and result is null when the reply has no list.
            /// </summary>
            public List<ParkCarInfo> result;
            /// <summary>
            /// Member names match BillInfo.PayInfooutitem.BillInfoout, so the same JSON binds to
            /// either.
            /// </summary>
            public class ParkCarInfo
            {
                /// <summary>
                /// 路径ID
                /// </summary>
                public string id;
                /// <summary>
                /// 停车场ost编码
                /// </summary>
                public string ltdCode;
                /// <summary>
                /// 停车场编码
                /// </summary>
                public string parkCode;
                /// <summary>
                /// 停车场名称
                /// </summary>
                public string parkName;
                /// <summary>
                /// U卡卡内码
                /// </summary>
                public string cardSnId;
                /// <summary>
                /// U卡卡面号
                /// </summary>
                public string cardId;
                /// <summary>
                /// 卡类型
                /// </summary>
                public string cardType;
                /// <summary>
                /// 车牌号
                /// </summary>
                public string carNo;
                /// <summary>
                /// 入口名称
                /// </summary>
                public string doorName;
                /// <summary>
                /// 入场时间
                /// </summary>
                public string inTime;
                /// <summary>
                /// 照片路径
                /// </summary>
                public string filePath;


            }

        }
    }
    /// <summary>
    /// 安居宝停车接口基础类
    /// </summary>
    public class ParkBasefv
    {
        public string sercetId;
        public string merchantId;
    }
    /// <summary>
    /// Success is code "1" here but "0" in ParkCarInfoout, and code is a string in both. Code 8
    /// means already paid, so repeating a payment call can return a code other than "1" for a
    /// completed payment.
    /// </summary>
    public class ParkBaseYOUHUIPF
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool status;
        /// <summary>
        /// 返回码：1成功；2未知平台；3非法请求， 已支付或者订单已关闭；4操作数据失败，比如数据库异常；5支付金额不一致；6 optId 支付金额参数不合法；7 订单不存在；8已支付无需重复支付；9账户不存在；
        /// </summary>
        public string code;
        /// <summary>
        /// 信息
        /// </summary>
        public string msg;
        /// <summary>
        /// 返回值根据字段设定返回，利用者：json
        /// </summary>
        public string data;
    }
}
