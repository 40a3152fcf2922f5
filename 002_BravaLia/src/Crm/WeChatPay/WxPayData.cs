/*
 * Holds one WeChat Pay message as string-keyed values kept in ordinal key order. Signing and XML
 * output both convert the values to strings through ToStrings first. FromXml merges into the same
 * table, so reading a response needs a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PaymentLib.Wx;

namespace BravaLia.Crm.WeChatPay
{
    /// <summary>
    /// 微信支付报文：按参数名排序的键值表，可与 XML / JSON 互转，MD5 签名（PaymentLib.Wx.CommonUtil）
    /// </summary>
    public class WxPayData
    {
        /// <summary>
        /// Ordinal order compares by character code and puts uppercase before lowercase, e.g.
        /// "appid" &lt; "mch_id" &lt; "nonce_str".
        /// </summary>
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public void SetValue(string key, object value)
        {
            m_values[key] = value;
        }

        /// <summary>
        /// 未设置的参数返回 null
        /// </summary>
        public object GetValue(string key)
        {
            object o;
            m_values.TryGetValue(key, out o);
            return o;
        }

        public bool IsSet(string key)
        {
            // A key that was explicitly set to null also counts as not set.
            return GetValue(key) != null;
        }

        public string ToXml()
        {
            return CommonUtil.ToXml(ToStrings());
        }

        /// <summary>
        /// 读入 XML 报文的全部字段（不验签，验签见 CheckSign / WeChatPayApi.GetPayResult）
        /// </summary>
        public SortedDictionary<string, object> FromXml(string xml)
        {
            // Existing keys are overwritten and other keys are kept; the returned dictionary is
            // the live table, not a copy.
            foreach (var p in CommonUtil.FromXml(xml))
                m_values[p.Key] = p.Value;
            return m_values;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(m_values);
        }

        /// <summary>
        /// 非空参数（sign 除外）按参数名排序拼串，加 &amp;key=密钥，MD5 大写
        /// </summary>
        public string MakeSign(string key)
        {
            return CommonUtil.MakeSign(ToStrings(), key);
        }

        public bool CheckSign(string key)
        {
            return CommonUtil.CheckSign(ToStrings(), key);
        }

        private SortedDictionary<string, string> ToStrings()
        {
            // Convert.ToString turns a null value into an empty string, so null entries reach the
            // XML and the signature as empty strings.
            return new SortedDictionary<string, string>(m_values.ToDictionary(p => p.Key, p => Convert.ToString(p.Value)), StringComparer.Ordinal);
        }
    }
}
