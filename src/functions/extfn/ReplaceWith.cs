using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Regex replacement where each match is replaced by the result of a callback function.
    /// </summary>
    public class ReplaceWith : RegexFunction
    {
        /**
         * Test whether matching a zero-length string is allowed. This is allowed for the standard
         * replace() function, but for some extension functions it isn't
         *
         * @return true if a zero-length string is allowed as input
         */

        protected internal override bool allowRegexMatchingEmptyString() {
            // A regex that can match the empty string is rejected for this function.
            return false;
        }

        public override StringValue call(XPathContext context, Sequence[] arguments) {

            StringValue s0 = (StringValue)arguments[0].head();
            StringValue sarg = s0 == null ? StringValue.EMPTY_STRING : s0;

            // With no flags argument, an empty flags string is appended so the regex is built as
            // if flags were supplied.
            if (arguments.Length == 3) {
                Sequence[] newargs = new Sequence[4];
                Saxon.Ejava.lang.System.arraycopy(arguments, 0, newargs, 0, 3);
                newargs[3] = StringValue.EMPTY_STRING;
                arguments = newargs;
            }
            Function function = (Function) arguments[2].head();
            Func<UnicodeString, UnicodeString> replacer =
                (input) => {
                    try {
                        return function.call(context, new Sequence[]{new StringValue(input)}).head().getUnicodeStringValue();
                    } catch (XPathException e) {
                        // The callback cannot throw checked errors, so a failure in the user
                        // function is rethrown wrapped.
                        throw new Saxon.Ejava.lang.AssertionError(e);
                    }
                };
            RegularExpression re = getRegularExpression(arguments);
            return new StringValue(re.replaceWith(sarg.getUnicodeStringValue(), replacer));
        }
    }
}
