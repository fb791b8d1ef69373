// Plain stand-in for the core engine's Err: only the members that src/ calls.
using System.Text;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.trans
{
    /// <summary>Formats names and values for use in error messages.</summary>
    public static class Err
    {
        public const int ELEMENT = 1;
        public const int ATTRIBUTE = 2;
        public const int FUNCTION = 3;
        public const int VALUE = 4;
        public const int VARIABLE = 5;
        public const int GENERAL = 6;
        public const int EQNAME = 8;

        /// <summary>Wraps a name or value in the usual delimiters: &lt;element&gt;, @attribute, "value", {other}.</summary>
        public static string wrap(string cs, int valueType)
        {
            if (cs == null)
            {
                return "(null)";
            }
            switch (valueType)
            {
                case ELEMENT:
                    return "<" + cs + ">";
                case ATTRIBUTE:
                    return "@" + cs;
                case FUNCTION:
                    return cs + "()";
                case VARIABLE:
                    return "$" + cs;
                case VALUE:
                    return "\"" + truncate30(cs) + "\"";
                case EQNAME:
                    return "Q{" + cs + "}";
                default:
                    return "{" + cs + "}";
            }
        }

        public static string wrap(string cs)
        {
            return wrap(cs, GENERAL);
        }

        public static string wrap(UnicodeString cs, int valueType)
        {
            return wrap(cs == null ? null : cs.ToString(), valueType);
        }

        public static string wrap(UnicodeString cs)
        {
            return wrap(cs == null ? null : cs.ToString(), GENERAL);
        }

        /// <summary>Shortens a long value to its first and last 14 characters, joined by "...".</summary>
        public static string truncate30(UnicodeString s)
        {
            return truncate30(s.ToString());
        }

        private static string truncate30(string s)
        {
            return s.Length <= 30 ? s : s.Substring(0, 14) + "..." + s.Substring(s.Length - 14);
        }

        /// <summary>Describes an item briefly: a node by its kind and name, an atomic value by its string value.</summary>
        public static string depict(Item item)
        {
            if (item is NodeInfo node)
            {
                switch (node.getNodeKind())
                {
                    case Type.DOCUMENT:
                        return "doc(" + (node.getSystemId() ?? "") + ")";
                    case Type.ELEMENT:
                        return "<" + node.getDisplayName() + ">";
                    case Type.ATTRIBUTE:
                        return "@" + node.getDisplayName() + "=\"" + truncate30(node.getStringValue()) + "\"";
                    case Type.TEXT:
                        return "text{" + truncate30(node.getStringValue()) + "}";
                    case Type.COMMENT:
                        return "<!--" + truncate30(node.getStringValue()) + "-->";
                    case Type.PROCESSING_INSTRUCTION:
                        return "<?" + node.getDisplayName() + "?>";
                    case Type.NAMESPACE:
                        return "xmlns:" + node.getDisplayName() + "=\"" + node.getStringValue() + "\"";
                    default:
                        return "node";
                }
            }
            if (item == null)
            {
                return "()";
            }
            return wrap(item.getStringValue(), VALUE);
        }

        /// <summary>Describes a sequence: empty, a single item, or its first items and its length.</summary>
        public static string depictSequence(Sequence seq)
        {
            if (seq == null)
            {
                return "()";
            }
            GroundedValue val = seq.materialize();
            int length = val.getLength();
            if (length == 0)
            {
                return "()";
            }
            if (length == 1)
            {
                return depict(val.itemAt(0));
            }
            StringBuilder sb = new StringBuilder("(");
            sb.Append(depict(val.itemAt(0))).Append(", ");
            if (length > 2)
            {
                sb.Append("... ");
            }
            sb.Append(depict(val.itemAt(length - 1))).Append(")");
            return sb.ToString();
        }
    }
}
