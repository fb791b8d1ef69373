/*
 * Decodes an NCName in which each escaped character is written as an underscore, its code point in
 * hexadecimal, and another underscore. Two underscores in a row stand for one literal underscore.
 * The input must be a valid NCName, and the result is typed as xs:NCName. Code points are read one
 * by one into a builder. A nested loop gathers the hex digits after each opening underscore.
 */
using System;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.serialize.charcode;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn 
{
    public class UnescapeNCName : SystemFunction
    {
        /**
         * Evaluate the expression in a given context.
         */
        public override StringValue call(XPathContext context, Sequence[] arguments) {
            StringValue valueArg = (StringValue)arguments[0].head();
            UnicodeString value = valueArg.getUnicodeStringValue();
            TypeHierarchy th = context.getConfiguration().getTypeHierarchy();
            // A value already typed as NCName skips the lexical check.
            if (!BuiltInAtomicType.NCNAME.matches(valueArg, th)) {
                if (!NameChecker.isValidNCName(value.codePoints())) {
                    throw new XPathException("Input to saxon:unescape-NCName must be a valid NCName: supplied value is '" + value + "'",
                        "FORG0001");
                }
            }
            if (value.length() == 1 && value.codePointAt(0) == '_') {
                    // Special case to stop the string below turning into zero-length
                return new StringValue("");
            }
            UnicodeBuilder sb = new UnicodeBuilder((int) value.estimatedLength());
            IntIterator iter = value.codePoints();
            while (iter.hasNext()) {
                int ch = iter.next();
                // An underscore starts an escape. For example, "a_41_b" decodes to code point 0x41
                // between 'a' and 'b', and "a__b" becomes "a_b".
                if (ch == '_') {
                    StringBuilder numeric = new StringBuilder(6);
                    while (iter.hasNext()) {
                        int ch2 = iter.next();
                        if (ch2 == '_') {
                            // A closing underscore straight after the opening one is the
                            // literal-underscore escape.
                            if (numeric.length() == 0) {
                                sb.append('_');
                                break;
                            }

                            int code = Utils.ParseInt(numeric.ToString(), 16);
                            // The decoded code point must be a valid XML 1.1 character.
                            if (!XMLCharacterData.isValid11(code)) {
                                throw new XPathException("Invalid escaped XML character: " + numeric,
                                    "FORG0001");
                            }
                            sb.append(code);
                            break;
                        } else if (ch2 < 128 && "0123456789abcdefABCDEF".IndexOf((char)ch2) >= 0) {
                            numeric.append((char) ch2);
                        } else {
                            throw new XPathException(
                                "Invalid character '" + Utils.intToHexString(ch2) + " in escaped NCName");
                        }
                    }

                } else {
                    sb.append(ch);
                }
            }
            return new StringValue(sb.toUnicodeString(), BuiltInAtomicType.NCNAME);
        }

        private void escape(int codepoint, UnicodeBuilder sb) {
            sb.append('_');
            sb.append(Utils.intToHexString(codepoint));
            sb.append('_');
        }
    }
}
