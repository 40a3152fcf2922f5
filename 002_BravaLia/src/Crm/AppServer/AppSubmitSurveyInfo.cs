/*
 * Survey answers submitted for one bill. Each AppSubmitQuestion pairs a question ID with the ID of
 * the chosen content, and AppSubmitSurveyInfo gathers those pairs under a token and a billId.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 问题内容
    /// </summary>
    public class AppSubmitQuestion
    {
        public int questionId { get; set; } //问题ID
        public int contentId { get; set; } //问题的内容ID
        public AppSubmitQuestion()
        {
            this.questionId = 0;
            this.contentId = 0;
        }
    }

    /// <summary>
    ///  OAuth2/Services/PostMyAnswer ，根据此地址可以 提交问卷调查
    /// </summary>
    public class AppSubmitSurveyInfo
    {
        public string token { get; set; }  //令牌  
        public int billId { get; set; } //问卷小票ID
        public List<AppSubmitQuestion> items { get; set; } //问题的集合

        public AppSubmitSurveyInfo()
        {
            this.token = String.Empty;
            this.billId = 0;
            // Created as an empty list rather than null, so callers can add answers without a null
            // check.
            this.items = new List<AppSubmitQuestion>();
        }
    }
}
