/*
 * Extends the package loader with builders for exported elements. They are registered in the
 * static PackageLoaderHE.eMap table, keyed by element name. Each builder reads one element's
 * attributes and its child expressions (by position or by role) and returns the matching
 * Expression. Some settings are applied after construction through setters. The stream builder
 * defers work to completion actions registered on the loader. makeFunction picks a streamable
 * function class from the flag letters.
 */
using Saxon.Eej.ee.optim;
using Saxon.Eej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using System.Text.RegularExpressions;
using Action = Saxon.Hej.om.Action;
using ComparisonExpression = Saxon.Hej.expr.ComparisonExpression;
using PackageLoaderHE = Saxon.Hej.trans.PackageLoaderHE;
using SchemaType = Saxon.Hej.type.SchemaType;
using SpaceStrippingRule = Saxon.Hej.om.SpaceStrippingRule;
using StreamInstr = Saxon.Eej.ee.stream.StreamInstr;
using StreamableUserFunction = Saxon.Eej.ee.stream.StreamableUserFunction;
using Validation = Saxon.Hej.lib.Validation;

namespace Saxon.Eej.ee.trans; 


public class PackageLoaderEE : PackageLoaderPE
{
    static PackageLoaderEE() {
        // The val attribute is decoded to a validation code. The bindings are attached after
        // construction through setCopyBindings rather than passed to the constructor.
        MapUtils.Put(PackageLoaderHE.eMap, "copyModify", (loader, element) => {
            int validation = Validation.getCode(element.getAttributeValue("", "val"));
            Expression bindings = loader.getExpressionWithRole(element, "bindings");
            Expression modify = loader.getExpressionWithRole(element, "modify");
            Expression ret = loader.getExpressionWithRole(element, "return");
            Saxon.Eej.ee.update.CopyModifyExpression cme = new Saxon.Eej.ee.update.CopyModifyExpression(modify, ret, validation);
            cme.setCopyBindings(bindings);
            return cme;
        });

        // The single child expression becomes the target of the delete.
        MapUtils.Put(PackageLoaderHE.eMap, "delete", (loader, element) => new Saxon.Eej.ee.update.DeleteExpression(loader.getFirstChildExpression(element)));

        // The op attribute is mapped to an operator code. The comp attribute describes the atomic
        // comparer, which is built by the loader and set on the comparison after construction.
        MapUtils.Put(PackageLoaderHE.eMap, "gcEE", (loader, element) => {
            int op = PackageLoaderHE.getOperator(element.getAttributeValue("", "op"));
            Expression e0 = loader.getFirstChildExpression(element);
            Expression e1 = loader.getSecondChildExpression(element);
            string comp = element.getAttributeValue("", "comp");
            AtomicComparer ac = loader.makeAtomicComparer(comp, element);
            Saxon.Eej.ee.optim.GeneralComparisonEE ge = new Saxon.Eej.ee.optim.GeneralComparisonEE(e0, op, e1);
            ge.setAtomicComparer(ac);
            return ge;
        });

        MapUtils.Put(PackageLoaderHE.eMap, "indexedFilter", (loader, element) => {
            Expression baseExp = loader.getFirstChildExpression(element);
            Expression comparand = loader.getSecondChildExpression(element);
            string use = element.getAttributeValue("", "use");
            // The casts require the first child to be a variable reference and the second a
            // comparison expression. A use value of exactly "left" sets the flag; any other value,
            // or no attribute, clears it.
            return new Saxon.Eej.ee.optim.IndexedFilterExpression((VariableReference)baseExp, (Saxon.Hej.expr.ComparisonExpression)comparand, "left".Equals(use));
        });

        MapUtils.Put(PackageLoaderHE.eMap, "indexedFilter2", (loader, element) => {
            Expression baseExp = loader.getExpressionWithRole(element, "base");
            Expression use = loader.getExpressionWithRole(element, "use");
            Expression search = loader.getExpressionWithRole(element, "search");
            string comp = element.getAttributeValue("", "comp");
            AtomicComparer getter = loader.makeAtomicComparer(comp, element);
            string flags = element.getAttributeValue("", "flags");
            // The letter u anywhere in flags marks the filter as having a required type; a missing
            // flags attribute counts as false.
            bool hasRequiredType = flags != null && flags.Contains("u");
            return new IndexedFilterExpression(baseExp, use, search, getter, hasRequiredType);
        });

        MapUtils.Put(PackageLoaderHE.eMap, "indexedLookup", (loader, element) => {
            // This element always fails the load with an error asking for the stylesheet to be
            // recompiled.
            throw new Saxon.Hej.trans.XPathException("indexedLookup expression is no longer supported: please recompile stylesheet");
        });

        MapUtils.Put(PackageLoaderHE.eMap, "insert", (loader, element) => {
            int copyForUpdate = loader.getIntegerAttribute(element, "constructionMode");
            int position = Saxon.Eej.ee.xtupdate.SaxonInsert.interpretPosition(element.getAttributeValue("", "position"));
            string flags = element.getAttributeValue("", "flags");
            Expression source = loader.getFirstChildExpression(element);
            Expression target = loader.getSecondChildExpression(element);
            // The letters i and p in flags set the two boolean options.
            return new Saxon.Eej.ee.update.InsertExpression(source, target, position, copyForUpdate, flags.Contains("i"), flags.Contains("p"));
        });

        MapUtils.Put(PackageLoaderHE.eMap, "rename", (loader, element) => {
            Expression target = loader.getFirstChildExpression(element);
            Expression newName = loader.getSecondChildExpression(element);
            string flags = element.getAttributeValue("", "flags");
            // The two null arguments are passed as they stand. Only the i flag is read, and a
            // missing flags attribute gives false.
            return new Saxon.Eej.ee.update.RenameExpression(target, newName, null, null, flags != null && flags.Contains("i"));
        });

        MapUtils.Put(Saxon.Hej.trans.PackageLoaderHE.eMap, "replaceNodes", (loader, element) => {
            // Here constructionMode is decoded through Validation.getCode.
            int copyForUpdate = Validation.getCode(element.getAttributeValue("", "constructionMode"));
            Expression target = loader.getFirstChildExpression(element);
            Expression replacement = loader.getSecondChildExpression(element);
            string flags = element.getAttributeValue("", "flags");
            return new Saxon.Eej.ee.update.ReplaceNodeExpression(target, replacement, copyForUpdate, flags != null && flags.Contains("i"));
        });

        MapUtils.Put(PackageLoaderHE.eMap, "replaceValue", (loader, element) => {
            Expression target = loader.getFirstChildExpression(element);
            Expression select = loader.getSecondChildExpression(element);
            // The first child is the node to change, and the second supplies the new value.
            return new Saxon.Eej.ee.update.ReplaceValueExpression(target, select);
        });

        MapUtils.Put(PackageLoaderHE.eMap, "stream", (loader, element) => {
            // The license check comes first, before any attribute is read.
            loader.needsEELicense("streaming");
            int validation = loader.getIntegerAttribute(element, "validation");
            // A validation value of int.MinValue falls back to STRIP.
            int vmode = validation == int.MinValue ? Validation.STRIP : validation;
            SchemaType schemaType = null;
            StructuredQName typeName = loader.getQNameAttribute(element, "schemaType");
            if (typeName != null) {
                schemaType = loader.getConfiguration().getSchemaType(typeName);
                // A schemaType attribute forces BY_TYPE validation, overriding any validation
                // attribute.
                vmode = Validation.BY_TYPE;
            }
            ParseOptions options = new ParseOptions(loader.getConfiguration().getParseOptions());
            options.setSchemaValidationMode(vmode);
            options.setTopLevelType(schemaType);
            string flags = element.getAttributeValue("", "flags");
            if (flags != null && flags.Contains("s")) {
                // With the s flag, the space-stripping rule is read from the top-level package
                // inside a completion action, not while this element is read.
                loader.addCompletionAction(() => options.setSpaceStrippingRule(loader.getTopLevelPackage().getSpaceStrippingRule()));
            }
            Expression content = loader.getExpressionWithRole(element, "body");
            Expression href = loader.getExpressionWithRole(element, "href");
            StreamInstr streamInstr = new StreamInstr(href, content, options);
            string accumulators = element.getAttributeValue("", "accum");
            PackageLoaderHE.processAccumulatorList(loader, streamInstr, accumulators);
            // The instruction is wrapped in a one-member Block. This gives the completion action a
            // fixed node to replace once prepareForStreaming has produced its result.
            Block block = new Block(new Expression[] { streamInstr });
            loader.addCompletionAction(() => {
                Expression s2 = streamInstr.prepareForStreaming(loader.getPackStack().Peek());
                Expression parent = block.getParentExpression();
                // If the block already has a parent, the parent's operand that holds the block is
                // pointed at the prepared expression. If no such operand is found, nothing
                // changes.
                if (parent != null) {
                    Operand o = ExpressionTool.findOperand(parent, block);
                    if (o != null) {
                        o.setChildExpression(s2);
                    }
                } else if(s2 != streamInstr) {
                    // When there is no parent, the block stays and only its single child is
                    // swapped, and only if preparation returned a different expression.
                    block.getOperanda()[0].setChildExpression(s2);
                }
            });
            return block;
        });

        MapUtils.Put(PackageLoaderHE.eMap, "switch", (loader, element) => {
            Saxon.Eej.ee.optim.SwitchExpression.SwitchCaseInfo info = new SwitchExpression.SwitchCaseInfo();
            info.collation = loader.getConfiguration().getCollation(element.getAttributeValue("", "coll"));
            info.commonlhs = loader.getExpressionWithRole(element, "value");
            info.defaultAction = loader.getExpressionWithRole(element, "default");
            // Each child element named case supplies a literal value and an action. Adding them
            // together keeps the values and actions lists aligned by index.
            foreach (NodeInfo caseElement in element.children(NodeSelector.of(n => n.getLocalPart().Equals("case")))) {
                // The casts require the first child of a case to be a Literal holding an atomic
                // value.
                AtomicValue av = (AtomicValue)((Literal)loader.getFirstChildExpression(caseElement)).getGroundedValue();
                info.values.Add(av);
                info.actions.Add(loader.getSecondChildExpression(caseElement));
            }
            // makeIndex runs only after every case has been added.
            info.makeIndex();
            return new SwitchExpression(info);
        });
    }



    public PackageLoaderEE(Saxon.Eej.config.EnterpriseConfiguration config) : base(config) {}

    protected internal override UserFunction makeFunction(string flags)
    {
        // Any of the letters A, I, F, S, D or C in flags selects a streamable function. For
        // example, flags "pA" gives StreamableUserFunction, while "p" goes to the base
        // implementation.
        if (Regex.IsMatch(flags, ".*[AIFSDC].*")) {
            return new StreamableUserFunction();
        } else {
            return base.makeFunction(flags);
        }
    }
}
