using System.Collections.Generic;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Plain result carrier for a daily check-in; it holds no logic, so every value is whatever the
    /// filling code assigns.
    /// </summary>
    public class AppVipSign
    {
        /// <summary>
        /// 获得的总积分
        /// </summary>
        public double gainCent { get; set; }
        /// <summary>
        /// 签到提示
        /// </summary>
        public string signPrompt { get; set; }
        /// <summary>
        /// 签到天数
        /// </summary>
        public int signDays { get; set; }
        /// <summary>
        /// 累计积分
        /// </summary>
        public double totalGainCent { get; set; }
        /// <summary>
        /// 签到日期
        /// </summary>
        public List<string> strDayList { get; set; }
        /// <summary>
        /// 是否签到(1签到、0未签到)
        /// </summary>
        public int isSign { get; set; }
        /// <summary>
        /// 是否存在规则(1存在、0不存在)
        /// </summary>
        public int isRule { get; set; }
        /// <summary>
        /// 签到基础积分
        /// </summary>
        public double basepoint { get; set; }
        /// <summary>
        /// 签到额外奖励
        /// </summary>
        public double prizepoint { get; set; }
        /// <summary>
        /// 额外奖励天数
        /// </summary>
        public int prizeday { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public int year { get; set; }
        /// <summary>
        /// 座位费可抵用积分额度
        /// </summary>
        public double allgainpoint { get; set; }
        /// <summary>
        /// 积分说明内容
        /// </summary>
        public string ruleBrief { get; set; }
        public AppVipSign()
        {
            this.gainCent = 0;
            // Text fields start empty rather than null, so they can be returned as they are.
            this.signPrompt = string.Empty;
            this.signDays = 0;
            this.totalGainCent = 0;
            // strDayList starts null, not empty, so callers must null-check before iterating or
            // counting sign-in dates.
            this.strDayList = null;
            // isSign and isRule are 0/1 flags rather than bool; 0 here means not signed in and no
            // rule until set.
            this.isSign = 0;
            this.isRule = 0;
            this.basepoint = 0;
            this.prizepoint = 0;
            this.prizeday = 0;
            this.year = 0;
            this.allgainpoint = 0;
            this.ruleBrief = string.Empty;
        }
    }

}
