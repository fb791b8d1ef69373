// Plain stand-in for the core engine's ValidationFailure: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>
    /// The failure of a validation or conversion: a message, an error code, the schema constraint
    /// violated, the location and the offending node. Returned rather than thrown; makeException() throws it.
    /// </summary>
    public class ValidationFailure : Invalidity, ConversionResult, Location
    {
        private readonly string message;
        private StructuredQName errorCode;
        private int schemaPart = -1;
        private string constraintName;
        private string clause;
        private SchemaType schemaType;
        private string systemId;
        private string publicId;
        private int lineNumber = -1;
        private int columnNumber = -1;
        private AbsolutePath path;
        private AbsolutePath contextPath;
        private NodeInfo invalidNode;
        private readonly List<NodeInfo> offendingNodes = new List<NodeInfo>();

        public ValidationFailure(string message)
        {
            this.message = message;
        }

        public ValidationFailure(string message, string errorCode) : this(message)
        {
            setErrorCode(errorCode);
        }

        public string getMessage() => message;

        public void setErrorCode(string code)
        {
            errorCode = code == null ? null : new StructuredQName("err", NamespaceConstant.ERR, code);
        }

        public void setErrorCodeQName(StructuredQName code) => errorCode = code;
        public StructuredQName getErrorCodeQName() => errorCode;
        public string getErrorCode() => errorCode?.getLocalPart();

        /// <summary>Records the schema rule violated: the part of the specification (1 or 2), constraint name and clause.</summary>
        public void setConstraintReference(int schemaPart, string constraintName, string clause)
        {
            this.schemaPart = schemaPart;
            this.constraintName = constraintName;
            this.clause = clause;
        }

        public int getSchemaPart() => schemaPart;
        public string getConstraintName() => constraintName;
        public string getConstraintClauseNumber() => clause;

        /// <summary>The constraint as "name.clause" (e.g. "cvc-complex-type.2.4"), or null.</summary>
        public string getConstraintReference()
        {
            return constraintName == null ? null : constraintName + (clause == null ? "" : "." + clause);
        }

        public void setSchemaType(SchemaType type) => schemaType = type;

        public void setPath(AbsolutePath path) => this.path = path;
        public AbsolutePath getPath() => path;
        public AbsolutePath getContextPath() => contextPath;

        public void setInvalidNode(NodeInfo node) => invalidNode = node;
        public NodeInfo getInvalidNode() => invalidNode;
        public IList<NodeInfo> getOffendingNodes() => offendingNodes;

        /// <summary>Takes the system id, public id, line and column of the given location.</summary>
        public void setSourceLocator(Location locator)
        {
            if (locator != null)
            {
                systemId = locator.getSystemId();
                publicId = locator.getPublicId();
                lineNumber = locator.getLineNumber();
                columnNumber = locator.getColumnNumber();
            }
        }

        public void setLocator(Location locator) => setSourceLocator(locator);

        public string getSystemId() => systemId;
        public string getPublicId() => publicId;
        public int getLineNumber() => lineNumber;
        public int getColumnNumber() => columnNumber;
        public Location saveLocation() => this;

        /// <summary>The location of the failure, or null if none is known.</summary>
        public Location getLocator() => systemId == null && lineNumber == -1 ? null : this;

        /// <summary>The failure as an exception to throw.</summary>
        public ValidationException makeException()
        {
            return new ValidationException(this);
        }

        /// <summary>A failure is not a value: asking for one throws the failure.</summary>
        public AtomicValue asAtomic()
        {
            throw makeException();
        }

        public override string ToString()
        {
            return "ValidationFailure: " + message;
        }
    }
}
