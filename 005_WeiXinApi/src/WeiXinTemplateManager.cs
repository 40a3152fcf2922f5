/*
 * Calls the WeChat template-message APIs: set and read the account's industries, add a library
 * template to get its id, list added templates, and send a template message. Each method makes a
 * GET or POST with access_token in the query string and prefixes any transport error in rMsg. It
 * then parses the reply as JSON, treats an errcode that is present and not "0" as failure, and
 * returns the raw body in rMsg. The classes after the manager mirror the JSON shapes:
 * TempalteIndustrys for the industry query, TempalteInfo for list entries, and
 * TempalteSendDataInfo with TempalteSendKeyInfo for the send body.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeiXinApi
{
    /// <summary>
    /// 微信公众平台模板类 认证类型
    /// </summary>
    public class WeiXinTemplateManager
    {
        /// <summary>
        /// 设置所属模板行业
        /// </summary>
        /// <param name="access_token">调用接口凭证</param>
        /// <param name="industry_id1">公众号模板消息所属行业编号</param>
        /// <param name="industry_id2">公众号模板消息所属行业编号</param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SetWeiXinTemplateIndustry(string access_token, string industry_id1, string industry_id2, out string rMsg)
        {
            rMsg = "";
            // Both ids are required; an empty one returns false without calling the service.
            if (string.IsNullOrEmpty(industry_id1) || string.IsNullOrEmpty(industry_id2))
            {
                rMsg = "两个行业代码都不能为空";
                return false;
            }
            WxWebUtils webUtils = new WxWebUtils();
            // The anonymous type's property names become the JSON keys, so the body is
            // {"industry_id1": ..., "industry_id2": ...}.
            string postData = JsonConvert.SerializeObject(new { industry_id1, industry_id2 });
            string result = webUtils.PostRequestData("https://api.weixin.qq.com/cgi-bin/template/api_set_industry?access_token=" + access_token + "", postData, out rMsg);
            if (rMsg != "")
            {
                rMsg = "设置公众号所属行业失败:" + rMsg;
                return false;
            }
            else
            {
                // A body that is not a JSON object makes this throw, and no method in this class
                // catches it.
                JObject json = JsonConvert.DeserializeObject<JObject>(result);
                var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                // A reply without errcode counts as success, as does errcode "0".
                if (!string.IsNullOrEmpty(errcode) && errcode != "0")
                {
                    rMsg = "设置公众号所属行业失败:" + result;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 获取设置的行业信息
        /// </summary>
        /// <param name="access_token">调用接口凭证</param>
        /// <param name="tempalteIndustrys"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetWeiXinTemplateIndustry(string access_token, out TempalteIndustrys tempalteIndustrys, out string rMsg)
        {
            rMsg = "";
            WxWebUtils webUtils = new WxWebUtils();
            tempalteIndustrys = null;
            string result = webUtils.GetRequestData("https://api.weixin.qq.com/cgi-bin/template/get_industry?access_token=" + access_token + "", out rMsg);
            if (rMsg != "")
            {
                rMsg = "获取公众号行业失败:" + rMsg;
                return false;
            }
            else
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(result);
                var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                if (!string.IsNullOrEmpty(errcode) && errcode != "0")
                {
                    rMsg = "获取公众号行业失败:" + result;
                    return false;
                }
                // The whole reply is deserialized again. primary_industry and secondary_industry
                // map by name onto TempalteIndustrys, each with first_class and second_class.
                tempalteIndustrys = JsonConvert.DeserializeObject<TempalteIndustrys>(result);
            }
            return true;
        }

        /// <summary>
        /// 获得模板ID
        /// </summary>
        /// <param name="access_token">调用接口凭证</param>
        /// <param name="template_id_short">模板库中模板的编号，有“TM**”和“OPENTMTM**”等形式</param>
        /// <param name="template_id">模板ID</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns></returns>

        public bool GetWeiXinTemplateId(string access_token, string template_id_short, out string template_id, out string rMsg)
        {
            rMsg = "";
            template_id = "";
            if (string.IsNullOrEmpty(template_id_short))
            {
                rMsg = "模板库中模板编号不能为空";
                return false;
            }
            WxWebUtils webUtils = new WxWebUtils();
            // Sends {"template_id_short": ...}. The reply's template_id is read
            // case-insensitively, and an empty string comes back if the field is absent.
            string postData = JsonConvert.SerializeObject(new { template_id_short });
            string result = webUtils.PostRequestData("https://api.weixin.qq.com/cgi-bin/template/api_add_template?access_token=" + access_token + "", postData, out rMsg);
            if (rMsg != "")
            {
                rMsg = "获得模板ID失败:" + rMsg;
                return false;
            }
            else
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(result);
                var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                if (!string.IsNullOrEmpty(errcode) && errcode != "0")
                {
                    rMsg = "获得模板ID失败:" + result;
                    return false;
                }
                template_id = WxBaseUtils.GetJObjectValue(json, "template_id");
            }
            return true;
        }

        /// <summary>
        /// 获得已添加至帐号下所有模板列表
        /// </summary>
        /// <param name="TempalteInfoList">模板列表</param>
        /// <param name="access_token">调用接口凭证</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns></returns>
        public bool GetWeiXinTemplateList(string access_token, out List<TempalteInfo> TempalteInfoList, out string rMsg)
        {
            rMsg = "";
            TempalteInfoList = null;
            WxWebUtils webUtils = new WxWebUtils();
            string result = webUtils.GetRequestData("https://api.weixin.qq.com/cgi-bin/template/get_all_private_template?access_token=" + access_token + "", out rMsg);
            if (rMsg != "")
            {
                rMsg = "获取模板列表失败:" + rMsg;
                return false;
            }
            else
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(result);
                var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                if (!string.IsNullOrEmpty(errcode) && errcode != "0")
                {
                    rMsg = "获取模板列表失败:" + result;
                    return false;
                }
                // GetJObjectValue returns the array as JSON text, which is then deserialized into
                // TempalteInfo entries.
                var templist = WxBaseUtils.GetJObjectValue(json, "template_list");
                // If template_list is missing, TempalteInfoList stays null even though the method
                // returns true.
                if (!string.IsNullOrEmpty(templist))
                {
                    TempalteInfoList = JsonConvert.DeserializeObject<List<TempalteInfo>>(templist);
                }
            }
            return true;
        }

        /// <summary>
        /// 发送模板消息
        /// </summary>
        /// <param name="sendDataInfo">模板信息</param>
        /// <param name="access_token">调用接口凭证</param>
        /// <param name="msgid">发送返回ID</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns></returns>
        public bool SendWeiXinTemplate(string access_token, TempalteSendDataInfo sendDataInfo, out string msgid, out string rMsg)
        {
            rMsg = "";
            msgid = "";
            // sendDataInfo itself must not be null. touser and template_id are the only fields
            // checked before sending.
            if (string.IsNullOrEmpty(sendDataInfo.touser))
            {
                rMsg = "用户不可为空";
                return false;
            }
            if (string.IsNullOrEmpty(sendDataInfo.template_id))
            {
                rMsg = "模板ID不可为空";
                return false;
            }
            WxWebUtils webUtils = new WxWebUtils();
            // Serialized as is, so touser, template_id, url and data become the body keys, with
            // each data entry written as {"value": ..., "color": ...}.
            string jsondata = JsonConvert.SerializeObject(sendDataInfo);
            string result = webUtils.PostRequestData("https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=" + access_token + "", jsondata, out rMsg);
            if (rMsg != "")
            {
                rMsg = "发送模板消息失败:" + rMsg;
                return false;
            }
            else
            {
                JObject json = JsonConvert.DeserializeObject<JObject>(result);
                var errcode = WxBaseUtils.GetJObjectValue(json, "errcode");
                if (!string.IsNullOrEmpty(errcode) && errcode != "0")
                {
                    rMsg = "发送模板消息失败:" + result;
                    return false;
                }
                // msgid is the token's text form, or empty when the reply lacks it.
                msgid = WxBaseUtils.GetJObjectValue(json, "msgid");
            }
            return true;
        }
    }
    /// <summary>
    /// 模板里的行业信息类
    /// </summary>
    public class TempalteIndustrys
    {
        /// <summary>
        /// Property names match the reply's JSON keys, which is how the deserializer fills them.
        /// </summary>
        public TempalteIndustry primary_industry { get; set; }
        public TempalteIndustry secondary_industry { get; set; }

    }
    /// <summary>
    /// 模板行业的信息类
    /// </summary>
    public class TempalteIndustry
    {
        public string first_class { get; set; }
        public string second_class { get; set; }
    }

    /// <summary>
    /// 模板信息
    /// </summary>
    public class TempalteInfo
    {
        /// <summary>
        /// 模板ID
        /// </summary>
        public string template_id { get; set; }
        /// <summary>
        /// 模板标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 主营行业
        /// </summary>
        public string primary_industry { get; set; }
        /// <summary>
        /// 副营行业
        /// </summary>
        public string deputy_industry { get; set; }
        /// <summary>
        /// 模板内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 模板示例
        /// </summary>
        public string example { get; set; }
    }

    /// <summary>
    /// Body of the send request; each key of data becomes a JSON object key under "data".
    /// </summary>
    public class TempalteSendDataInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string touser { get; set; }
        /// <summary>
        /// 模板ID
        /// </summary>
        public string template_id { get; set; }
        /// <summary>
        /// 点击模板消息该跳转的URL
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// data数据
        /// </summary>
        public Dictionary<string, TempalteSendKeyInfo> data { get; set; }

    }
    /// <summary>
    /// One entry under data, serialized as {"value": ..., "color": ...}.
    /// </summary>
    public class TempalteSendKeyInfo
    {
        public string value { get; set; }
        public string color { get; set; }
    }

}
