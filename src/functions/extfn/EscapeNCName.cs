using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Implements the f:escape-ncname#1 function, which escapes an arbitrary string
    /// to produce an ncname.
    /// </summary>

    public class EscapeNCName : SystemFunction
    {
        /**
         * Call this external function.
         *
         * @param context   the XPath dynamic context
         * @param arguments the actual arguments to be supplied
         * @return the result of the function
         * @throws XPathException if a failure occurs
         */

        public override StringValue call(XPathContext context, Sequence[] arguments)
        {
            UnicodeString s = arguments[0].head().getUnicodeStringValue();
            // An empty string maps to "_" so that the result is still a valid NCName.
            if (s.isEmpty())
            {
                return new StringValue("_", BuiltInAtomicType.NCNAME);
            }

            UnicodeBuilder sb = new UnicodeBuilder((int) s.estimatedLength());
            var ii = s.codePoints();

            if (ii.hasNext())
            {
                // The first character is tested against the name-start rules and later characters
                // against the NCName rules. So "1a" has its digit escaped, while "a1" is kept as
                // it is.
                int first = ii.next();
                if (NameChecker.isNCNameStartChar(first))
                {
                    // a name containing _ followed by a numeric code can conflict with an escaped name
                    if (first == '_')
                    {
                        // Literal underscores are doubled, so input "_31_" becomes "__31__" and
                        // can never equal the escape of "1", which is "_31_".
                        sb.append('_').append('_');
                    }
                    else
                    {
                        sb.append(first);
                    }
                }
                else
                {
                    escape(first, sb);
                }

                while (ii.hasNext())
                {
                    int t = ii.next();
                    if (NameChecker.isNCNameChar(t))
                    {
                        // a name containing _ followed by a numeric code can conflict with an escaped name
                        if (t == '_')
                        {
                            sb.append('_').append('_');
                        }
                        else
                        {
                            sb.append(t);
                        }
                    }
                    else
                    {
                        escape(t, sb);
                    }
                }
            }

            return new StringValue(sb.toUnicodeString(), BuiltInAtomicType.NCNAME);

        }

        /// <summary>
        /// The escape form is an underscore, the hexadecimal code point, then an underscore; for
        /// example a space becomes "_20_".
        /// </summary>
        private void escape(int codepoint, UnicodeBuilder sb)
        {
            sb.append('_');
            sb.append(Utils.intToHexString(codepoint));
            sb.append('_');
        }
    }

}
