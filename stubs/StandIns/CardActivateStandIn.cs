// Stand-in for the WeChat member-card activation service at Web.config SendWebMessageUrl that
// WeChatOpenCardProc.WeChatOpenCodeCard calls: POST <url>?func=ActivateCard (and, when its own write
// fails, <url>?func=unActivateCard) with {"data":{membership_number, vipID,
// card_id, code}}. It activates the card code for the member on the one card CardId (Web.config card_id)
// and keeps it: a code already activated for another member is refused "会员id不匹配". It answers
// {"result":"ok"} or {"result":"false","errCode":"FAIL","errMessage":..}.
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class CardActivateStandIn : StandInServer
    {
        public string CardId = "pStandInMemberCard0000000001";

        private readonly Dictionary<string, int> _codes = new Dictionary<string, int>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var d = (JObject)JObject.Parse(body)["data"];
            string code = (string)d?["code"] ?? "";
            int vipId = (int?)d?["vipID"] ?? 0;
            lock (_codes)
            {
                if (request.RawUrl.EndsWith("func=unActivateCard"))
                {
                    if (_codes.TryGetValue(code, out var v) && v == vipId) _codes.Remove(code);
                    return Answer("");
                }
                if (request.QueryString["func"] != "ActivateCard") return Answer("未知操作");
                if ((string)d?["card_id"] != CardId) return Answer("card_id不存在");
                if (code == "" || vipId <= 0 || string.IsNullOrEmpty((string)d["membership_number"])) return Answer("会员卡号和code不可为空");
                if (_codes.TryGetValue(code, out var owner) && owner != vipId) return Answer("会员id不匹配");
                _codes[code] = vipId;
                return Answer("");
            }
        }

        private static string Answer(string error) => JsonConvert.SerializeObject(error == ""
            ? new { result = "ok", errCode = "", errMessage = "" } : new { result = "false", errCode = "FAIL", errMessage = error });
    }
}
