using System.Collections.Generic;
using System.Text;
using System.Web;

namespace PaymentLib.UnionPayLib
{
    /// <summary>
    /// 银联前台交易：生成自动提交到前台交易地址的表单
    /// </summary>
    public class SDKUtil
    {
        /// <summary>
        /// The page posts itself on load, and fields follow the dictionary's order. The url, names
        /// and values are attribute-encoded, so a quote or angle bracket in a value stays inside
        /// its attribute.
        /// </summary>
        public static string CreateAutoSubmitForm(string url, Dictionary<string, string> data, Encoding encoding)
        {
            var html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=").Append(encoding.WebName).Append("\"/></head>");
            html.Append("<body onload=\"javascript:document.pay_form.submit();\">");
            html.Append("<form id=\"pay_form\" name=\"pay_form\" action=\"").Append(HttpUtility.HtmlAttributeEncode(url)).Append("\" method=\"post\">");
            foreach (var p in data)
                html.Append("<input type=\"hidden\" name=\"").Append(HttpUtility.HtmlAttributeEncode(p.Key))
                    .Append("\" value=\"").Append(HttpUtility.HtmlAttributeEncode(p.Value)).Append("\"/>");
            html.Append("</form></body></html>");
            return html.ToString();
        }
    }
}
