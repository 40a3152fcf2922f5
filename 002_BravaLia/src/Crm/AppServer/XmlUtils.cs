/*
 * Small helpers for building and reading XmlDocument trees. They append child elements, optionally
 * with text, and set attributes. They also copy a child's text or an attribute into a ref string
 * only when it exists, returning whether it did.
 */
using System.Xml;

namespace BravaLia.Pub
{
    /// <summary>
    /// XmlDocument 读写小工具：建子节点、写属性，按名读子节点文本和属性。
    /// </summary>
    public static class XmlUtils
    {
        public static XmlNode AppendChildNode(XmlDocument doc, XmlNode parent, string name)
        {
            return parent.AppendChild(doc.CreateElement(name));
        }

        public static XmlNode AppendChildTextNode(XmlDocument doc, XmlNode parent, string name, string text)
        {
            XmlNode node = AppendChildNode(doc, parent, name);
            // A null text becomes an empty text node, so the element is written empty instead of
            // failing.
            node.AppendChild(doc.CreateTextNode(text ?? string.Empty));
            return node;
        }

        public static void SetAttributeValue(XmlDocument doc, XmlNode node, string name, string value)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            // SetNamedItem replaces any attribute with the same name, so calling twice keeps only
            // the last value.
            node.Attributes.SetNamedItem(attr);
        }

        /// <summary>
        /// 属性存在时取其值并返回 true，否则 value 不变。
        /// </summary>
        public static bool GetAttributeValue(XmlNode node, string name, ref string value)
        {
            // Attributes is null on nodes such as text nodes, which then report false.
            XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
            if (attr == null) return false;
            value = attr.Value;
            return true;
        }

        /// <summary>
        /// 子节点存在时取其文本并返回 true，否则 value 不变。
        /// </summary>
        public static bool GetChildTextNodeValue(XmlNode node, string name, ref string value)
        {
            // name is used as an XPath expression and the first match is taken. InnerText includes
            // the text of all descendants.
            XmlNode child = node.SelectSingleNode(name);
            if (child == null) return false;
            value = child.InnerText;
            return true;
        }
    }
}
