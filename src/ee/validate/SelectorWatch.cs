using System.Collections.Generic;
using System.Text;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Watches the selector of an identity constraint (key, unique or keyref) during validation.
    /// The watch is registered with the <see cref="ConstraintChecker"/> when the element that
    /// declares the constraint starts, and is anchored at that element, so it sees the nodes of
    /// the constraint's scope and is closed when the scope ends. For each node that the selector
    /// selects, one watch per field is registered, anchored at the selected node; when the
    /// selected node ends, the typed values that the fields found form a row of key values, which
    /// is handed to <see cref="checkRow"/>. A field that finds more than one node, or a node
    /// without a simple typed value, is an error; a row with a field that found nothing is left
    /// out, and for a key this is an error too. The rows are kept in <see cref="table"/>: for a key
    /// or unique constraint a row already there is a duplicate; for a keyref the counter of each
    /// row records that it came from a referencing node (bit 0) and how many rows of the
    /// referenced key matched it (bits 16 to 31).
    /// </summary>
    public class SelectorWatch : PatternWatch
    {
        /// <summary>The constraint being checked.</summary>
        protected IdentityConstraint identityConstraint;

        /// <summary>The rows of key values found so far, each with its counter.</summary>
        protected readonly Dictionary<ValueEntry, int> table = new Dictionary<ValueEntry, int>();

        private readonly ConstraintChecker checker;

        /// <summary>The rows of the selected nodes that are open, innermost on top.</summary>
        private readonly Stack<Row> openRows = new Stack<Row>();

        private FailureReporter reporter;

        /// <summary>
        /// Creates a watch for the selector of an identity constraint.
        /// </summary>
        /// <param name="checker">the ConstraintChecker that is doing the validation</param>
        /// <param name="constraint">the key, unique or keyref constraint</param>
        public SelectorWatch(ConstraintChecker checker, IdentityConstraint constraint)
        {
            this.checker = checker;
            identityConstraint = constraint;
            setSelection(constraint.getSelector().getSelection());
            setPipelineConfiguration(checker.getPipelineConfiguration());
        }

        public IdentityConstraint getIdentityConstraint()
        {
            return identityConstraint;
        }

        /// <summary>
        /// A node selected by the selector starts: a watch for each field is registered, anchored
        /// at the node. The fields' values are gathered by those watches, so no subtree is needed
        /// here.
        /// </summary>
        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
        {
            IList<IdentityField> fields = identityConstraint.getFields();
            Row row = new Row(this, fields.Count, locationId.saveLocation());
            openRows.Push(row);
            for (int i = 0; i < fields.Count; i++)
            {
                FieldWatch fw = new FieldWatch(row, i, fields[i], node, getPipelineConfiguration());
                row.watches[i] = fw;
                checker.addWatch(fw, true);
            }
            return null;
        }

        /// <summary>
        /// The selected node ends: its field watches are dropped and the row of key values is
        /// checked, unless a field found nothing (an error for a key) or was in error.
        /// </summary>
        public override void endSelectedParentNode(Location locationId)
        {
            Row row = openRows.Pop();
            foreach (FieldWatch fw in row.watches)
            {
                checker.removeWatch(fw);
            }
            if (row.failed)
            {
                return;
            }
            IList<IdentityField> fields = identityConstraint.getFields();
            for (int i = 0; i < row.values.Length; i++)
            {
                if (row.counts[i] == 0)
                {
                    if (identityConstraint is Key)
                    {
                        ValidationFailure err = new ValidationFailure(
                            "The field " + Err.wrap(fields[i].getXPath()) + " of key " +
                            Err.wrap(identityConstraint.getName()) + " selects no value");
                        err.setConstraintReference(1, "cvc-identity-constraint", "4.2.1");
                        reportFailure(err, row.location);
                    }
                    return;
                }
            }
            checkRow(row.values, false, row.location);
        }

        /// <summary>
        /// Checks a row of key values and adds it to the table. For a key or unique constraint, a
        /// row equal to one already in the table is a duplicate. For a keyref, a row of its own
        /// (isTarget false) is marked as a reference, and a row of the referenced key (isTarget
        /// true) counts as a match for the reference with the same values.
        /// </summary>
        /// <param name="currentRow">the key values, one atomic sequence per field</param>
        /// <param name="isTarget">true if the row comes from the key that a keyref refers to</param>
        /// <param name="locationId">the location of the node that completed the row; may be null</param>
        protected internal virtual void checkRow(AtomicSequence[] currentRow, bool isTarget, Location locationId)
        {
            ValueEntry entry = new ValueEntry(currentRow);
            if (identityConstraint is KeyRef)
            {
                table.TryGetValue(entry, out int counter);
                if (isTarget)
                {
                    if (((counter >> 16) & 0xffff) < 0xffff)
                    {
                        counter += 0x10000;
                    }
                }
                else
                {
                    counter |= 1;
                }
                table[entry] = counter;
            }
            else if (table.ContainsKey(entry))
            {
                bool isKey = identityConstraint is Key;
                ValidationFailure err = new ValidationFailure(
                    "Duplicate value " + entry + " for " + (isKey ? "key " : "unique constraint ") +
                    Err.wrap(identityConstraint.getName()));
                err.setConstraintReference(1, "cvc-identity-constraint", isKey ? "4.2.2" : "4.1");
                reportFailure(err, locationId);
            }
            else
            {
                table[entry] = 1;
            }
        }

        /// <summary>
        /// Reports an identity-constraint failure, with the code for such failures in the host
        /// language.
        /// </summary>
        private void reportFailure(ValidationFailure err, Location locationId)
        {
            err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
            reportValidationError(err, locationId);
        }

        /// <summary>
        /// Reports a validation failure to the invalidity handler of the validation, counting it
        /// among the failures of the document so that the document is found invalid at its end.
        /// With no invalidity handler, the failure is thrown at once.
        /// </summary>
        /// <param name="err">the failure</param>
        /// <param name="locationId">where it was found; may be null</param>
        protected void reportValidationError(ValidationFailure err, Location locationId)
        {
            if (reporter == null)
            {
                reporter = new FailureReporter(getPipelineConfiguration());
                reporter.setValidationContext(checker.getValidationContext());
            }
            reporter.reportValidationError(err, locationId);
        }

        /// <summary>
        /// The key values gathered for one selected node: for each field, its value and the number
        /// of nodes it found.
        /// </summary>
        private sealed class Row
        {
            private readonly SelectorWatch owner;
            internal readonly AtomicSequence[] values;
            internal readonly int[] counts;
            internal readonly FieldWatch[] watches;
            internal readonly Location location;
            internal bool failed;

            internal Row(SelectorWatch owner, int fieldCount, Location location)
            {
                this.owner = owner;
                values = new AtomicSequence[fieldCount];
                counts = new int[fieldCount];
                watches = new FieldWatch[fieldCount];
                this.location = location;
            }

            /// <summary>A field has found a node: its typed value is the field's value.</summary>
            internal void addNode(int index, IdentityField field, NodeInfo node)
            {
                if (failed)
                {
                    return;
                }
                string constraintName = Err.wrap(owner.identityConstraint.getName());
                if (++counts[index] > 1)
                {
                    ValidationFailure err = new ValidationFailure(
                        "The field " + Err.wrap(field.getXPath()) + " of identity constraint " + constraintName +
                        " selects more than one node");
                    err.setConstraintReference(1, "cvc-identity-constraint", "3");
                    failed = true;
                    owner.reportFailure(err, location);
                    return;
                }
                try
                {
                    values[index] = node.atomize();
                }
                catch (XPathException e)
                {
                    ValidationFailure err = new ValidationFailure(
                        "The field " + Err.wrap(field.getXPath()) + " of identity constraint " + constraintName +
                        " selects a node that has no simple typed value: " + e.Message);
                    err.setConstraintReference(1, "cvc-identity-constraint", "3");
                    failed = true;
                    owner.reportFailure(err, location);
                }
            }
        }

        /// <summary>
        /// Watches one field of the constraint beneath one selected node. An attribute found by the
        /// field is taken as it comes; for an element, its text is gathered until it ends, and then
        /// it is atomized according to its type annotation.
        /// </summary>
        private sealed class FieldWatch : PatternWatch
        {
            private readonly Row row;
            private readonly int index;
            private readonly IdentityField field;
            private readonly Stack<(FleetingParentNode node, TextGatherer text)> openNodes =
                new Stack<(FleetingParentNode node, TextGatherer text)>();

            internal FieldWatch(Row row, int index, IdentityField field, NodeInfo anchor, PipelineConfiguration pipe)
            {
                this.row = row;
                this.index = index;
                this.field = field;
                setSelection(field.getSelection());
                setAnchorNode(anchor);
                setPipelineConfiguration(pipe);
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId)
            {
                TextGatherer text = new TextGatherer(getPipelineConfiguration());
                openNodes.Push((node, text));
                return text;
            }

            public override void endSelectedParentNode(Location locationId)
            {
                (FleetingParentNode node, TextGatherer text) = openNodes.Pop();
                node.setStringValue(StringView.of(text.getText()));
                row.addNode(index, field, node);
            }

            public override void processItem(Item item)
            {
                row.addNode(index, field, (NodeInfo)item);
            }
        }

        /// <summary>Gathers the text of an element's subtree: its string value.</summary>
        private sealed class TextGatherer : Sink
        {
            private readonly StringBuilder text = new StringBuilder();

            internal TextGatherer(PipelineConfiguration pipe) : base(pipe)
            {
            }

            public override void characters(UnicodeString chars, Location locationId, int properties)
            {
                text.Append(chars.ToString());
            }

            internal string getText()
            {
                return text.ToString();
            }
        }

        /// <summary>
        /// Reports failures the way the validating stages of the pipeline do, so that they are
        /// counted against the same validation context.
        /// </summary>
        private sealed class FailureReporter : ValidatingFilter
        {
            internal FailureReporter(PipelineConfiguration pipe) : base(new Sink(pipe))
            {
            }
        }
    }
}
