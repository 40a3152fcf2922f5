namespace ParkLib.CDOCT
{
    /// <summary>
    /// 重庆欧创停车库查询接口返回下行数据结构
    /// </summary>
    public class ParkBaseCDLISTF
    {
        /// <summary>
        /// 验证结果描述
        /// </summary>
        public string MsgStr;
        /// <summary>
        /// 验证结果
        /// </summary>
        public string ErrNo;
        /// <summary>
        /// 费用参数
        /// </summary>
        public string WayInfo;
        /// <summary>
        /// 记录总页=(“TOTAL”÷“PAGESIZE”)+1
        /// </summary>
        public string TotalPage;
        /// <summary>
        /// 记录总笔数
        /// </summary>
        public string TotalCount;
        /// <summary>
        /// Every member is a string, fees, times and flags included. Numbers and dates are parsed
        /// wherever they are read, and ErrNo is compared as text.
        /// </summary>
        public string CarNo;
        public string CarType;
        public string InPicPath;
        public string InTime;
        public string InLaneName;
        public string InMachNo;
        public string PayTime;
        public string OutFlg;
        public string OutPayTime;
        /// <summary>
        /// OutPayFee and PayFee are separate values. BillInfo.PayInfooutitem has OutPayFee but no
        /// PayFee.
        /// </summary>
        public string OutPayFee;
        public string TicketNo;
        public string PayFee;
        public string ParkSize;
        public string Memo;
        public string CarUser;
        public string CarUserID;

    }
    /// <summary>
    /// 重庆欧创停车库支付接口返回下行数据结构
    /// </summary>
    public class ParkBaseCDYHPF
    {
        /// <summary>
        /// 验证结果描述
        /// </summary>
        public string MsgStr;
        /// <summary>
        /// 验证结果
        /// </summary>
        public string ErrNo;
        /// <summary>
        /// 费用参数
        /// </summary>
        public string WayInfo;
        /// <summary>
        /// 小票信息
        /// </summary>
        public string TicketNo;
    }
}
