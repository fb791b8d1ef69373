// Plain stand-in for the core engine's CheckSumFilter: only the members that src/ calls.
using System.Globalization;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// A filter that computes a checksum of the content passing through it (element and attribute
    /// names, attribute values, non-whitespace text). When reading, a processing instruction named
    /// Σ holding a hex checksum is compared with the checksum of the content before it.
    /// </summary>
    public class CheckSumFilter : ProxyReceiver
    {
        public const string SIGMA = "Σ";

        private int checksum = 0;
        private bool checkExistingChecksum = false;
        private bool checksumCorrect = false;
        private bool checksumFound = false;

        public CheckSumFilter(Receiver nextReceiver) : base(nextReceiver) { }

        /// <summary>Asks the filter to look for a Σ processing instruction and check it.</summary>
        public void setCheckExistingChecksum(bool check) { checkExistingChecksum = check; }

        public int getChecksum() { return checksum; }
        public bool isChecksumCorrect() { return checksumCorrect || !checkExistingChecksum; }
        public bool isChecksumFound() { return checksumFound; }

        private void update(string s)
        {
            unchecked
            {
                foreach (char c in s)
                {
                    checksum = checksum * 31 + c;
                }
                checksum = checksum * 31 + 1;
            }
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            update("<" + elemName.getURI() + "}" + elemName.getLocalPart());
            foreach (AttributeInfo att in attributes)
            {
                NodeName n = att.getNodeName();
                update("@" + n.getURI() + "}" + n.getLocalPart() + "=" + att.getValue());
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            update(">");
            base.endElement();
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            string s = chars.ToString().Trim();
            if (s.Length != 0)
            {
                update(s);
            }
            base.characters(chars, locationId, properties);
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            if (target == SIGMA)
            {
                if (checkExistingChecksum)
                {
                    checksumFound = true;
                    int found;
                    if (int.TryParse(data.ToString().Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out found))
                    {
                        checksumCorrect = found == checksum;
                    }
                }
            }
            base.processingInstruction(target, data, locationId, properties);
        }
    }
}
