using System.Xml;
using HtmlAgilityPack;
using Configuration = Saxon.Hej.Configuration;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Impl.Dom
{
    /// <summary>
    /// The document node of an HTML document parsed by HtmlAgilityPack. The HTML tree is copied
    /// into an XmlDocument (elements and attributes in no namespace, entities in text and
    /// attribute values resolved; the document type declaration and attributes whose names are
    /// not XML names are left out) and that document is wrapped as an XDM tree.
    /// </summary>
    public class HtmlDocumentWrapper : DomNodeWrapper
    {
        public HtmlDocumentWrapper(HtmlDocument document, string baseURI, Configuration config)
            : this(toXml(document), baseURI, config)
        {
        }

        private HtmlDocumentWrapper(XmlDocument xml, string baseURI, Configuration config)
            : base(xml, new DomDocumentTree(xml, baseURI, config), Type.DOCUMENT)
        {
        }

        private static XmlDocument toXml(HtmlDocument document)
        {
            XmlDocument xml = new XmlDocument();
            copyChildren(document.DocumentNode, xml, xml);
            return xml;
        }

        private static void copyChildren(HtmlNode from, XmlNode to, XmlDocument xml)
        {
            foreach (HtmlNode child in from.ChildNodes)
            {
                switch (child.NodeType)
                {
                    case HtmlNodeType.Element:
                        XmlElement element;
                        try
                        {
                            element = xml.CreateElement(XmlConvert.VerifyName(child.Name));
                        }
                        catch (XmlException)
                        {
                            // An element whose name is not an XML name keeps only its content.
                            copyChildren(child, to, xml);
                            continue;
                        }
                        foreach (HtmlAttribute att in child.Attributes)
                        {
                            try
                            {
                                string name = XmlConvert.VerifyNCName(att.Name);
                                if (!element.HasAttribute(name))
                                {
                                    element.SetAttribute(name, att.DeEntitizeValue);
                                }
                            }
                            catch (XmlException)
                            {
                                // attributes whose names are not XML names are left out
                            }
                        }
                        copyChildren(child, element, xml);
                        appendTo(to, element);
                        break;
                    case HtmlNodeType.Text:
                        string text = HtmlEntity.DeEntitize(((HtmlTextNode)child).Text);
                        if (text.Length != 0 && to.NodeType != XmlNodeType.Document)
                        {
                            to.AppendChild(xml.CreateTextNode(text));
                        }
                        break;
                    case HtmlNodeType.Comment:
                        string comment = ((HtmlCommentNode)child).Comment;
                        if (comment.StartsWith("<!--") && comment.EndsWith("-->") && comment.Length >= 7)
                        {
                            // "--" is not allowed inside an XML comment.
                            string body = comment.Substring(4, comment.Length - 7).Replace("--", "- -");
                            if (body.EndsWith("-"))
                            {
                                body += " ";
                            }
                            to.AppendChild(xml.CreateComment(body));
                        }
                        // anything else (such as <!DOCTYPE ...>) is not copied
                        break;
                }
            }
        }

        /// <summary>Append an element; a document takes only one, so further top-level elements go into the first.</summary>
        private static void appendTo(XmlNode to, XmlElement element)
        {
            if (to is XmlDocument doc && doc.DocumentElement != null)
            {
                doc.DocumentElement.AppendChild(element);
            }
            else
            {
                to.AppendChild(element);
            }
        }
    }
}
