/*
 * Describes one complaint record as returned to a WeChat client: identifiers, names, dates kept as
 * strings, handling text, two coded integers and an image list. The constructor sets every string
 * to empty, both codes to 0 and imglist to null.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 投诉记录结构
    /// </summary>
    public class WeChatComplaintRecord
    {
        public int billId { get; set; } //单据编号
        public string complaintName { get; set; } //投诉类型名称
        public string complaintDate { get; set; } //投诉日期
        public string phone { get; set; } //电话
        public string vipName { get; set; } //会员姓名
        public string storeName { get; set; } //门店名称
        public string complaintContent { get; set; } //投诉内容
        public string handlingSuggestion { get; set; } //处理意见
        public string feedBack { get; set; } //处理结果
        public string bookTime { get; set; } //预约回访日期
        public int status { get; set; } //投诉状态  0 待处理 1处理中 2已处理 3已回访
        public string execTime { get; set; } //处理时限
        public int returnFlag { get; set; } //回访结果：0 未回访 1满意 2基本满意 3不满意
        public List<string> imglist { get; set; } //照片list

        public WeChatComplaintRecord()
        {
            billId = 0;
            complaintName = string.Empty;
            complaintContent = string.Empty;
            complaintDate = string.Empty;
            phone = string.Empty;
            vipName = string.Empty;
            storeName = string.Empty;
            complaintContent = string.Empty;
            handlingSuggestion = string.Empty;
            feedBack = string.Empty;
            bookTime = string.Empty;
            // status and returnFlag both start at 0, the first value in each code list above.
            status = 0;
            execTime = string.Empty;
            returnFlag = 0;
            // imglist starts as null rather than empty, so a record with no images must be checked
            // before iterating.
            imglist = null;
        }
    }
}
