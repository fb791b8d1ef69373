/*
 * Maps the local name of an IXSL extension instruction to its implementing class, covering six
 * instructions from schedule-action to set-style.
 */
using System;
using Saxon.Eej.xsltextn;
using Saxon.Hej.expr.elab;

namespace Saxon.Eej.ee.extfn.js
{

    /// <summary>
    /// Factory class to generate new instances of IXSL extension instructions
    /// </summary>

    public class IXSLElementFactory : ExtensionElementFactory
    {

        public Type getExtensionClass(String localname) {
		    switch (localname) {

		        case "schedule-action":
			    return typeof(IXSLScheduleAction);

                case "set-attribute":
                    return typeof(IXSLSetAttribute);

                case "remove-attribute":
                    return typeof(IXSLRemoveAttribute);

                case "set-property":
                    return typeof(IXSLSetProperty);

                case "remove-property":
                    return typeof(IXSLRemoveProperty);

                case "set-style":
                    return typeof(IXSLSetStyle);

		    }

			// Any other local name gives null, meaning no extension class is known for it.
			return null;
        }
    }

}
