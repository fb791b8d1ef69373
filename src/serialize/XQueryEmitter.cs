/*
 * Extends the XML emitter so that, before normal escaping, brace-delimited expressions in text are
 * marked with Characters.PUA_MINUS_BRACE. The marker goes before each brace and around the quotes
 * of each string literal inside the braces, and the marked text is then passed to the base
 * writeEscape.
 */
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.serialize
{
	public class XQueryEmitter : XMLEmitter
	{
        protected internal override void writeEscape(UnicodeString chars, bool inAttribute)
        {
            // True between an opening brace and its closing brace; quotes count as string
            // delimiters only while this is set.
            bool inExpression = false;
            chars = chars.tidy();
            UnicodeBuilder sb = new UnicodeBuilder((int)chars.length32() + 20);
            for (int i = 0; i < chars.length(); i++)
            {
                int c = chars.codePointAt(i);
                // A brace followed immediately by another brace does not open an expression here.
                if (!inExpression && c == '{' && (i + 1 >= chars.length() || chars.codePointAt(i + 1) != '{'))
                {
                    inExpression = true;
                    sb.append(Characters.PUA_MINUS_BRACE);
                }
                else if (inExpression && c == '}')
                {
                    inExpression = false;
                    sb.append(Characters.PUA_MINUS_BRACE);
                }
                else if (inExpression && c == '"')
                {
                    sb.append(Characters.PUA_MINUS_BRACE);
                    // The literal is copied up to its closing quote, with a marker before the
                    // opening quote and another before the closing one; the i-- leaves the closing
                    // quote for the shared append below. Example: {"x"} becomes M{ M"x M" M},
                    // where M is the marker.
                    i++;
                    do
                    {
                        sb.append(c);
                        c = chars.codePointAt(i++);
                    } while (c != '"');
                    sb.append(Characters.PUA_MINUS_BRACE);
                    i--;
                }
                else if (inExpression && c == '\'')
                {
                    sb.append(Characters.PUA_MINUS_BRACE);
                    i++;
                    do
                    {
                        sb.append(c);
                        c = chars.codePointAt(i++);
                    } while (c != '\'');
                    sb.append(Characters.PUA_MINUS_BRACE);
                    i--;
                }
                // Every branch falls through to here, so the current character is always kept,
                // after any marker added above.
                sb.append(c);
            }
            base.writeEscape(sb.toUnicodeString(), inAttribute);
        }
    }
}
