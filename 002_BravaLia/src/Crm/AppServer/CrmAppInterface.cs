/*
 * Envelope for replies to the app: two status codes, a payload of any type, an info text, a
 * timestamp and a VIP flag. All are public fields with inline defaults.
 */
using System;

//------------------------------------------------------
//将返回json信息转化成指定类型
//静态反序列化：http://www.newtonsoft.com/json/help/html/M_Newtonsoft_Json_JsonConvert_DeserializeObject__1.htm
//------------------------------------------------------

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// TV系统传递给APP接口的数据格式
    /// </summary>
    public class CrmAppInterface
    {
        public int apiStatus = 0;
        public int sysStatus = 0;
        public object data = null;
        public String info = String.Empty;
        public int timestamp = 0;
        public int isVip = 0;
    }
}
