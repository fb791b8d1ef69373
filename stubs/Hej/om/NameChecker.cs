// Plain stand-in for the core engine's NameChecker: checks XML names through System.Xml.
using System.Text;
using System.Xml;
using Saxon.Hej.str;
using Saxon.Hej.z;

namespace Saxon.Hej.om
{
    /// <summary>Checks names against the XML 1.1 / Namespaces rules for NCName, QName and NMTOKEN.</summary>
    public static class NameChecker
    {
        public static bool isValidNCName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            try
            {
                XmlConvert.VerifyNCName(name);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public static bool isValidNCName(IntIterator codePoints)
        {
            return isValidNCName(collect(codePoints));
        }

        public static bool isValidNmtoken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            try
            {
                XmlConvert.VerifyNMTOKEN(token);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public static bool isValidNmtoken(UnicodeString token)
        {
            return isValidNmtoken(token.ToString());
        }

        public static bool isNCNameStartChar(int ch)
        {
            return ch != ':' && isNameStartChar(ch);
        }

        public static bool isNCNameChar(int ch)
        {
            if (ch == ':')
            {
                return false;
            }
            return isNameStartChar(ch) || ch == '-' || ch == '.' || (ch >= '0' && ch <= '9') || ch == 0xB7
                || (ch >= 0x300 && ch <= 0x36F) || (ch >= 0x203F && ch <= 0x2040);
        }

        // XML 1.1 / XML 1.0 fifth edition NameStartChar
        private static bool isNameStartChar(int ch)
        {
            return ch == ':' || (ch >= 'A' && ch <= 'Z') || ch == '_' || (ch >= 'a' && ch <= 'z')
                || (ch >= 0xC0 && ch <= 0xD6) || (ch >= 0xD8 && ch <= 0xF6) || (ch >= 0xF8 && ch <= 0x2FF)
                || (ch >= 0x370 && ch <= 0x37D) || (ch >= 0x37F && ch <= 0x1FFF) || (ch >= 0x200C && ch <= 0x200D)
                || (ch >= 0x2070 && ch <= 0x218F) || (ch >= 0x2C00 && ch <= 0x2FEF) || (ch >= 0x3001 && ch <= 0xD7FF)
                || (ch >= 0xF900 && ch <= 0xFDCF) || (ch >= 0xFDF0 && ch <= 0xFFFD) || (ch >= 0x10000 && ch <= 0xEFFFF);
        }

        /// <summary>Splits a lexical QName into {prefix, local}; prefix is "" when absent.</summary>
        public static string[] getQNameParts(string qname)
        {
            int colon = qname.IndexOf(':');
            if (colon < 0)
            {
                if (!isValidNCName(qname))
                {
                    throw new QNameException("Invalid QName '" + qname + "'");
                }
                return new string[] { "", qname };
            }
            string prefix = qname.Substring(0, colon);
            string local = qname.Substring(colon + 1);
            if (!isValidNCName(prefix) || !isValidNCName(local))
            {
                throw new QNameException("Invalid QName '" + qname + "'");
            }
            return new string[] { prefix, local };
        }

        private static string collect(IntIterator codePoints)
        {
            StringBuilder sb = new StringBuilder();
            while (codePoints.hasNext())
            {
                int cp = codePoints.next();
                if (cp < 0 || cp > 0x10FFFF || (cp >= 0xD800 && cp <= 0xDFFF))
                {
                    return "";
                }
                sb.Append(char.ConvertFromUtf32(cp));
            }
            return sb.ToString();
        }
    }
}
