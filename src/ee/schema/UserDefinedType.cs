using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// The common part of the types defined in a user's schema, simple and complex: the type's
    /// name (an anonymous type has a name generated in the anonymous-type namespace, or none yet),
    /// a reference to its base type, how it is derived from it, which derivations it forbids
    /// (final), the complex types known to extend it, and for an anonymous type the element or
    /// attribute declaration that contains it.
    /// </summary>
    public abstract class UserDefinedType : SchemaStructure, SchemaType
    {
        /// <summary>The derivation methods, as used with getDerivationMethod and allowsDerivation.</summary>
        public const int RESTRICTION = SchemaType_Fields.DERIVATION_RESTRICTION;
        public const int LIST = SchemaType_Fields.DERIVATION_LIST;
        public const int UNION = SchemaType_Fields.DERIVATION_UNION;

        private StructuredQName typeName;
        private int fingerprint = -1;
        private TypeReference baseTypeReference;
        private int derivationMethod = 0;
        /// <summary>The derivations that this type forbids, as a set of SchemaType derivation bits.</summary>
        protected internal int finalProhibitions = 0;
        /// <summary>The complex types that are derived from this type by extension.</summary>
        protected internal IList<UserComplexType> extendedTypes;
        private StructuredQName containingDeclarationName;
        private bool containingDeclarationIsElementFlag;

        /// <summary>Set the name of the type together with its fingerprint in the name pool.</summary>
        public void setTypeName(StructuredQName name, int fingerprint)
        {
            typeName = name;
            this.fingerprint = fingerprint;
        }

        public StructuredQName getTypeName()
        {
            return typeName;
        }

        public virtual StructuredQName getStructuredQName()
        {
            return typeName;
        }

        /// <summary>
        /// The local name, or null for an anonymous type (whose generated name is not a name
        /// that the type can be found by).
        /// </summary>
        public string getName()
        {
            return isAnonymousType() ? null : typeName.getLocalPart();
        }

        public string getTargetNamespace()
        {
            return typeName == null ? "" : typeName.getURI();
        }

        public int getFingerprint()
        {
            return fingerprint;
        }

        public string getDisplayName()
        {
            return typeName == null ? "" : typeName.getDisplayName();
        }

        public virtual string getEQName()
        {
            return typeName == null ? "" : typeName.getEQName();
        }

        /// <summary>
        /// True if the type was not given a name in the schema: it has no name yet, or a name
        /// generated in the namespace reserved for anonymous types.
        /// </summary>
        public bool isAnonymousType()
        {
            return typeName == null || NamespaceConstant.ANON_TYPE.Equals(typeName.getURI()) ||
                   NamespaceConstant.ANONYMOUS.Equals(typeName.getURI());
        }

        /// <summary>
        /// A description of the type for messages: its name, or for an anonymous type the
        /// declaration that contains it.
        /// </summary>
        public virtual string getDescription()
        {
            if (!isAnonymousType())
            {
                return getDisplayName();
            }
            if (containingDeclarationName != null)
            {
                return "of " + (containingDeclarationIsElementFlag ? "element " : "attribute ") +
                       containingDeclarationName.getDisplayName();
            }
            return "(anonymous type)";
        }

        /// <summary>Record the element or attribute declaration that contains this anonymous type.</summary>
        public void setContainingDeclaration(StructuredQName name, bool isElement)
        {
            containingDeclarationName = name;
            containingDeclarationIsElementFlag = isElement;
        }

        public StructuredQName getContainingDeclarationName()
        {
            return containingDeclarationName;
        }

        public bool containingDeclarationIsElement()
        {
            return containingDeclarationIsElementFlag;
        }

        public NamePool getNamePool()
        {
            return getConfiguration().getNamePool();
        }

        public void setBaseTypeReference(TypeReference reference)
        {
            baseTypeReference = reference;
        }

        public TypeReference getBaseTypeReference()
        {
            return baseTypeReference;
        }

        /// <summary>The base type, or null if none is set; fails if the reference cannot be resolved.</summary>
        public SchemaType getBaseType()
        {
            return baseTypeReference == null ? null : (SchemaType)baseTypeReference.getTarget();
        }

        /// <summary>The fingerprint of the base type's name, or -1 if there is no base type.</summary>
        public int getBaseTypeFingerprint()
        {
            return baseTypeReference == null ? -1 : baseTypeReference.getTargetFingerprint();
        }

        /// <summary>Set the derivation method, one of the SchemaType derivation constants.</summary>
        public void setDerivationMethod(int method)
        {
            derivationMethod = method;
        }

        /// <summary>Set the derivation method by its name: restriction, extension, list or union.</summary>
        public void setDerivationMethodName(string method)
        {
            switch (method)
            {
                case "restriction":
                    derivationMethod = SchemaType_Fields.DERIVATION_RESTRICTION;
                    break;
                case "extension":
                    derivationMethod = SchemaType_Fields.DERIVATION_EXTENSION;
                    break;
                case "list":
                    derivationMethod = SchemaType_Fields.DERIVATION_LIST;
                    break;
                case "union":
                    derivationMethod = SchemaType_Fields.DERIVATION_UNION;
                    break;
                default:
                    throw new ArgumentException("Unknown derivation method " + method);
            }
        }

        public int getDerivationMethod()
        {
            return derivationMethod;
        }

        public void setFinalProhibitions(int finality)
        {
            finalProhibitions = finality;
        }

        public int getFinalProhibitions()
        {
            return finalProhibitions;
        }

        /// <summary>Whether a type may be derived from this one by the given method (not in final).</summary>
        public bool allowsDerivation(int derivation)
        {
            return (finalProhibitions & derivation) == 0;
        }

        /// <summary>The derivations blocked for substitution; a simple type blocks none.</summary>
        public virtual int getBlock()
        {
            return 0;
        }

        /// <summary>Replace the list of complex types derived by extension from this type.</summary>
        public void setExtendedTypes(IList<UserComplexType> types)
        {
            extendedTypes = types;
        }

        /// <summary>Record a complex type derived from this one by extension (once).</summary>
        public void registerExtensionType(UserComplexType type)
        {
            if (extendedTypes == null)
            {
                extendedTypes = new List<UserComplexType>(4);
            }
            if (!extendedTypes.Contains(type))
            {
                extendedTypes.Add(type);
            }
        }

        /// <summary>The complex types derived from this one by extension (an empty list if none).</summary>
        public IList<UserComplexType> getExtensionTypes()
        {
            return extendedTypes ?? new List<UserComplexType>();
        }

        public virtual bool isComplexType()
        {
            return this is ComplexType;
        }

        public virtual bool isSimpleType()
        {
            return false;
        }

        public virtual bool isAtomicType()
        {
            return false;
        }

        public virtual bool isIdType()
        {
            return false;
        }

        public virtual bool isIdRefType()
        {
            return false;
        }

        /// <summary>
        /// The same type: the same object, or a copy of the same definition (same name, same
        /// generated id and same redefinition level), as when a schema document is read twice.
        /// </summary>
        public bool isSameType(SchemaType other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other is UserDefinedType u && u.fingerprint == fingerprint && fingerprint != -1 &&
                   getGeneratedId() != null && getGeneratedId().Equals(u.getGeneratedId()) &&
                   getRedefinitionLevel() == u.getRedefinitionLevel();
        }

        /// <summary>
        /// Check that this type may be used where the base type is expected, given the blocked
        /// derivations; throws SchemaException if not. Complex types are checked by the rules of
        /// UserComplexType; simple types override this.
        /// </summary>
        public virtual void checkTypeDerivationIsOK(SchemaType @base, int block)
        {
            if (this is ComplexType ct)
            {
                UserComplexType.checkTypeDerivation(ct, @base, block);
            }
            else
            {
                throw new SchemaException("Type " + getDescription() + " is not validly derived from " + @base.getDescription());
            }
        }

        /// <summary>Check that the content a query or stylesheet expression would produce fits this type.</summary>
        public abstract void analyzeContentExpression(Expression expression, int kind);

        /// <summary>The typed value of a node annotated with this type.</summary>
        public abstract AtomicSequence atomize(NodeInfo node);

        /// <summary>
        /// Whether two system identifiers denote the same resource: both absent, equal strings, or
        /// absolute URIs that are equal once normalized (so "file:/a.xsd" and "file:///a.xsd" match).
        /// </summary>
        public static bool isSameURI(string uri1, string uri2)
        {
            if (uri1 == null || uri2 == null)
            {
                return uri1 == null && uri2 == null;
            }
            if (uri1.Equals(uri2))
            {
                return true;
            }
            if (Uri.TryCreate(uri1, UriKind.Absolute, out Uri u1) && Uri.TryCreate(uri2, UriKind.Absolute, out Uri u2))
            {
                return u1.AbsoluteUri.Equals(u2.AbsoluteUri);
            }
            return false;
        }

        public override string ToString()
        {
            return getDescription();
        }
    }
}
