// Stands in for the ROHEYUNXIN (融合云信) template SMS gateway: POST with cpcode, msg, mobiles,
// excode, templetid and sign = MD5(cpcode + msg + mobiles + excode + templetid + appKey) in the
// query (and a JSON body); answers {resultcode, resultmsg, taskid}, resultcode "0" = accepted.
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace StandIns
{
    public class SmsRoheStandIn : StandInServer
    {
        /// <summary>cpcode -> appKey; while empty, any cpcode is taken and the sign is not checked.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per accepted send: taskid, cpcode, mobiles, msg, templetid, excode.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private int _seq;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            // The values are read from the query: the client puts msg (a JSON object) into its JSON body
            // unescaped, so that body does not parse. The client lowercases the whole query.
            var q = request.QueryString;
            string cpcode = q["cpcode"], msg = q["msg"], mobiles = q["mobiles"], excode = q["excode"], templetid = q["templetid"];
            string key;
            if (Accounts.Count > 0 && (cpcode == null || !Accounts.TryGetValue(cpcode, out key)
                || SmsMasStandIn.Md5(cpcode + msg + mobiles + excode + templetid + key) != (q["sign"] ?? "").ToLower()))
                return JsonConvert.SerializeObject(new { resultcode = "1", resultmsg = "签名校验失败", taskid = "" });
            if (string.IsNullOrEmpty(mobiles))
                return JsonConvert.SerializeObject(new { resultcode = "2", resultmsg = "手机号码为空", taskid = "" });
            lock (Received)
            {
                string taskid = "T" + (++_seq).ToString("D8");
                Received.Add(new Dictionary<string, string> {
                    { "taskid", taskid }, { "cpcode", cpcode }, { "mobiles", mobiles }, { "msg", msg }, { "templetid", templetid }, { "excode", excode } });
                return JsonConvert.SerializeObject(new { resultcode = "0", resultmsg = "提交成功", taskid });
            }
        }
    }
}
