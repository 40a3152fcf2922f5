using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 银联扫码（C扫B）公用方法：MD5签名/验签、JSON POST、账单号
    /// </summary>
    public class CScanBUtil
    {
        private static readonly Random _rand = new Random();

        /// <summary>
        /// 签名：除 sign 外的非空参数按参数名ASCII码排序拼成 k=v&amp;...，后接密钥，MD5后转大写
        /// </summary>
        public static string MakeSign(Dictionary<string, string> parms, string appKey, string charset)
        {
            // The sign entry and empty values are left out, names sort by ordinal, and the key
            // follows the last pair with no separator. For example, {b=2, a=1, c=""} with key K
            // hashes "a=1&b=2K".
            var str = string.Join("&", parms.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + appKey;
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(str)).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 验签
        /// </summary>
        public static bool CheckSign(Dictionary<string, string> parms, string appKey, string charset)
        {
            string sign;
            // Null parms or a missing sign give false, and hex case is ignored in the compare.
            return parms != null && parms.TryGetValue("sign", out sign) && string.Equals(sign, MakeSign(parms, appKey, charset), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// POST JSON 报文，返回应答正文
        /// </summary>
        public static string CreateHttpPostRequest(string jsonParam, string url)
        {
            return PaymentLib.Wx.CommonUtil.Post(url, jsonParam, "application/json; charset=utf-8");
        }

        /// <summary>
        /// 把含嵌套对象的 JSON 读成字符串字典，嵌套对象/数组保留为其紧凑 JSON 文本
        /// </summary>
        public static Dictionary<string, string> ParseMultiJsonObject(string json)
        {
            var res = new Dictionary<string, string>();
            var settings = new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None };
            // Dates stay as the text received. A parsed date would be reformatted by the string
            // cast and would no longer match the signed text.
            foreach (var p in Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(json, settings).Properties())
                res[p.Name] = p.Value.Type == JTokenType.Object || p.Value.Type == JTokenType.Array
                    ? p.Value.ToString(Newtonsoft.Json.Formatting.None)
                    : (string)p.Value;
            return res;
        }

        /// <summary>
        /// 生成账单号：来源编号 + 时间 + 7位随机数
        /// </summary>
        public static string CreateBillNo(string msgSrcId)
        {
            int n;
            // Random is not thread-safe, hence the lock. n runs from 0 to 9999999, and D7 pads it
            // to seven digits.
            lock (_rand) n = _rand.Next(10000000);
            return msgSrcId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + n.ToString("D7");
        }
    }
}
