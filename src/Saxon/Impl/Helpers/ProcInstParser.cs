using System;
using Saxon.Hej.trans;
using System.Xml;

namespace Saxon.Impl.Helpers
{

    /// <summary>
    /// Utility class for use by implementations of {@link javax.xml.transform.URIResolver} to
    /// parse the data content of a processing instructions, which is formatted with pseudo-attributes,
    /// in the same way the the standard XML declaration.
    /// </summary>
    public class ProcInstParser
    {
        /// <summary>
        /// Parse the data part of an XML processing instruction to locate a pseudo-attribute
        /// </summary>
        /// <param name="data">the data part of the processing instruction</param>
        /// <param name="attName">the name of the required pseudo-attribute</param>
        /// <returns>the value of the pseudo-attribute, or null if it is absent</returns>
        /// <exception cref="XPathException">if the syntax of the data is invalid - specifically,
        /// if the value of the pseudo-attribute is not in quotes</exception>

        public static string getPseudoAttribute(string data, string attName) {
            try {
                // The data is wrapped as the attributes of a dummy element so that XmlDocument
                // parses the pseudo-attributes. For example, version="1.0" becomes <a
                // version="1.0"/>.
                string pseudoXml = "<a " + data + "/>";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(pseudoXml);
                XmlElement dummyRoot = doc.DocumentElement;
                if (dummyRoot != null && dummyRoot.HasAttribute(attName)) {
                    return dummyRoot.GetAttribute(attName);
                } else {
                    return null;
                }
            } catch (Exception err) {
                // A colon in a name can fail as an undeclared prefix, so one retry replaces colons
                // with a marker and then restores them in the value found.
                if (data.Contains(":")) {
                    data = data.Replace(":", substituteColon);
                    attName = attName.Replace(":", substituteColon);
                    try {
                        // If the retry fails or finds no such attribute, the null result makes
                        // Replace throw, and that is caught here, so the original error is
                        // reported below.
                        return getPseudoAttribute(data, attName).Replace(substituteColon, ":");
                    } catch (Exception) {
                    }
                }

                throw new XPathException(
                    "Invalid syntax for pseudo-attributes: " + err.Message,
                    "SXCH0005");
            }
        }

        private static readonly string substituteColon = "__C_O_L_O_N__";

    }
}
