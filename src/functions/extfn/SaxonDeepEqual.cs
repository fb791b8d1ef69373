/*
 * Decides whether two sequences are deep-equal, using a collation and a string of option letters.
 * The third argument names the collation; when it is empty, the configuration's default collation
 * is used. Each letter in the fourth argument sets one bit in the flags passed to
 * DeepEqual.deepEqual. When that string contains '!', both sequences are first serialized as
 * indented XML to the configuration's logger, which helps diagnose a false result.
 */
using System;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.value;


namespace Saxon.Eej.functions.extfn 
{
    public class SaxonDeepEqual : SystemFunction
    {

        /**
         * Call the extension function
         *
         * @param context   the XPath dynamic evaluation context
         * @param arguments the values of the arguments
         * @return the result of the extension function call: true if the two sequences are deep-equal
         */

        public override BooleanValue call(XPathContext context, Sequence[] arguments) {
            String flags = arguments[3].head().getStringValue();
            // '!' only turns on this logging. It has no bit in buildDeepEqualFlagsInt.
            if  (flags.IndexOf('!') >= 0) {
                Logger logger = context.getConfiguration().getLogger();
                Properties outputProperties = new Properties();
                outputProperties.setProperty("method", "xml");
                outputProperties.setProperty("indent", "yes");
                logger.info("DeepEqual: first argument:");
                // Each argument is iterated separately for logging, and again later for the
                // comparison.
                QueryResult.serialize(QueryResult.wrap(arguments[0].iterate(), context.getConfiguration()), logger.asStreamResult(), outputProperties);
                logger.info("DeepEqual: second argument:");
                QueryResult.serialize(QueryResult.wrap(arguments[1].iterate(), context.getConfiguration()), logger.asStreamResult(), outputProperties);
            }
            Item collArg = arguments[2].head();

            Configuration config = context.getConfiguration();
            string collationName = collArg == null ? config.getDefaultCollationName() : collArg.getStringValue();
            StringCollator coll = config.getCollation(collationName);
            // A collation URI the configuration cannot resolve raises FOCH0002 instead of falling
            // back to the default.
            if (coll == null) {
                XPathException e = new XPathException("Unknown collation " + collationName);
                e.setErrorCode("FOCH0002");
                throw e;
            }
            // Atomic values inside the sequences are compared through this comparer, so string
            // comparisons follow the chosen collation.
            GenericAtomicComparer comparer = new GenericAtomicComparer(coll, context);
            return BooleanValue.get(
                                                  DeepEqual.deepEqual((arguments[0]).iterate(), (arguments[1]).iterate(),
                                                                      comparer, context, buildDeepEqualFlagsInt(flags)));
        }

        /// <summary>
        /// Turns the option letters into a bit mask by OR-ing one bit for each recognised letter.
        /// Letters are case-sensitive: 'v' and 'w' are lower case, the rest upper case.
        /// Unrecognised characters, including '!', are ignored, and a repeated letter adds nothing.
        /// For example, "NCw" gives 1 | 4 | 16 = 21.
        /// </summary>
        private static int buildDeepEqualFlagsInt(String flagString) {
            int flags = 0;
            foreach (char c in flagString) {
                switch (c) {
                    case 'N':
                        flags |= 1;
                        break;
                    case 'J':
                        flags |= 256;
                        break;
                    case 'C':
                        flags |= 4;
                        break;
                    case 'P':
                        flags |= 8;
                        break;
                    case 'F':
                        flags |= 2;
                        break;
                    case 'S':
                        flags |= 32;
                        break;
                    case 'A':
                        flags |= 64;
                        break;
                    case 'I':
                        flags |= 512;
                        break;
                    case 'v':
                        flags |= 1024;
                        break;
                    case 'w':
                        flags |= 16;
                        break;
                    case '?':
                        flags |= 128;
                        break;
                }
            }
            return flags;
        }
    }
}
