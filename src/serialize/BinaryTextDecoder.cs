using System;
using System.Text;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Ejava.util;

namespace Saxon.Eej.serialize
{
    /// <summary>
    /// Filter in the text output method used when saxon:recognize-binary="yes". Processing
    /// instructions named <c>hex</c> or <c>b64</c> hold binary data (hexadecimal or base64); the
    /// octets are decoded as characters and written in place of the instruction. A suffix names
    /// the encoding of the octets (<c>hex.iso-8859-1</c>); without it the output encoding is used,
    /// UTF-8 if none is set. Other processing instructions are passed on unchanged.
    /// </summary>
    public class BinaryTextDecoder : ProxyReceiver
    {
        private readonly string outputEncoding;

        public BinaryTextDecoder(Receiver next, Properties details) : base(next)
        {
            string enc = details == null ? null : details.getProperty("encoding");
            outputEncoding = string.IsNullOrEmpty(enc) ? "UTF-8" : enc.Trim();
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            string kind = target;
            string encoding = outputEncoding;
            int dot = target.IndexOf('.');
            if (dot >= 0)
            {
                kind = target.Substring(0, dot);
                encoding = target.Substring(dot + 1);
            }
            if (kind != "hex" && kind != "b64")
            {
                base.processingInstruction(target, data, locationId, properties);
                return;
            }
            string text = data.ToString().Trim();
            byte[] octets;
            try
            {
                if (kind == "hex")
                {
                    StringBuilder digits = new StringBuilder(text.Length);
                    foreach (char c in text)
                    {
                        if (!char.IsWhiteSpace(c))
                        {
                            digits.Append(c);
                        }
                    }
                    octets = Convert.FromHexString(digits.ToString());
                }
                else
                {
                    octets = Convert.FromBase64String(text);
                }
            }
            catch (FormatException)
            {
                throw new XPathException("Processing instruction " + target + " does not hold valid " +
                    (kind == "hex" ? "hexadecimal" : "base64") + " data", "SXSE0001", locationId);
            }
            Encoding charset;
            try
            {
                charset = Encoding.GetEncoding(encoding);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown encoding " + encoding + " in processing instruction " + target, "SXSE0001", locationId);
            }
            base.characters(StringView.of(charset.GetString(octets)), locationId, properties);
        }
    }
}
