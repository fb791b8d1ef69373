/*
 * Writes a diagnostic dump of one dynamic context to a logger. It shows the focus, with the
 * context item as a node path or as a depiction, plus its position. It also lists any non-empty
 * local and tunnel parameter sets and the values held in the current stack frame's variable slots.
 * A helper lists each parameter set after trying to materialize its values. Any exception raised
 * while dumping is caught and written to standard error rather than thrown to the caller.
 */
using System;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;

namespace Saxon.Eej.ee.config;

public class SlotManagerEE : SlotManager {
    public override void showStackFrame(XPathContext context, Logger logger) {
        try {
            // A null context produces no output at all.
            if (context != null) {
                if (context.getContextItem() == null) {
                    logger.info("     Focus: absent");
                } else {
                    logger.info("     Focus");
                    string path;

                    // Nodes are shown by their path within their tree; any other kind of item goes
                    // through Err.depict instead.
                    if (context.getContextItem() is NodeInfo) {
                        path = Navigator.getPath((NodeInfo)context.getContextItem());
                    } else {
                        path = Err.depict(context.getContextItem()).ToString();
                    }
                    logger.info("        Context item: " + path);
                    logger.info("        Context position: " + context.getCurrentIterator().position());
                }

                ParameterSet localParams = context.getLocalParameters();
                // A parameter set that is null or empty is skipped entirely, heading included.
                if (localParams != null && localParams.size() > 0) {
                    logger.info("     Local parameters");
                    showParameterSet(context.getLocalParameters(), logger);
                }
                ParameterSet tunnelParams = context.getTunnelParameters();
                if (tunnelParams != null && tunnelParams.size() > 0) {
                    logger.info("     Tunnel parameters");
                    showParameterSet(context.getTunnelParameters(), logger);
                }
                StackFrame stackFrame = context.getStackFrame();
                SlotManager map = stackFrame.getStackFrameMap();
                Sequence[] vars = stackFrame.getStackFrameValues();
                if (map.getNumberOfVariables() > 0) {
                    logger.info("     Local variables");
                    // allNull becomes true as soon as one slot holds a value, so the message below
                    // is logged only when every slot in the frame is null.
                    bool allNull = false;
                    for (int i = 0; i < map.getNumberOfVariables(); i++) {
                        // Null slots are skipped silently; the same index i selects both the value
                        // in vars and its declared name in the variable map.
                        if (vars[i] != null) {
                            logger.info("        $" +
                                    map.getVariableMap()[i].getDisplayName() +
                                    " = " + Err.depictSequence(vars[i]));
                            allNull = true;
                        }
                    }
                    if (!allNull) {
                        logger.info("        (All variables are null)");
                    }
                }
            }

        } catch (Exception e) {
            Console.Error.WriteLine(e);
        }
    }

    private void showParameterSet(ParameterSet p, Logger logger) {
        ParameterSet params2;
        try {
            // A second ParameterSet is built from p and its values are materialized for display;
            // if that throws an XPathException, p itself is listed with its values as they stand.
            params2 = new ParameterSet(p, 0);
            params2.materializeValues();
        } catch (XPathException) {
            params2 = p;
        }
        for (int i = 0; i < params2.size(); i++) {
            logger.info("        $" + params2.getParameterNames()[i].getDisplayName()
                                     + " = " + Err.depictSequence(params2.getValue(i)));
        }
    }
}
