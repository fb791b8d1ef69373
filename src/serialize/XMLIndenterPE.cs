using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.io;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Impl.Helpers;
using EventReceiver = Saxon.Hej.@event.Receiver;
using Whitespace = Saxon.Hej.value.Whitespace;

namespace Saxon.Eej.serialize
{
	public class XMLIndenterPE : XMLIndenter
	{
        public XMLIndenterPE(XMLEmitter next) : base(next)
        {
        }

        /// <summary>
        /// The default is 3 spaces, used when indent-spaces is absent or not an integer.
        /// </summary>
        int indentSpaces = 3;

        private ISet<NodeName> doubleSpacedElements;
        /// <summary>
        /// The default is 80. Unlike indentSpaces, an absent line-length on a later call keeps the
        /// previous value instead of resetting.
        /// </summary>
        int lineLength = 80;


        /**
         * Set output properties
         *
         * @param props the serialization properties
         */

        public override void setOutputProperties(Properties props)
		{
			// The base properties are applied first, then the Saxon-specific settings.
			base.setOutputProperties(props);
			String s = props.getProperty("{http://saxon.sf.net/}indent-spaces");
			if (s == null)
			{
				indentSpaces = 3;
			}
			else
			{
				try
				{
					indentSpaces = Utils.ParseInt(Whitespace.trim(s));
				}
				catch (FormatException)
				{
					indentSpaces = 3;
				}
			}
			s = props.getProperty("{http://saxon.sf.net/}line-length");
			if (s != null)
			{
				try
				{
					lineLength = Utils.ParseInt(Whitespace.trim(s));
				}
				catch (FormatException)
				{
					lineLength = 80;
				}
			}
			s = props.getProperty("{http://saxon.sf.net/}double-space");
			if (s != null)
			{
				// When double-space is present it replaces any earlier set, and each
				// whitespace-separated token is parsed as an EQName such as Q{uri}local.
				doubleSpacedElements = new HashSet<NodeName>(8);
				StringTokenizer st = new StringTokenizer(s, " \t\r\n");
				while (st.hasMoreTokens())
				{
					string clarkName = st.nextToken();
					doubleSpacedElements.Add(FingerprintedQName.fromEQName(clarkName));
				}

			}
		}

		/**
		 * Test whether a particular element is to be double-spaced
		 *
		 * @param name the element name
		 * @return true if the element is to be double-spaced
		 */

		protected internal override bool isDoubleSpaced(NodeName name)
		{
			// If double-space was never set, no element is double-spaced.
			return doubleSpacedElements != null && doubleSpacedElements.Contains(name);
		}

		/**
		 * Get the indentation level, if indentation of elements is in effect
		 *
		 * @return the number of spaces by which to indent, or 0 if indentation is not in effect
		 */

		protected internal override int getIndentation()
		{
			return indentSpaces;
		}

		/**
		 * Get the line length to be used when indentation is in effect
		 *
		 * @return the line length for pretty-printing
		 */

		protected internal override int getLineLength()
		{
			return lineLength;
		}

    }

}
