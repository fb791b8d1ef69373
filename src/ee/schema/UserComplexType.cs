using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.z;
using Saxon.Hej.value;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.lib;
using Saxon.Eej.config;
using Saxon.Eej.ee.stream;
using Saxon.Impl.Helpers;
using Saxon.Ejavax.xml.transform;
using Function = Saxon.Hej.om.Function;
namespace Saxon.Eej.ee.schema {

///
/// Run-time representation of a complex type, as defined in the schema. This may correspond
/// to an anonymous type defined within another type definition, or to a named type defined
/// in the schema.
///
public class UserComplexType : UserDefinedType, ComplexType, SerializableSchemaComponent
{

  /*@NotNull*/
  protected AttributeGroupDecl attributes; // empty, never null              // The set of declared attributes

  /*@Nullable*/
  protected AttributeGroupDecl extendedAttributes; // The combined attribute set including those inherited from the base type

  protected bool _abstract;
  protected bool allContent;                    // true if the content model is effectively xs:all
  protected bool restricted;                    // true if the content part of this type is a restriction of the
                           // content part of its base type. (This doesn't change the
                           // derivation method: a restriction of xs:anyType to an empty
                           // content model is still an extension.)
  /*@Nullable*/
  protected Particle particle;      // The content model. Null for simple or empty content.

  /*@Nullable*/
  protected Particle extendedParticle;    // The content model including that inherited from the parent type
  
  protected int block;                          // Value of the "block" attribute on the complexType definition

  protected ComplexVariety variety;           // Values are EMPTY, ELEMENT_ONLY, SIMPLE, MIXED

  private bool debug = false;

  /*@Nullable*/
  protected TypeReference simpleContentTypeRef;     // For complex types with simple content. This is a type
  // label in its simplest form: either a built in type, or
  // the name/location of a user-defined type to be resolved later

  private int xsdVersion = 10;
  // The version of XSD (10 or 11) currently in use

  /*@Nullable*/
  private FiniteStateMachine machine;             // A finite state machine adapted to validating instances
  // of this type. Constructed on demand.

  private bool compiled = false;                // true once the finite state machine has been constructed

  protected System.Collections.Generic.ISet<Assertion> assertions = null;

  protected Wildcard openContentWildcard = null;

  protected OpenContentVariety openContentMode = OpenContentVariety.ABSENT;

  protected bool openContentAppliesToEmpty = false;

  /*@NotNull*/
  /*@Nullable*/
  protected System.Collections.Generic.IDictionary<StructuredQName, SchemaType> contextDeterminedTypesForElements = null;
  /*@NotNull*/
  /*@Nullable*/
  protected System.Collections.Generic.IDictionary<StructuredQName, SimpleType> contextDeterminedTypesForAttributes = null;

  /// 
  /// Create a complex type
  /// 
  /// the configuration
  /// the location of the element representing the complex type in the XSD document
  /// 
  public UserComplexType(/*@NotNull*/ EnterpriseConfiguration config, /*@Nullable*/ SourceLocator locator) : base() {
    setConfiguration(config);
    setLocator(locator);
    attributes = new AttributeGroupDecl(config);
    attributes.setLocator(locator);
    machine = new FiniteStateMachine(this, false);
  }

  /// 
  /// Get the variety of this complex type
  /// 
  /// one of EMPTY, SIMPLE, MIXED, or ELEMENT_ONLY
  /*@NotNull*/
  public ComplexVariety getVariety() {
    return variety;
  }

  /// 
  /// Get the type name as an EQName, that is Q{uri}local
  /// 
  /// The type name in the form Q{uri}local
  /// If this is an anonymous type, returns an internally-generated type name
  /// 
  /*@NotNull*/
  public override string getEQName() {
    return "Q{" + getTargetNamespace() + '}' + getName();
  }

  /// 
  /// Say whether debugging output (explaining how the content model was constructed) should be produced
  /// 
  /// true if debugging output is to be emitted
  public void setSaxonDebug(bool debug) {
    this.debug = debug;
  }

  /// 
  /// Get the language version (10 or 11) being used to process this schema
  /// 
  /// the XML Schema language version
  public int getLanguageVersion() {
    return xsdVersion;
  }

  /// 
  /// Set the finite state machine that validates instances of this type
  /// 
  /// the finite state machine
  public void setFiniteStateMachine(FiniteStateMachine machine) {
    this.machine = machine;
  }

  /// 
  /// Add an attribute declaration to the list of permitted attributes
  /// 
  /// the attribute to be added
  /// 
  public void addAttributeUse(/*@NotNull*/ AttributeUse use) {
    attributes.addAttributeUse(use);
  }

  /// 
  /// Initalize the total attribute group (possibly empty)
  /// 
  public void setEmptyCombinedAttributeGroup() {
    extendedAttributes = new AttributeGroupDecl(getConfiguration());
  }


  /// 
  /// Add an attribute declaration to the list of permitted attributes
  /// 
  /// the attribute to be added
  /// 
  public void addNonInheritedAttributeUse(/*@NotNull*/ AttributeUse use) {
    attributes.addAttributeUse(use);
    extendedAttributes.addAttributeUse(use);
  }

  /// 
  /// Add an attribute group reference
  /// 
  /// the reference to an attribute group
  /// 
  public void addAttributeGroupReference(/*@NotNull*/ AttributeGroupReference attrGroupRef) {
    attributes.addAttributeGroupReference(attrGroupRef);
  }

  /// 
  /// Get the attribute group
  /// 
  /// the local attributes, not including those inherited by restriction or extension
  public AttributeGroupDecl getAttributeGroup() {
    return attributes;
  }

  /// 
  /// Get the combined attribute group
  /// 
  /// the set of XML attributes defined for the type, including any inherited from the base type
  /*@NotNull*/
  public AttributeGroupDecl getCombinedAttributeGroup() {
    if (extendedAttributes == null) {
      throw new IllegalStateException("Extended attribute group for complex type " + getDescription() + " has not been computed");
    }
    return extendedAttributes;
  }

  /// 
  /// Compute the combined attribute group
  /// 
  /// /*@Nullable*/ the schema compiler, used for error reporting; null when called from elaborate
  /// true if successful, false if errors were found
  /// 
  private bool makeCombinedAttributeGroup(/*@Nullable*/ SchemaCompiler compiler) {
        
    

    
    // The combined group is computed once and cached; every later call returns true at once, even
    // if the first call reported errors.
    if (extendedAttributes != null) {return true;}

    // Only derivation by extension and by restriction are distinguished here. Any method other
    // than extension takes the restriction branch.
    if (getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION) {
      // we don't need to add up the attribute sets for derivation by restriction because it is mandatory to
      // repeat all inherited attributes in the XSD. So we only need to do this for derivation by extension.

      // First process the compoent attributes
      if (
	  compiler != null && !attributes.validate(compiler)
	  ) {
	       return false;
      }

      
      SchemaType baseType = getBaseType();
      // When the base is a simple type, nothing is inherited, so the combined group is the same
      // object as the local group. Uses added to either one later show up in both.
      if (baseType.isSimpleType()) {
	extendedAttributes = attributes;
	return true;
      } else if (baseType is UserComplexType) {
	// The base type's combined group must exist before it is read below. getCombinedAttributeGroup
	// throws if it has not been computed.
	if (!((UserComplexType)baseType).makeCombinedAttributeGroup(compiler)) {
	  return false;
	}
	extendedAttributes = new AttributeGroupDecl(getConfiguration());
	extendedAttributes.setLocator(this);

	
	// copy the attributes of the extended type to the extending type
	foreach (AttributeUse use in getAttributeGroup().getAttributeUses() ) {
	  extendedAttributes.addAttributeUse(use);
	}
	// copy the attributes of the extended element, except where overridden in the extending type

	  
	AttributeGroupDecl baseAttributes = ((UserComplexType)baseType).getCombinedAttributeGroup();
	foreach (AttributeUse use in baseAttributes.getAttributeUses() ) {
	  extendedAttributes.addAttributeUse(use);
	}
	// combine the attribute wildcard of the extending type with that of the extended type
	AttributeWildcard baseWildcard = baseAttributes.getAttributeWildcard(compiler);
	AttributeWildcard localWildcard = attributes.getAttributeWildcard(compiler);
	if (baseWildcard != null) {
	  if (localWildcard != null) {
	    // Both types have a wildcard, so the combined type accepts any attribute that either one
	    // accepts.
	    Wildcard w = Wildcard.makeUnion(localWildcard.getWildcard(), baseWildcard.getWildcard(), getNamePool());
	    // Attribute wildcard union when Wildcard is inexpressible as a pattern
	    AttributeWildcard union = w.isInexpressible() ? localWildcard : new AttributeWildcard(w);
	    extendedAttributes.setAnyAttribute(union);
	  } else {
	    extendedAttributes.setAnyAttribute(baseWildcard);
	  }
	} else {
	  // This may set null when neither type has a wildcard.
	  extendedAttributes.setAnyAttribute(localWildcard);
	}

      } else {
	// A complex base that is not a UserComplexType, such as xs:anyType, contributes nothing. The
	// local group is shared, as in the simple-type case.
	extendedAttributes = attributes;
      }
      return true;

    } else {
      // derivation is by restriction, but restriction can add back previously-prohibited attributes

      // First process the component attributes

      if (
	  compiler != null && !attributes.validate(compiler)
	  ) {
	return false;
      }

      SchemaType baseType = getBaseType();

      // Restriction builds a fresh group. A restriction may add back an attribute the base type
      // prohibited, so the base's uses cannot be copied over unchanged.
      extendedAttributes = new AttributeGroupDecl(getConfiguration());
      extendedAttributes.setLocator(this);
      // The construction of the attribute map keeps the previously defined prohibitions.
      IntHashMap<AttributeUse> uses = new IntHashMap<AttributeUse>(20);
      if (baseType is UserComplexType) {
	((UserComplexType)baseType).makeCombinedAttributeGroup(compiler);	
	foreach (AttributeUse use in ((UserComplexType)baseType).getCombinedAttributeGroup().getAttributeUses() ) {
	  if (!use.isProhibited()) {
	    uses.put(use.getAttributeDeclaration().getFingerprint(), use);
	  }
	}
	foreach (AttributeUse use in getAttributeGroup().getAttributeUses() ) {
	  int fingerprint = use.getAttributeDeclaration().getFingerprint();
	  // A local use replaces the inherited use of the same name. A local prohibited use deletes
	  // it, so the name is absent from the combined group rather than listed as prohibited.
	  if (uses.get(fingerprint)!=null) {
	    // extend this type overrides previous USE definition
	    if (use.isProhibited()) {
	      uses.remove(fingerprint); // Definead prohibited, previous definition is removed
	    } else {
	      uses.put(fingerprint, use);
	    }
	  } else {
	    // A name the base does not have (or had prohibited) is added as given, even if it is
	    // itself prohibited.
	    uses.put(fingerprint, use);
	  }
	}
	System.Collections.Generic.IEnumerator<AttributeUse> useIter = uses.valueIterator();
	while (useIter.MoveNext()) {
	  extendedAttributes.addAttributeUse(useIter.Current);
	}

	// Only the local wildcard is carried into a restriction; the base type's wildcard is not
	// inherited. If there is no local wildcard, the combined group keeps none.
	AttributeWildcard localWildcard = getAttributeGroup().getAttributeWildcard(compiler);
	if (localWildcard != null) {
	  extendedAttributes.setAnyAttribute(localWildcard);
	}
      } else {
	// A non-user base (for example xs:anyType) has no attribute uses to inherit, so the local
	// group object is shared.
	extendedAttributes = attributes;
      }
      return true;
      
    } 
  }

  

  /// 
  /// Get the block attribute value, which blocks use of this type for element
  /// definitions and for xsi:type attributes
  /// 
  /// the value of the attribute "block"
  public override int getBlock() {
    return block;
  }

  /// 
  /// Determine if the complexType is abstract
  /// 
  /// true if abstract="true" is specified
  public bool isAbstract() {
    return _abstract;
  }

  /// 
  /// Determine if this type has complex content
  /// 
  /// true if the type has element-only content or mixed content
  public bool isComplexContent() {
    // EMPTY counts as complex content here: only SIMPLE returns false.
    return !(variety == ComplexVariety.SIMPLE);
  }

  /// 
  /// Determine if this type has simple content
  /// 
  /// true if the element has a simple type as its content.
  public bool isSimpleContent() {
    return variety == ComplexVariety.SIMPLE;
  }

  /// 
  /// Determine if this content model is effectively <xs:all>, that is, it is either the
  /// all compositor itself, or it is a complex type derived by extension from the all
  /// compositor by adding attribute declarations
  /// 
  /// true if the complex type is defined with <xs:all>
  public bool isAllContent() {
    return allContent;
  }

  /// 
  /// Determine if this content model is effectively <xs:all> (as opposed to <xs:sequence>
  /// or <xs:choice>), that is, it is either the xs:all compositor itself, or it is a complex type derived
  /// by extension from the all compositor by adding content-free attribute declarations
  /// 
  /// true if the complex type is defined with <xs:all>
  
  public bool computeIsAllContent() {
    // Each branch assigns the field as well as returning the value, so this call also refreshes
    // the cached result read by isAllContent.
    if (isSimpleContent()) {
      return false;
    }
    if (particle is ModelGroupParticle && ((ModelGroupParticle)particle).getGroup().containsAll(true)) {
      return allContent = true;
    }  
    // An extension that adds no particle of its own inherits the all-content status of its base.
    if (particle == null && getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION) {
	SchemaType baseType = getBaseType();
	if (baseType is ComplexType && ((ComplexType)baseType).isAllContent()) {
	  return allContent = true;
	} else {
	  return allContent = false;
	}
    }
    return allContent = false;
  }

  /// 
  /// Locate the xs:all compositor that "lies behind" this type. Returns null if this is not an
  /// "All content" type.
  /// 
  /*@Nullable*/ public ModelGroupParticle getAllCompositor() {
    // The walk uses the extended particle, so it only gives a result after makeExtendedParticle
    // has run.
    if (extendedParticle is ModelGroupParticle) {
      ModelGroup mg = ((ModelGroupParticle)extendedParticle).getGroup();
      if (mg is AllModelGroup) {
	return (ModelGroupParticle) extendedParticle;
      } else if (mg.containsAll(true)) {
	ModelGroupParticle @fixed = (ModelGroupParticle) extendedParticle;
	// When xs:all is nested inside a wrapper group, each step follows only the first particle of
	// the current group down to the xs:all group. Empty groups, non-group particles and a group
	// that contains itself each stop the walk with an exception.
	do {
	  Particle p;
	  System.Collections.Generic.IEnumerator<Particle> particles = mg.getParticles().GetEnumerator();
	  if (particles.MoveNext()) {
	    p = particles.Current; 
	  } else {
	    throw new IllegalStateException("Empty group");
	  }
	  if (p is ModelGroupParticle) {
	    // A particle that is its own first child would loop forever; this check breaks that cycle.
	    if (p == @fixed) {
	      throw new IllegalStateException("Circular group");
	    }
	    @fixed = (ModelGroupParticle)p;
	    mg = @fixed.getGroup();
	  } else {
	    throw new IllegalStateException("Failure finding xs:all model group");
	  }	  
	} while (!(mg is AllModelGroup));
	return @fixed;
      } else {
	return null;
      }
    } else if (extendedParticle == null && getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION) {
	SchemaType baseType = getBaseType();
	if (baseType is ComplexType && ((ComplexType)baseType).isAllContent()) {
	  return ((UserComplexType)baseType).getAllCompositor();
	}
	return null;
    } else {
      return null;
    }
  }

  /// 
  /// Set the simple content type of this type
  /// 
  /// reference to the simple content type
  /// 
  public void setSimpleContentTypeReference(/*@NotNull*/ TypeReference @ref) {
    simpleContentTypeRef = @ref;
  }

  /// 
  /// Get the reference to the simple content type of this type (which may be unresolved). Note, this
  /// will simply get the local definition of the simple content type; to find the simple content type
  /// that applies to this type, allowing for restrictions and extensions of complex types, call the
  /// method getSimpleContentType()
  ///  
  /// /*@Nullable*/ if this is not a simple-content complex type
  public TypeReference getSimpleContentTypeReference() {
    // The reference is filled in lazily from the base type and then cached in the field. It stays
    // null for types that do not have simple content.
    if (simpleContentTypeRef == null && isSimpleContent()) {      // only after validation
      SchemaType @base = getBaseType();
      if (@base.isSimpleType()) {
	// A simple base type is itself the simple content type.
	simpleContentTypeRef = getBaseTypeReference();
      } else if (@base is UserComplexType) {
	simpleContentTypeRef = ((UserComplexType)@base).getSimpleContentTypeReference();
      }
    }
    return simpleContentTypeRef;
  }

  /// 
  /// Get the simple content type of this complex type.
  /// 
  /// /*@Nullable*/ if this complex type has element-only or empty content
  public  SimpleType getSimpleContentType() {
    TypeReference @ref = getSimpleContentTypeReference();
    if (@ref == null) {
      return null;
    } else {
      SimpleType t = (SimpleType) @ref.getTarget();
      // A schema-document definition is replaced by its working type, so callers always get the
      // run-time simple type.
      if (t is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition) {
	return ((Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)t).getWorkingType();
      } else {
	return t;
      }
    }
  }

  /// 
  /// Ask whether this complex type is a restriction of its base type. This method
  /// applies after validation only. It returns true not only in the case of a complexType
  /// that explicitly specifies a restriction element as the derivation method, but also
  /// in the case of a complexType having an anyType as its declared base type, with no
  /// specification of the structure of the base type: this is treated as a restriction
  /// of the xs:anyType, regardless of which element was used to specify the derivation.
  /// 
  /// true if the type is defined by restriction
  public bool isRestricted() {
    return restricted;
  }

  /// 
  /// Ask whether this complex type has empty content. This will be the case if
  /// the type is derived from xs:anyType by restriction, specifying an empty content
  /// model, or if the type is derived from a type with empty content by restriction or
  /// derived by extension from xs:anyType. This method applies after validation only.
  /// 
  /// true if the type has an empty content model
  /// 
  public bool isEmptyContent() {
    return variety == ComplexVariety.EMPTY;
  }

  /// 
  /// Ask whether this complex type has mixed content
  /// 
  /// true if the type allows both element and character children
  public bool isMixedContent() {
    return variety == ComplexVariety.MIXED;
  }
  public override bool isSimpleType() {
    return false;
  }
  public override bool isAtomicType() {
    return false;
  }

  /// 
  /// Ask whether this is an ID type
  /// 
  /// true if this type is an ID type
  public override bool isIdType() {
    // With simple content the simple content type must resolve. A null from getSimpleContentType
    // would throw here.
    return isSimpleContent() && getSimpleContentType().isIdType();
  }

  /// 
  /// Ask whether this is an IDREFS type (a list which contains IDREF as its item type)
  /// 
  /// true if this type is an IDREFS type
  public override bool isIdRefType() {
    return isSimpleContent() && getSimpleContentType().isIdRefType();
  }

  /// 
  /// Get the open content wildcard, for complex types that allow it
  /// 
  /// the open content wildcard, or null
  public Wildcard getOpenContentWildcard() {
    return openContentWildcard;
  }

  /// 
  /// Get the open content mode, one of "absent, "none", "interleave", or "suffix"
  /// 
  /// the open content mode
  public OpenContentVariety getOpenContentMode() {
    return openContentMode;
  }

  /// 
  /// Get the open content mode as a string. If no open content mode is defined returns Null
  /// 
  /// the open content mode
  /*@Nullable*/public string getOpenContentModeString() {
    // ABSENT is reported as "absent" rather than null. Null only comes back for a value outside
    // the four listed.
    switch (openContentMode) {
    case OpenContentVariety.ABSENT:
	return "absent";
    case OpenContentVariety.NONE:
	return "none";
    case OpenContentVariety.INTERLEAVE:
      return "interleave";
    case OpenContentVariety.SUFFIX:
      return "suffix";
    default:
	return null;
    }
  }

  /// 
  /// Set whether this complexType is abstract
  /// 
  /// true if abstract="true" is specified
  /// 
  public void setAbstract(bool isAbstract) {
    this._abstract = isAbstract;
  }

  /// 
  /// Add an attribute wildcard
  /// 
  /// the attribute wildcard to be added
  /// 
  public void setAnyAttribute(/*@NotNull*/ AttributeWildcard wildcard) {
    attributes.setAnyAttribute(wildcard);
  }

  /// 
  /// Set an attribute wildcard both in the local attribute group and in the combined attribute group
  /// 
  /// the attribute wildcard to be added
  /// 
  public void setNonInheritedAnyAttribute(/*@NotNull*/ AttributeWildcard wildcard) {
    attributes.setAnyAttribute(wildcard);
    // The combined group must already exist, for example through setEmptyCombinedAttributeGroup,
    // or this throws.
    extendedAttributes.setAnyAttribute(wildcard);
  }
  
  /// 
  /// Set the value of the block attribute.
  /// 
  /// the block attribute specified as a numeric bit-significant integer
  /// 
  public void setBlock(int block) {
    this.block = block;
  }

  /// 
  /// Set the content-type variety of the complex type
  /// 
  /// ELEMENT_ONLY, EMPTY, MIXED, or SIMPLE according to the variety of the content model
  /// 
  public void setVariety(/*@NotNull*/ ComplexVariety variety) {
    this.variety = variety;
  }

  /// 
  /// Say whether this complex type is (effectively) defined by restriction
  /// 
  /// true if the type has a restriction element in its definition, or if its
  /// base type is xs:anyType without this being specified.
  /// 
  public void setRestriction(bool restricted) {
    this.restricted = restricted;
  }

  ///
  /// Set the content model
  /// 
  /// the particle representing the content model
  /// 
  public void setParticle(/*@NotNull*/ Particle particle) {
    this.particle = particle;
  }

  /// 
  /// Set the open content wildcard, for complex types that allow it
  /// 
  /// the open content wildcard, or null
  /// whether the open content is interleaved ("interleave") or appended as a suffix ("suffix")
  /// whether the open content wildcard applies to the empty sequence when it would otherwise be considered empty
  /// 
  public void setOpenContentWildcard(/*@NotNull*/ Wildcard wildcard, /*@NotNull*/ string mode, bool appliesToEmpty) {
    openContentWildcard = wildcard;
    // The mode must be one of the three literals, matched case-sensitively. "absent" is not
    // accepted here, and any other value throws without changing the mode.
    if ("interleave".Equals(mode)) {
      openContentMode = OpenContentVariety.INTERLEAVE;
    } else if ("suffix".Equals(mode)) {
      openContentMode = OpenContentVariety.SUFFIX;
    } else if ("none".Equals(mode)) {
      openContentMode = OpenContentVariety.NONE;
    } else {
      throw new IllegalArgumentException("Invalid value of open content mode - " + mode);
    }
    // This is reached only after a valid mode has been set, although the wildcard itself was
    // stored before the mode check.
    openContentAppliesToEmpty = appliesToEmpty;
  }

  /// 
  /// Add an Assertion to the list of assertions defined for this type
  /// 
  /// the Assertion is added to the list
  public void addAssertion(/*@NotNull*/ Assertion assertion) {
    // The set is created on first use. A HashSet means that adding the same assertion twice keeps
    // one copy.
    if (assertions==null) { 
      assertions = new System.Collections.Generic.HashSet<Assertion>(4);
    }
    assertions.Add(assertion);
  }
  public bool hasAssertions() {
    return assertions!=null && assertions.Count!=0;
  }
  public System.Collections.Generic.ISet<Assertion> getAssertions() {
    if (assertions==null) { 
      // A fresh empty set is returned, so anything a caller adds to it is not kept.
      return new System.Collections.Generic.HashSet<Assertion>();
    }
    return assertions;
  }
  public System.Collections.Generic.ISet<Assertion> getAssertions(Sweep sweep) {
    if (assertions==null) { 
      return new System.Collections.Generic.HashSet<Assertion>();
    }
    // This builds a new filtered set holding only the assertions of the given sweep; the stored
    // set is not changed.
    System.Collections.Generic.HashSet<Assertion> a = new System.Collections.Generic.HashSet<Assertion>(assertions.Count);
    foreach (var ca in assertions) {
      if (ca.getSweep() == sweep) {
	a.Add(ca);
      }
    }
    return a;
  }
  /// 
  /// Look for cycles of type definition. If one is found, this method throws a SchemaException
  /// indicating the error.
  /// 
  /// Argument used in recursive calls to hold the stack of references being followed
  /// 
  /// provides access to a Configuration and a NamePool
  /// 
  /// error if a cycle is found
  /// 
  public override void lookForCycles(/*@NotNull*/ System.Collections.Generic.Stack<SchemaComponent> references, /*@NotNull*/ SchemaCompiler compiler) {
        
    // The stack holds the chain of types being followed. Meeting this type again on the stack
    // means its base chain leads back to itself.
    foreach (var component in references) {
      if (((SchemaType)component).isSameType(this)) {
	compiler.error("The definition of the complex type " + getDescription() + " is circular", this);
	// The error is reported to the compiler and then also thrown, which stops the caller's walk.
	throw new SchemaException("Circular definition found");
      }
    }
    // Push and pop bracket the recursion so the stack only ever holds the current path. An
    // exception skips the pop.
    references.Push(this);
    // A base reference that cannot be resolved ends the walk without an error here; resolution
    // failures are reported elsewhere.
    getBaseTypeReference().tryToResolve(compiler, false);
    if (getBaseTypeReference().isResolved()) {
      SchemaType targetType = (SchemaType) getBaseTypeReference().getTarget();
      if (targetType is UserSchemaComponent) {
	((UserSchemaComponent)targetType).lookForCycles(references, compiler);
      }
    }
    references.Pop();
  }


  /// 
  /// Fixup all references to schema components
  /// 
  /// a SchemaCompiler, used for diagnostics and for
  /// access to Configuration information
  /// true if validation succeeds
  /// 
  public override bool fixup(/*@NotNull*/ SchemaCompiler compiler) {

    
    // The status is set to VALIDATING before references are followed. A recursive call reaching
    // this type through a cycle then skips the body and returns true instead of recursing without
    // end.
    if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
      setFixupStatus(SchemaValidationStatus.VALIDATING);
      // A failure in the local attributes or in the simple content reference marks the type
      // INVALID and stops.
      if (attributes != null && !attributes.fixup(compiler)) {
	setFixupStatus(SchemaValidationStatus.INVALID);
	return false;
      }
      if (simpleContentTypeRef != null) {
	SchemaType type = (SchemaType) PreparedSchema.validateReference(simpleContentTypeRef, compiler, false);
	if (type == null) {
	  setFixupStatus(SchemaValidationStatus.INVALID);
	  return false;
	}
	if (type is UserSchemaComponent) {
	  if (!((UserSchemaComponent)type).fixup(compiler)) {
	    setFixupStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	}
      }
      if (getBaseTypeReference() != null) {
	SchemaType type = (SchemaType) PreparedSchema.validateReference(getBaseTypeReference(), compiler, true);
	if (type == null) {
	  setFixupStatus(SchemaValidationStatus.INVALID);
	  return false;
	}
	// The base type's fixup result is ignored; only a base reference that fails to resolve makes
	// this type invalid.
	if (type is UserSchemaComponent) {
	  ((UserSchemaComponent)type).fixup(compiler);
	}
      }
      if (particle != null) {
	particle.fixup(compiler);
      }
    }
    // Every path that gets past the checks above ends here, including calls made while the type is
    // already VALIDATING.
    setFixupStatus(SchemaValidationStatus.VALIDATED);
    return true;
  }

  /// 
  /// Validate this component
  /// 
  /// a SchemaCompiler, used for diagnostics and for
  /// access to Configuration information
  /// true if the component is valid
  /// 
  public override bool validate(/*@NotNull*/ SchemaCompiler compiler) {

    bool ok = true;

    
    // A type whose fixup failed is never validated again.
    if (getFixupStatus() == SchemaValidationStatus.INVALID) {
      return false;
    }
    if (!isValidationNeeded()) {
      return true;
    }
    setValidationStatus(SchemaValidationStatus.VALIDATING);

    // The language version is recorded so that later queries and the extension rules can branch on
    // 1.0 versus 1.1.
    xsdVersion = compiler.getLanguageVersion();

    if (particle != null) {
      ok = particle.validate(compiler);
      if (!ok) {
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }

    if (getBaseTypeReference() != null) {
      // The returned type is not needed; the call resolves the reference, and the resolution
      // status is what gets checked.
      _ = PreparedSchema.validateReference(getBaseTypeReference(), compiler, true);
      if (!getBaseTypeReference().isResolved()) {
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }
    

    SchemaType baseType = getBaseType();
    if (baseType is UserComplexType) {
      // The cycle check must come before the recursive validate of the base. Otherwise a circular
      // base chain would recurse without end.
      lookForCycles(new System.Collections.Generic.Stack<SchemaComponent>(), compiler);
      ok = ((UserComplexType)baseType).validate(compiler);

      // The base type's assertions are copied in, so this type enforces all inherited assertions.
      // The set keeps one copy of each.
      System.Collections.Generic.ISet<Assertion> baseAssertions = ((UserComplexType)baseType).getAssertions();
      foreach (Assertion ba in baseAssertions) {
	addAssertion(ba);
      }
    }

    // validateSimpleContent may fill in simpleContentTypeRef from the base type, so it must run
    // before any code reads the simple content type.
    if (ok && isSimpleContent()) {
      // Checks, if simple content of base type was set with XSD1.0 when changed to XSD 1.1
      
      ok &= validateSimpleContent(compiler, baseType);
    }

    
    // The combined attribute group is built only if everything so far succeeded, and it is
    // validated only if it could be built.
    if (ok) {
      ok = makeCombinedAttributeGroup(compiler);
    }
    if (ok) {
      ok = extendedAttributes.validate(compiler);
    }

    // The extension and restriction checks run even when ok is already false, so their errors are
    // still reported. They are combined with &=.
    if (getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION) {
      ok &= validateExtension(compiler, baseType);
    }

    if (getDerivationMethod() == SchemaType_Fields.DERIVATION_RESTRICTION) {
      ok &= validateRestriction(compiler, baseType);
    }
    

    // This is computed after the derivation checks because those checks can change variety and
    // particle.
    allContent = computeIsAllContent();
    if (ok) {
      // Compiling now gives early errors in the content model; compile itself skips a type marked
      // INVALID.
      compile(compiler);  // for early detection of many errors
    }
     
    setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
    return ok;
  }
  
  private bool validateSimpleContent(SchemaCompiler compiler, SchemaType baseType) {
    // When no simple content type was given locally, it is taken from a simple base, or from a
    // complex base with simple content. Any other base is an error.
    if (simpleContentTypeRef == null) {
      if (getValidationStatus() == SchemaValidationStatus.INVALID) {
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
      if (baseType.isSimpleType()) {
	simpleContentTypeRef = getBaseTypeReference();
      } else if (baseType.isComplexType() && ((ComplexType)baseType).isSimpleContent()) {
	simpleContentTypeRef = ((UserComplexType)baseType).getSimpleContentTypeReference();
      } else {
	string s = "The complex type " + getDescription();
	s += " has simple content but its base type has complex content";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }

    // Validation resolves the reference. For a schema-document definition, the version held in the
    // prepared schema is looked up by name, checked again, and installed as the reference's
    // target.
    SimpleType localContentType = (SimpleType) PreparedSchema.validateReference(getSimpleContentTypeReference(), compiler, false);
    // When a simple type definition is referenced, the prepared schema's version of the type must be checked again
    if (localContentType is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition) {
      SchemaType t = compiler.getPreparedSchema().getSchemaType(localContentType.getStructuredQName());
      if (t != null) {
	if (t.getValidationStatus() == SchemaValidationStatus.INVALID) {
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  return false;
	}
	if (t.isSimpleType()) {
	  if (t is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition) {
	    t = ((Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)t).getWorkingType();
	  }
	  getSimpleContentTypeReference().setTarget(t);		  
	} else {
	  string s = "The complex type " + getDescription();
	  s += " has simple content that references a complex type";
	  compiler.error(s, this);
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  return false;
	}
      }
      // A user-defined simple content type is validated on its own, and that result becomes the
      // result of this check.
      if (getSimpleContentType() is UserSimpleType)    { // Validate simple Content, if declared as reference
	return ((UserSimpleType)getSimpleContentType()).validate(compiler);
      }
    }
    return true;
  }

  private bool validateExtension(SchemaCompiler compiler, SchemaType baseType) {
    if (baseType is UserDefinedType) {
      // If the base already lists this type among its extensions, the type has been checked
      // before. Returning early also avoids registering it a second time below.
      foreach (UserComplexType ct in ((UserDefinedType)baseType).getExtensionTypes()) {
	if (ct.getTypeName().Equals(getTypeName()) && ct.isSameType(this)) {
	  return true;
	}
      }
    }
 
    // A sealed namespace has already been used for validation or compilation, so no new extension
    // of a type in it may be added.
    if (getConfiguration().isSealedNamespace(baseType.getTargetNamespace())) {
      string s = "It is not possible to extend type " + baseType.getDescription() +
	" because that type has already been used for validating instance documents or for compiling queries or stylesheets";
      compiler.error(s, this);
      setValidationStatus(SchemaValidationStatus.INVALID);
      return false;
    }
    if (!baseType.allowsDerivation(SchemaType_Fields.DERIVATION_EXTENSION)) {
      string s = "The complex type " + getDescription() +
	" is derived by extension, but the base type prohibits extension";
      compiler.error(s, this);
      setValidationStatus(SchemaValidationStatus.INVALID);
      return false;
    }

    // An extension that adds no elements to an empty base is itself empty. It is switched to EMPTY
    // here, before the complex-versus-simple checks that follow.
    if (variety == ComplexVariety.ELEMENT_ONLY && isLocallyEmpty() && isEmptyContent(baseType)) {
      // Extension with xs:all and xs:sequence or choice combines both if present  
      variety = ComplexVariety.EMPTY;
      particle = null;
    }

    if (isComplexContent() && baseType.isSimpleType()) {
      string s = "The type " + getDescription() + " has complex content so it cannot be based on the simple type "
	+ baseType.getDescription();
      compiler.error(s, this);
      setValidationStatus(SchemaValidationStatus.INVALID);
      return false;
    }

    // XSD 1.0 forbids mixing xs:all with a non-empty base in either direction. An xs:all extension
    // of an empty base is allowed.
    if (compiler.getLanguageVersion()==10) {
      if (isAllParticle(particle) && !isEmptyContent(baseType)) { // Extension from empty type with all content does not raise an error any more
	string s = "The type " + getDescription() + " is defined with xs:all so (in XSD 1.0) it cannot be derived by extension from a non-empty type";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
      if (!isLocallyEmpty() &&
	  baseType is UserComplexType 
	  && isAllParticle(((UserComplexType)baseType).particle)) { 
	string s = "In XSD 1.0, a type cannot be derived by extension from a type defined using xs:all unless the extension is empty";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    } else {
      // XSD 1.1 allows an xs:sequence or an xs:choice type to contain an xs:all type
      if (isAllParticle(particle) && baseType is UserComplexType) { 
	if (isAllParticle(((UserComplexType)baseType).particle)) {
	  // The base's xs:all group has no element particles but mixed content. Example: a mixed type
	  // with an empty xs:all, extended by an xs:all holding element c, is rejected in 1.1.
	  if (((AllModelGroup)((ModelGroupParticle)((UserComplexType)baseType).particle).getGroup()).getSimplifiedContentModel().Count == 0
	      &&
              // Fix for: Mixed extension of type with xs:all are not recognized  
	      ((UserComplexType)baseType).isMixedContent()
	      ) {
	    // this is a rare case where the treatment of the base type when it uses xs:all differs in 1.0 and 1.1
	    // Consider <xs:complexType name="a" mixed="true"><xs:all minOccurs="0"/></xs:complexType>
	    //           <xs:complexType name="b"><xs:all><xs:element name="c"/></xs:all></xs:complexType>
	    // If we derive "b" from "a" by specifying <xs:sequence><xs:element name="c"/></xs:sequence>,
	    // 1.1 says we have created a type derived from an xs:all type and therefore the schema is OK,
	    // whereas 1.0 says we have derived a type defined using xs:sequence from a type defined using xs:all, which is an error.
	    string s = "The type " + getDescription() + " defined with xs:all cannot be derived by extension from a base type that is defined using xs:all with mixed content but no element content. This is because the base type is treated as if the compositor were xs:sequence rather than xs:all";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	  // Both xs:all particles must have the same minOccurs, because the combined group takes a
	  // single minOccurs.
	  if (particle.getMinOccurs() != ((UserComplexType)baseType).particle.getMinOccurs()) {
	    // spec bug: this requirement was for 1.0. We can't easily relax it for 1.1, however, because there seems
	    // to be something in the 1.1 spec about "making the minOccurs the same as appropriate for xs:sequence or xs:choice"
	    // see assertions/tBinary-062.
	    string s = "The type " + getDescription() + " defined with xs:all cannot be derived by extension from a base type that is defined using xs:all because the two xs:all particles have different minOccurs values";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }

	  // The combined xs:all particle is built and validated here so that conflicts between
	  // inherited and local particles are reported.
	  if (!makeExtendedParticle(compiler).validate(compiler)) {
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }

	} else {
	  if( !((UserComplexType)baseType).isEmptyContent()) {
	    string s = "The type " + getDescription() + " is defined with xs:all so it cannot be derived by extension unless the base type is empty or is itself defined with xs:all";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	}
      }
      // In 1.1, a non-empty extension of an xs:all base must itself use xs:all.
      if (!isLocallyEmpty() && !isAllParticle(particle) &&
	  baseType is UserComplexType 
	  && isAllParticle(((UserComplexType)baseType).particle)) {
	string s = "A type cannot be derived by extension from a type defined using xs:all unless the extension is empty or the extension is itself defined using xs:all";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }
    /* (2.2.6) {...}
       If the {derivation method} is extension and the {content type} of the {base type definition} is a simple type 
       definition then the {content type} of the CT itself (2.2.6.4(a)) 
       must specify a simple type definition which is validly derived from the {content type} of the {base type definition} given the empty set as 
       per Type Derivation OK (Simple) (3.14.6).
    */
    if (isComplexContent() && baseType is UserComplexType && ((UserComplexType)baseType).isSimpleContent()) {
      // In 1.0, an empty complex-content extension of a simple-content base is treated as simple
      // content. The type is reset to UNVALIDATED and fully validated again under that variety.
      if (isLocallyEmpty() && compiler.getLanguageVersion()==10) { // Mixing empty with xs:sequences may create an invalid type
	setVariety(ComplexVariety.SIMPLE);
	setValidationStatus(SchemaValidationStatus.UNVALIDATED);
	return this.validate(compiler);
      } else {
	string s = "The type " + getDescription() + " has complex content so it cannot be derived by extension from the complex type "
	  + baseType.getDescription() + " which has simple content";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }

    

    // A simple-content extension needs a simple base or a complex base that itself has simple
    // content. xs:anyType is rejected by name.
    if (isSimpleContent() && !baseType.isSimpleType()) {
    if (baseType is AnyType) {
	string s = "The type " + getDescription() + " has simple content so it cannot be derived by extension from xs:anyType";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }      
      if (!((ComplexType)baseType).isSimpleContent()) {
	string s = "The type " + getDescription() + " has simple content so it cannot be derived by extension from the type "
	  + baseType.getDescription() + " which has complex content";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
    }

    if (baseType.isComplexType()) {
      ComplexType b = (ComplexType)baseType;
    // If both the type itself and the {content type} of the {base type definition} are element-only then the {content type} 
    // of the CT itself must be "effectively equivalent" to a content type specifying an element-only content type, 
    // as defined by complex type restriction (2.2.5), in relation to the {content type} of the {base type definition}.
      if (isMixedContent()) {
	// A mixed extension needs a base that is xs:anyType, mixed, or empty.
	if (!(baseType is AnyType) && !b.isMixedContent() && !b.isEmptyContent()) {
	  string s = "The type " + getDescription() + " has mixed content, so its base type must have mixed or empty content";
	  compiler.error(s, this);
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  return false;
	} 
      } else if (particle != null) {
	if (baseType is ComplexType && b.isMixedContent()) {
	  // Not stated in the spec, but the W3C test suite expects it
	  string s = "The type " + getDescription() + " has element-only content, so it cannot be derived by extension from a type with mixed content";
	  compiler.error(s, this);
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  return false;  // test schHa45.xsd
	}
      } else if (isLocallyEmpty() && baseType is ComplexType && b.isMixedContent()) {
	// allow a definition of no content to override a definition of mixed content
	setVariety(ComplexVariety.MIXED);
      }

      if (baseType is UserComplexType) {
	  // With no local open content, the base's mode and wildcard are inherited unchanged.
	  if (openContentWildcard == null) {
	    openContentMode = ((UserComplexType)baseType).getOpenContentMode();
	    openContentWildcard = ((UserComplexType)baseType).getOpenContentWildcard();
	  } else {
	    Wildcard baseOpenContentWildcard = ((UserComplexType)baseType).getOpenContentWildcard();
	    bool baseInter = ((UserComplexType)baseType).getOpenContentMode() == OpenContentVariety.INTERLEAVE;
	    if (baseOpenContentWildcard != null) {
	      // If the base's open content is interleaved, the extension's open content must be
	      // interleaved too.
	      if (openContentWildcard != null && baseInter
		  && openContentMode != OpenContentVariety.INTERLEAVE) {
		string s = "Invalid extension. The type " + getDescription() + " has interleaved open content, but " +
		  "its base type has suffix open content";
		compiler.error(s, this);
		setValidationStatus(SchemaValidationStatus.INVALID);
		return false;
	      } else if (openContentWildcard == null ) {
		  string s = "Invalid extension. The base type of type " + getDescription() + " allows open content, but this type does not";
		  compiler.error(s, this);
		  setValidationStatus(SchemaValidationStatus.INVALID);
		  return false;
	      }
	      if (openContentWildcard != null) {
		// The extension's open content wildcard becomes the union of its own wildcard and the
		// base's.
		openContentWildcard = Wildcard.makeUnion(openContentWildcard, baseOpenContentWildcard, getNamePool());
	      }
	    }
	  }
      } 

      /* (2.2.6.5.2 and 2.2.6.5.3) 
       * If the {content type} of the {base type definition} is element-only then the CT's{content type} 
       * must be a "valid extension" of the {content type} of the {base type definition}, 
       * as defined in Particle Valid (Extension) (3.9.6);
       */
      if (isComplexContent()) {
	Particle extendedParticle = makeExtendedParticle(compiler);
	// A null extended particle, meaning no elements at all, counts as valid.
	if (extendedParticle == null ? false : !extendedParticle.validate(compiler)) {
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  return false;
	}
      }
      /* 2.2.6.5.1 for each attribute use U in CT's {attribute Uses} 
       * where the {attribute declaration} of U has a {name} and {target namespace} 
       * identical to those of the {attribute declaration} of an attribute use in 
       * the {attribute Uses} of the {base type definition} 
       * (call that attribute use BU): U's {attribute declaration} must be validly derived from 
       * BU's {attribute declaration} given the empty set as per 
       * Derivation Valid (Extension) (3.2.6). */
      foreach (AttributeUse useU in attributes.getAttributeUses() ) {
	  // Checks, if attributes defined in ancestors with have been defined again with incompatible type
	  StructuredQName nameU = useU.getTargetComponentName();
	  if (baseType is UserComplexType) {
	    SchemaType ancestor = baseType;
	    // Each attribute is checked against every ancestor that was itself derived by restriction
	    // from a user complex type. A type reintroduced here must derive from the type that
	    // ancestor's base gave it.
	    while (ancestor is UserComplexType) {
	      int derivationMethod = ancestor.getDerivationMethod();
	      SchemaType bb = ancestor.getBaseType();
	      if (bb is UserComplexType && derivationMethod == SchemaType_Fields.DERIVATION_RESTRICTION) {
		// The lookup reads the ancestor's base's combined group, which must already exist or the
		// call throws.
		AttributeUse useBU = ((UserComplexType)bb).getCombinedAttributeGroup().getAttributeUse(nameU);
		if (useBU != null) {
		  SchemaType typeBU = ((SimpleType)useBU.getAttributeDeclaration().getType());
		  if (typeBU != null) {
		    SchemaType typeU = (SimpleType)useU.getAttributeDeclaration().getType();
		    try  {
		      // A derivation flag value of 0 means no derivation methods are blocked for this
		      // check.
		      typeU.checkTypeDerivationIsOK(typeBU, 0);
		    } catch (SchemaException e) {
		      string s = "The type " + getDescription() + " is derived by extension, and reintroduces attribute " + nameU.getStructuredQName().getEQName()
			+ " which was defined in the content model of the ancestor type " + bb.getDescription() + " with an incompatible type. "
			+ e.Message;
		      compiler.error(s, this);
		      setValidationStatus(SchemaValidationStatus.INVALID);
		      return false;
		    }
		  }
		}
	      }
	      ancestor = bb;
	    }
	  }
      }
      if (particle != null) {
	  // Element children follow the same ancestor walk as attributes. An element reintroduced by
	  // extension must have a type derived from the type it had in a restricting ancestor's base.
	  IntHashSet elements = new IntHashSet(10);
	  particle.gatherAllPermittedElements(elements, true);
	  IntIterator el = elements.iterator();
	  while (el.hasNext()) {
	    int elementName = el.next();
	    // Fix for: Wrong treatment of inheritance by extension
	    if (baseType is UserComplexType) {
	      SchemaType ancestor = baseType;
	      while (ancestor is UserComplexType) {
		int derivationMethod = ancestor.getDerivationMethod();
		SchemaType bb = ancestor.getBaseType(); // Base of the base
		if (bb is UserComplexType && derivationMethod == SchemaType_Fields.DERIVATION_RESTRICTION) {
		  SchemaType typeE = ((UserComplexType)bb).getElementParticleType(elementName, false);
		  if (typeE != null) {
		    // type E is the type defined in the content model of the ancestor (the base of the base).
		    // the specification of the type defining the element must not lead to errors,
		    // if defined in a subtype
		    SchemaType typeT = particle.getElementParticleType(elementName);
		    try {
		      typeT.checkTypeDerivationIsOK(typeE, 0);
		    } catch (SchemaException e) {
		      string s = "The type " + getDescription() + " is derived by extension, and reintroduces element " + getNamePool().getClarkName(elementName)
			+ " which was defined in the content model of the ancestor type " + bb.getDescription() + " with an incompatible type. "
			+ e.Message;
		      compiler.error(s, this);
		      setValidationStatus(SchemaValidationStatus.INVALID);
		      return false;
		    }
		  }
		} 
		ancestor = bb;
	      }
	    }
	  }
      }
    }

    // register the complex type as derived in the superschema
    SchemaType baseSchemaType = baseType;
    // The type is registered as an extension of every ancestor up the base chain. A
    // schema-document simple type is registered through its working type, and built-in simple
    // types are registered with the prepared schema. The loop stops at the first ancestor of any
    // other kind.
    while (true) {
      if (baseSchemaType is UserDefinedType) {
	if (baseSchemaType is Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition) {
	  baseSchemaType = ((Saxon.Eej.ee.schema.sdoc.SimpleTypeDefinition)baseSchemaType).getWorkingType();
	}
	((UserDefinedType)baseSchemaType).registerExtensionType(this);
	baseSchemaType = baseSchemaType.getBaseType();
      } else if (baseSchemaType is SimpleType && ((SimpleType)baseSchemaType).isBuiltInType()) {
	compiler.getPreparedSchema().registerExtensionOfBuiltInType(baseSchemaType.getFingerprint(), this);
	baseSchemaType = baseSchemaType.getBaseType();
      } else {
	break;
      }
    }

    return true;
  }
  
  private bool validateRestriction(SchemaCompiler compiler, SchemaType baseType) {
    // 1.0 specification {then the CT must be a valid restriction of the {content type} of the {base type definition}, 
    // as per complex type restriction (2.2.5) and in addition, the CT's attribute declarations must form a valid restriction of the attribute 
    // declarations in the complex ancestor, 
    // as per attribute derivation (restriction) (3.2.6), AttrDerivOKRes2.2;
    // (2.2.6.7) */
    if (!baseType.allowsDerivation(SchemaType_Fields.DERIVATION_RESTRICTION)) {
      string s = "The complex type " + getDescription() + " is derived by restriction, but the base type prohibits restriction";
      compiler.error(s, this);
      setValidationStatus(SchemaValidationStatus.INVALID);
      return false;
    }

    // An empty model group turns element-only content into EMPTY unless open content applies to
    // empty content. In that case the content must stay element-only so the open content wildcard
    // still applies.
    if (variety == ComplexVariety.ELEMENT_ONLY && (openContentWildcard==null || !openContentAppliesToEmpty) && isLocallyEmpty()) {
  	// A complexType restriction will override an element-only status with an empty-content status if the model group is
	// empty and there is no open content that applies to empty content
	variety = ComplexVariety.EMPTY;
	particle = null;
    }

    // This check sits after the variety change above, so a restriction of a simple type may be
    // converted to EMPTY before it is rejected.
    if (baseType.isSimpleType()) {
      string s = "The complex type " + getDescription();
      s += " is defined as a restriction of the simple type ";
      s += baseType.getDescription();
      compiler.error(s, this);
      setValidationStatus(SchemaValidationStatus.INVALID);
      return false;
    }

    if (baseType.isComplexType()) {
      ComplexType b = (ComplexType)baseType;
      bool extensionOfSimpleType = false;
      if (isSimpleContent()) {
	// Simple content restricting simple content requires the content types to derive validly.
	// Failing to find either type counts as an error.
	if (b.isSimpleContent()) {
	  {
	    SimpleType thisSimpleBaseType = getSimpleContentType();
	    SimpleType baseSimpleBaseType = b.getSimpleContentType();
	    string reason;
	    if (thisSimpleBaseType == null ||
	        baseSimpleBaseType == null) {
		reason = "Cannot establish the simple content type";
	    } else {
		reason = UserSimpleType.isTypeDerivationOK(thisSimpleBaseType, baseSimpleBaseType, 0);
	    }	      
	        
	    if (reason == null) {
	      extensionOfSimpleType = true;
	    } else {
	      string s = "The complex type " + getDescription() + " has simple content of a type that is not validly derived from that of the base type. " + reason;
	      compiler.error(s, this);
	      setValidationStatus(SchemaValidationStatus.INVALID);
	      return false;
	    }
	  }
	}
	// Simple content restricting a complex base requires the base to be mixed and emptiable. The
	// simple type must also be stated explicitly, that is, not derived straight from
	// xs:anySimpleType.
	if (!extensionOfSimpleType) {
	  if (!b.isMixedContent()) {
	    string s = "The complex type " + getDescription();
	    s += " has simple content so its base type, if complex, must have mixed content";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	  if (!((ComplexType)baseType).isEmptiable()) {
	    string s = "The complex type " + getDescription();
	    s += " has simple content so its base type, if complex, must allow empty content";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	  SchemaType baseBaseType = getSimpleContentType().getBaseType();
	  if (baseBaseType == null || baseBaseType is AnySimpleType) {
	    string s = "The complex type " + getDescription();
	    s += " has simple content and its base type is a mixed complex type, so it must specify a simpleType";
	    compiler.error(s, this);
	    setValidationStatus(SchemaValidationStatus.INVALID);
	    return false;
	  }
	}
      } else if (b.isSimpleContent()) {
	string s = "The complex type " + getDescription();
	s += " has complex content, but is derived by restriction from a base type that has simple content";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
      if (isMixedContent() && !((ComplexType)baseType).isMixedContent()) {
	string s = "The complex type " + getDescription();
	s += " has mixed content so its base type must also have mixed content";
	compiler.error(s, this);
	setValidationStatus(SchemaValidationStatus.INVALID);
	return false;
      }
      if (particle != null) {
	// A pointless wrapper group is flattened. An empty non-choice group becomes EMPTY, unless open
	// content applies to empty content, and a single child replaces the group unless the group is
	// xs:all.
	if (particle.isPointless(null)) { 	
	  // For a pointless group, collapse the unnecessary levels
	  ModelGroup group = ((ModelGroupParticle) particle).getGroup();
	  System.Collections.Generic.IList<Particle> children = group.getSimplifiedContentModel();
	  if (variety == ComplexVariety.ELEMENT_ONLY && children.Count == 0 &&
	      !(group is ChoiceModelGroup) && (openContentWildcard==null || !openContentAppliesToEmpty)) {
	    // maybe the <xs:choice> particle contained <xs:any minOccurs="0">, in which case we mustn't change it to EMPTY
	    particle = null;  // the model is empty
	    variety = ComplexVariety.EMPTY;
 	  } else if (children.Count == 1 && !(group is AllModelGroup)) {
	    particle = children[0]; 
	  }
	} else if (particle is ModelGroupParticle && particle.getMinOccurs() == 1 && particle.getMaxOccurs() == 1) {
	  // the following is no loss as it merely replaces the group with an equivalent particle
	  ((ModelGroupParticle)particle).getGroup().getSimplifiedContentModel();
	}
      } 
      
      // if there is no particle then the type is empty
      
      return isValidRestriction(baseType, compiler);
    }
    return true;
  }

  private static bool isAllParticle(Particle particle) {
    return particle is ModelGroupParticle && ((ModelGroupParticle)particle).getGroup() is AllModelGroup;
  }

  
  /// Determine whether the local particle in an (effectively) restricted complex type is emptiable, that
  /// is, whether the type behaves as if it were defined with a local <xs:group> containing
  /// <xs:choice minOccurs="0"></xs:choice>
  /// 
  /// true if the local particle is emptiable
  private bool isLocallyEmpty() {
    if (isSimpleContent()) {
      return false;
    } 
    // maxOccurs 0 means the particle can never match, so it counts as empty.
    if (particle == null || particle.getMaxOccurs() == 0) {
      return true;
    }
    if (particle is ModelGroupParticle) {
      ModelGroup group = ((ModelGroupParticle)particle).getGroup();
      // && binds tighter than ||. Empty xs:all and xs:sequence groups always count as empty, while
      // an empty xs:choice counts only when its minOccurs is 0.
      return group.isEmpty() && (
				  (group is AllModelGroup) || (group is SequenceModelGroup) || (group is ChoiceModelGroup) && particle.getMinOccurs() == 0
				  );
    } else {
      return false;
    }
  }

  
  /// Determine whether a type is effectively empty (so that it is compatible with a local type
  /// that is effectively empty.)
  /// 
  /// the type to be checked
  /// true if the type is effectively emoty
  private bool isEmptyContent(SchemaType type) {
    return type is ComplexType && ((ComplexType)type).isEmptyContent();
  }
  
  /// 
  /// Is this complex type a valid restriction of another complex type?
  /// This method is for use on restricted complex types only.
  /// 
  /// /*@NotNull*/ the type of which this type is asserted to be a restriction
  /// 
  /// /*@NotNull*/ a SchemaCompiler, used for diagnostics
  /// 
  /// true if validation succeeds
  /// 
  public bool isValidRestriction(SchemaType baseType, /*@NotNull*/ SchemaCompiler compiler) {

        

    // Every type is a valid restriction of xs:anyType, and that is the default base, so the checks
    // below are skipped for it.
    if (baseType is AnyType) {
      // Shortcut that avoids a lot of processing. This occurs all the time because the default base type
      // for all complex types is anyType
      return true;
    }

    if (this == baseType) {
      return true;
    }

    if (getValidationStatus() == SchemaValidationStatus.INVALID || baseType.getValidationStatus() == SchemaValidationStatus.INVALID) {
      return false;
    }

    ComplexType b = (ComplexType)baseType;

    // Build a combined attribute group for both types even if there is no relation between the base
    // type and the "type" that is extended. See test error-attr 9

    makeCombinedAttributeGroup(compiler);

    if (baseType is UserComplexType) {
      UserComplexType target = (UserComplexType)baseType;
      target.makeCombinedAttributeGroup(compiler);
      // The base is compiled first because its normalized content model affects the determinism
      // checks made on this type.
      if (!target.compiled) {
	target.compile(compiler); // because the normalization of the target affects whether we report NDC situations
      }
    }
    // (2.1/2.2.5.2) The {attribute uses} of the CT and the {attribute uses} of the {base type definition} must be a 
    // 'valid restriction' as defined in Attribute Use Correspondence (3.X).

    if (baseType is UserComplexType && ! getCombinedAttributeGroup().isValidRestriction(((UserComplexType)baseType).getCombinedAttributeGroup(), compiler)) {
      compiler.error("The attributes of complex type " + getDescription()
		     + " are not a restricted subset of " 
		     + "the attributes of the type " + baseType.getDescription(), this);
      return false;
    }

    if (!compiled) {
      compile(compiler);
    }

    string reason = isSubsumedBy(b, compiler);
    if (reason != null) {
      // A reason starting with "?" means the check could not be decided rather than failed. The
      // "?" is removed before the message is reported.
      if (reason.StartsWith("?")) {
	compiler.error("Saxon is unable to determine whether or not the content model of the complex type " +
		       getDescription() + " is a valid restriction of the content model of the type " +
		       baseType.getDescription() + ". " + reason.Substring(1), this);
      } else {
	compiler.error("The content model of the complex type " +
		       getDescription() + " is not a valid restriction of the content model of the type " +
		       baseType.getDescription() + ". " + reason, this);
      }
      return false;
    }
    return true;
  }


  /// Compile the content model into a finite state machine.
  /// This is a lazy operation, it is only done for a complexType when the first
  /// element or attribute using this type is validated.
  /// 
  
  public void compile(/*@NotNull*/ SchemaCompiler compiler) {
      // Compiling happens at most once, and never for a type marked INVALID.
      if (compiled || getValidationStatus() == SchemaValidationStatus.INVALID) {
      return;
    }

    if (debug) {
      Logger logger = compiler.getConfiguration().getLogger();
      logger.info("==== Compiling complex type " + getDescription());
      logger.info("  simple content: " + isSimpleContent());
      logger.info("  complex content: " + isComplexContent());
      logger.info("  all content: " + isAllContent());
      logger.info("  empty content: " + isEmptyContent());
      logger.info("  emptiable: " + isEmptiable());
      logger.info("  mixed content: " + isMixedContent());
      logger.info("  base type: " + getBaseType().getDescription());

    }

    // The flag is set before any work so that recursive paths back to this type return at once.
    compiled = true;
    if (isSimpleContent() || isEmptyContent()) {
      // Simple and empty content accept no child elements, so the initial state itself must be
      // accepting.
      machine.getInitialState().setFinalState(true);
    } else if (isAllContent()) {
      // For xs:all only the combined particle is built. No automaton is scheduled, because the
      // xs:all group is validated as a unit rather than through transitions.
      makeExtendedParticle(compiler);  // sort the particle so there is exactly one all model group
      // because we're treating the all model group as a kind of particle, not as a transition matrix

    } else if (makeExtendedParticle(compiler) == null) {
      // no child elements are permitted
      machine.getInitialState().setFinalState(true);
      machine.setOpenContentWildcard(openContentWildcard, openContentMode == OpenContentVariety.INTERLEAVE);
    } else {
      // perform the construction of the FSA lazily
      compiler.scheduleAutomaton(this);
      if (particle != null) {
	particle.compile(compiler);
      }
    }

    // Attribute data is built even for simple and empty content, and before the type maps, which
    // read it.
    makeCombinedAttributeGroup(compiler);
    makeContextDeterminedTypeMapForAttributes();
    makeContextDeterminedTypeMapForElements();
  }


  /// 
  /// Make the finite state machine that allows this type to be used to
  /// validate an element
  /// 
  /// a SchemaCompiler, used to report warnings
  /// 
  protected internal void makeAutomaton(/*@NotNull*/ SchemaCompiler compiler) {
    // At this point, the various constructs within this complexType must have
    // been validated. But most constraint checking (e.g. of namespace constraints)
    // will have been deferred until the finite state machine is constructed.

    Particle dpart = extendedParticle;
    // The start state is final so that reaching the end of the particle accepts. compileParticle
    // builds the particle's states backwards from this state.
    NonDeterminizedState start = new NonDeterminizedState(machine);
    start.setFinalState(true);
    try {
      AutomatonState next = FiniteStateMachine.compileParticle(compiler, dpart, start, this, machine);
      machine.setInitialState(next);
      if (debug) {
	Logger logger = compiler.getConfiguration().getLogger();
	logger.info("==== NFSA for complex type " + getDescription());
	machine.display(logger);
      }

      // Section 3.9.6 point 2 of the spec requires that the particle is deterministic, in the
      // sense that any children on the wire can be matched unambiguously to "particles" in the
      // schema


      machine = FiniteStateMachine.determinize(compiler, machine);

      if (debug) {
	Logger logger = compiler.getConfiguration().getLogger();
	logger.info("==== DFSA for complex type " + getDescription());
	machine.display(logger);
      }

      // The open content wildcard is attached to the determinized machine, because the machine
      // built before determinizing is replaced.
      machine.setOpenContentWildcard(openContentWildcard, openContentMode == OpenContentVariety.INTERLEAVE);

    } catch (SchemaException error) {
      compiler.error("Error in complex type " + getDescription() + ": " + error.Message, this);
      // The error is reported with this type's description and then thrown again to the caller.
      throw;
    }

  }

  /// 
  /// Recompile the finite state machine for this type, which is
  /// necessary when an xs:redefine reaches a type using xs:redefine
  /// 
  /// the SchemaCompiler
  public void recompile(/*@NotNull*/ SchemaCompiler compiler) {
    if (debug) {
      getConfiguration().getLogger().info("Recompiling type " + getDescription());
    }
    // Clearing the flag forces compile to run its full body again.
    compiled = false;
    compile(compiler);
  }

  /// 
  /// Reset to the uncompiled and unvalidated status (where validate() is to be called)
  /// 
  
  public void cancelValidation() {
    setValidationStatus(SchemaValidationStatus.UNVALIDATED);
    compiled = false;
  }

  /// 
  /// Get the finite state machine used to validate this type. This will be null if the type does not have
  /// complex content. The initial state of the state machine can be obtained using getInitialState().
  /// 
  /// the FSA that defines the content model.
  public FiniteStateMachine getFiniteStateMachine() {
    return machine;
  }

  /// 
  /// Get the initial state of the finite state machine used to validate this type.
  /// 
  /// the initial state of the finite state machine
  public State getInitialState() {
    AutomatonState defaultStart = machine.getInitialState();
    // States that use occurrence counters are wrapped with a counter starting at 0, so every
    // validation starts with its own count.
    if (defaultStart.requiresCounter()) {
      return new CountingState(defaultStart, 0);
    } else {
      return defaultStart;
    }
  }

  /// 
  /// Make a version of the content model with xs:redefine applied to all components.
  /// Also combine with the content model of ancestor types where derivation is by extension.
  /// @param compiler the SchemaCompiler. This is null when called on a recursive call for the
  /// base type. so it's not the same as testing if the base type is a UserComplexType.
  /// @return the new content model
  /// 
  public Particle makeExtendedParticle(/*@Nullable*/ SchemaCompiler compiler) {
    // The extended particle is built once and cached. The flattening below can also change
    // variety, so that happens only on the first call.
    if (extendedParticle != null) {return extendedParticle;}
    
    if (compiler != null) {
      // A recursive call for a base type passes a null compiler and skips the cycle check; only
      // the outermost call makes it.
      lookForCycles(new System.Collections.Generic.Stack<SchemaComponent>(), compiler);    
    }

    if (getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION) {
      ComplexType baseType = (ComplexType)getBaseType();
      /*@NotNull*/ ComplexType b = baseType;
      if (isAllContent() || b.isAllContent()) {
	// Against an empty base, the local particle alone is the content. With a locally empty
	// extension, the base's particle is used.
	if (b.isEmptyContent()) {
	  extendedParticle = particle;
	} else if (isLocallyEmpty()) {
	  extendedParticle = ((UserComplexType)baseType).getParticle();
	} else {
	  // Base particles go first and local particles after them into one xs:all group. The group
	  // takes the local minOccurs, and variety becomes element-only unless it is already mixed.
	  ModelGroup combinedGroup = new AllModelGroup();
	  combinedGroup.setLocator(this);	  
	  foreach (Particle p in ((ModelGroupParticle)((UserComplexType)baseType).makeExtendedParticle(compiler)).getGroup().getParticles()) {
	    combinedGroup.addParticle(p);
	  }

	  foreach (Particle p in ((ModelGroupParticle)particle).getGroup().getParticles()) {
	    combinedGroup.addParticle(p);
	  }

	  combinedGroup.elaborate(compiler);
	  ModelGroupParticle group = new ModelGroupParticle(getConfiguration(), this);
	  group.setTarget(combinedGroup);
	  group.setLocator(this);
	  extendedParticle = group;
	  extendedParticle.setMinOccurs(particle.getMinOccurs());
	  variety = variety==ComplexVariety.MIXED ? ComplexVariety.MIXED : ComplexVariety.ELEMENT_ONLY;
	}
	return extendedParticle;
      } else if (baseType is UserComplexType) {

	// For extension, the content is the base's content model followed by the local one, as a
	// sequence. An empty result turns element-only into EMPTY, and a single particle is used
	// directly.
	ModelGroup group = new SequenceModelGroup();
	Particle extendedBaseParticle =  ((UserComplexType)baseType).makeExtendedParticle(compiler);
	if (extendedBaseParticle != null) {
	  group.addParticle(extendedBaseParticle);
	}
	if (particle != null) {
	  group.addParticle(particle);
	}
	if (group.isPointless(null)) {
	  System.Collections.Generic.IList<Particle> simplifiedContentModel = group.getSimplifiedContentModel();
	  if (simplifiedContentModel.Count == 0) {
	    extendedParticle = null;
	    if (variety == ComplexVariety.ELEMENT_ONLY) {
	      variety = ComplexVariety.EMPTY;
	    }
	  } else if (simplifiedContentModel.Count == 1) {
	    extendedParticle = simplifiedContentModel[0];
	  } else {
	    ModelGroupParticle mgp = new ModelGroupParticle(getConfiguration(), this);
	    mgp.setTarget(group);
	    extendedParticle = mgp;
	  }
	} else {
	  ModelGroupParticle mgp = new ModelGroupParticle(getConfiguration(), this);
	  mgp.setTarget(group);
	  extendedParticle = mgp;
	}
	if (extendedParticle != null) {
	  extendedParticle.markVulnerableSubParticles();
	}
	return extendedParticle;
      } else if (baseType is AnyType) {
	if (isLocallyEmpty()) {
	  // Extending xs:anyType with nothing gives any number of elements (maxOccurs -1 means
	  // unbounded), each validated lax.
	  ElementWildcard wild = new ElementWildcard(getConfiguration());
	  wild.setMinOccurs(0);
	  wild.setMaxOccurs(-1);
	  wild.getWildcard().setProcessContents("lax");
	  extendedParticle = wild;
	  return extendedParticle;
	} else {
	  setValidationStatus(SchemaValidationStatus.INVALID);
	  string msg = "xs:anyType cannot be extended, because any non-empty extension creates an ambiguity";
	  if (compiler == null) {
	    throw new IllegalStateException(msg);
	  } else {
	    compiler.error(msg, this);
	    // A non-empty extension of xs:anyType is reported and marked INVALID. With a compiler the
	    // local particle is still used so compiling can go on; without one this throws.
	    extendedParticle = particle;
	    return particle;
	  }
	}

      } else {
	throw new IllegalStateException("Unknown implementation of ComplexType: " + (baseType == null ? "null" : baseType.GetType().ToString()));
      }
    } else {
      if (particle == null) {
	extendedParticle = null;
	return extendedParticle;
      } else {
	Particle p = particle;
	// A group occurring exactly once with a single child, other than xs:all, is replaced by that
	// child.
	if (p is ModelGroupParticle && p.getMinOccurs() == 1 && p.getMaxOccurs() == 1) {
	  ModelGroup parent = ((ModelGroupParticle)p).getGroup();
	  if (parent.getSimplifiedContentModel().Count == 1 && !(parent is AllModelGroup)) { // xs:sequence with xs:attribute xs:all with xs:attribute
	    p = parent.getSimplifiedContentModel()[0];
	  }
	}

	if (p.isPointless(null) && p is ModelGroupParticle) {
	  System.Collections.Generic.IList<Particle> children = ((ModelGroupParticle)p).getGroup().getSimplifiedContentModel();
	  // An empty non-choice pointless group becomes EMPTY unless open content applies to empty
	  // content. An empty choice is kept because it may contain an optional wildcard.
	  if (variety == ComplexVariety.ELEMENT_ONLY && children.Count == 0 &&
	      !(((ModelGroupParticle)p).getGroup() is ChoiceModelGroup) && (openContentWildcard == null || !openContentAppliesToEmpty)) {
	    // maybe the <xs:choice> particle contained <xs:any minOccurs="0">, in which case we mustn't change it to EMPTY
	    extendedParticle = null;
	    variety = ComplexVariety.EMPTY;
	  } else if (children.Count == 1)  {
	    extendedParticle = children[0];
	  } else { 
	    // Pointless particle are not simplified, wrong error in FSA
	    extendedParticle = p;
	  }
	} else {
	  extendedParticle = p;
	}
	if (extendedParticle != null) {
	  extendedParticle.markVulnerableSubParticles();
	}
	return extendedParticle;
      }
    }
  }

  /// 
  /// Get the content model, as a particle. This corresponds to the effectiveContentTerm in the schema spec
  /// @return the content model particle
  /// 
  public Particle getParticle() {
    return extendedParticle;
  }

  /// 
  /// Determine if the complex type is emptiable. The spec defines emptiability as follows: "empty
  /// (strictly, emptiable) iff its {term} is absent, or is a model group whose {particles} is empty,
  /// or is a group all of whose particles are emptiable particles, or is a choice group one of whose
  /// particles is an emptiable particle."
  /// @return true if the complexType is formally "emptiable"
  /// 
  public bool isEmptiable() {
    Particle p = getParticle();
    return p == null || p.isEmptiable();
  }


  /// 
  /// Finds the type of the particle corresponding to the given element name (if present),
  /// considering substitution groups. If there is no particle corresponding to the given element
  /// name, it returns null. If the particle in the content model matching the given element name
  /// has a declared SchemaType of anyType, or if more than one possible type is found, then
  /// AnyType is returned.
  /// @param elementName the name of the element
  /// @return the type as defined in the particle, possibly the anyType, or null if no particle
  /// in the content model matches the element name.
  /// 
  public SchemaType getElementParticleType(int elementName, bool considerExtensions) {
    Particle _ref = getParticle();
    SchemaType result = _ref == null ? null : _ref.getElementParticleType(elementName);
    if (result != null) {
      return result;
    } else if (considerExtensions) {
      // The open content wildcard counts for extension lookups only, and then an element it
      // matches is typed xs:anyType.
      if (openContentWildcard != null && openContentWildcard.matches(elementName, true, getConfiguration(), this)) {
	return AnyType.getInstance();
      }
      foreach (var anExtensionType in getExtensionTypes()) {
	SchemaType t2 = anExtensionType.getElementParticleType(elementName, false);
	if (t2 != null) {
	  // If extension types give different types for the same name, the answer falls back to
	  // xs:anyType. The types are compared by reference.
	  if (result == null) {
	    result = t2;
	  } else if (result != t2)  {
	    return AnyType.getInstance();
	  }
	}
      }
      return result;
    } else {
      return null;
    }
  }

  /// 
  /// Locates the cardinality of the given element in the content model, taking into
  /// account xs:any and substitution groups.
  /// @param elementName the fingerprint of the name of the element being matched
  /// 
  /// 
  public int getElementParticleCardinality(int elementName, bool considerExtensions) {
    int result;
    Particle _ref = getParticle();
    if (_ref == null){
      result = StaticProperty.ALLOWS_ZERO;
    } else {
      result = _ref.getElementParticleCardinality(elementName);
    }
    // A name matched by open content may occur any number of times, whatever the particle says.
    if (openContentWildcard != null && openContentWildcard.matches(elementName, true, getConfiguration(), this)) {
      return StaticProperty.ALLOWS_ZERO_OR_MORE;
    }
    if (considerExtensions) {
      foreach (var anExtensionType in getExtensionTypes()) {
	// Once the union reaches zero-or-more it cannot widen any further, so the loop stops early.
	if (result == StaticProperty.ALLOWS_ZERO_OR_MORE) {
	  return result;
	}
	int t2 = anExtensionType.getElementParticleCardinality(elementName, false);
	result = Cardinality.union(result, t2);
      }
    }
    return result;
  }

  /// 
  /// Get the type of an attribute allowed by this complex type. This includes any attribute
  /// defined in the attribute group of this type or of its base types, and attributes allowed
  /// by attribute wildcards.
  /// 
  /// the name of the attribute
  /// the type of the attribute, or anySimpleType if undeclared. In the case of a
  /// wildcard, the type may be determined to be anySimpleType, but we may know more
  /// about it, for example, that the wildcard has namespace ##other
  /// 
  /*@Nullable*/public SimpleType getAttributeUseType(/*@NotNull*/ StructuredQName attributeName) {
    AttributeGroupDecl attributeGroup = getCombinedAttributeGroup();
    AttributeUse use = attributeGroup.getAttributeUse(attributeName);
    // A prohibited use is treated as if undeclared, so the lookup goes on to extension types and
    // the wildcard.
    if (use != null && !use.isProhibited()) {
      return (SimpleType)((AttributeDecl)use.getTarget()).getType();
    }
    SimpleType type = null;
    foreach (var anExtensionType in getExtensionTypes()) {
      SimpleType type2 = anExtensionType.getAttributeUseType(attributeName);
      if (type2 != null) {
	if (type == null) {
	  type = type2;
	} else if (type != type2) {
	  return AnySimpleType.getInstance();
	}
      }
    }
    if (type != null) {
      return type;
    }
    AttributeWildcard attributeWildcard = attributeGroup.getAttributeWildcard(null);
    if (attributeWildcard == null) {
      return null;
    }
    Wildcard wildcard = attributeWildcard.getWildcard();
    if (wildcard.matches(attributeName, false, getConfiguration(), null)) {
      // skip gives xs:anySimpleType. strict gives the global declaration's type, or null if there
      // is none. Any other value is handled as lax and falls back to xs:anySimpleType.
      switch (wildcard.getProcessContents()) {
      case "skip":
	return AnySimpleType.getInstance();
      case "strict":
	AttributeDecl decl0 = getConfiguration().getSuperSchema().getAttributeDecl(attributeName);
	if (decl0 != null) {
	  return (SimpleType)decl0.getType();
	} else {
	  return null;
	}
      default: // lax
	AttributeDecl decl = getConfiguration().getSuperSchema().getAttributeDecl(attributeName);
	if (decl != null) {
	  return (SimpleType)decl.getType();
	} else {
	  return AnySimpleType.getInstance();
	}
      }
    } else {
      return null;
    }
  }

  /// 
  /// Get the cardinality of an attribute as permitted by this type
  /// @param attributeName the name of the attribute
  /// @return ALLOWS_ZERO if not declared, ALLOWS_ONE if required or optional, ALLOWS_ZERO_OR_ONE
  /// if allowed through a wildcard
  /// 
  public int getAttributeUseCardinality(/*@NotNull*/ StructuredQName attributeName) {
    AttributeGroupDecl attributeGroup = getCombinedAttributeGroup();
    AttributeUse use = attributeGroup.getAttributeUse(attributeName);
    if (use != null) {
      return use.getCardinality();
    }
    int result = 0;
    foreach (UserComplexType extensionType in getExtensionTypes()) {
      int t2 = extensionType.getAttributeUseCardinality(attributeName);
      // Cardinalities are bit flags, so OR-ing them gives the union. For example, zero from one
      // type combined with one from another gives zero-or-one.
      result = result | t2;
    }
    if (result != 0) {
      return result;
    }
    AttributeWildcard attributeWildcard = attributeGroup.getAttributeWildcard(null);
    if (attributeWildcard == null) {
      return StaticProperty.ALLOWS_ZERO;
    }
    if (attributeWildcard.getWildcard().matches(attributeName, false, getConfiguration(), null)) {
      return StaticProperty.ALLOWS_ZERO_OR_ONE;
    }
    else {
      return StaticProperty.ALLOWS_ZERO;
    }
  }

  /// 
  /// Ask whether this complexType allows any attributes to appear in instances or derived
  /// schemas. This is true either if the combined attributeGroup is non-empty, or if the there
  /// is an attribute wildcard whether or not it can match any actual attribute
  /// @return true if attributes may appear
  /// 
  public bool allowsAttributes() {
    AttributeGroupDecl attributeGroup = getCombinedAttributeGroup();
    if (attributeGroup.getAttributeUses().Count != 0) { return true; }
    if (attributeGroup.getAttributeWildcard(null) != null) { return true; }
    foreach (UserComplexType extensionType in getExtensionTypes()) {
      if (extensionType.allowsAttributes()) { return true; }
    }
    return false;
  }

  /// 
  /// Ask whether the complex type, or any extension type, contains an element wildcard. This method
  /// is defensive and can be called when the type definition is invalid, returning false in this case.
  /// @return true if an element wildcard is found.
  /// 
  public bool containsElementWildcard() {
    if (extendedParticle != null) {
      if (extendedParticle.containsElementWildcard()) {
	return true;
      }
    }
    foreach (UserComplexType extensionType in getExtensionTypes()) {
      if (extensionType.containsElementWildcard()) {
	return true;
      }
    }
    return false;
  }

  /// 
  /// Build the map from the names of permitted child elements to the types that the content
  /// model of this type (and of its base types) assigns to them.
  /// 
  public void makeContextDeterminedTypeMapForElements() {  
    if (contextDeterminedTypesForElements != null) {
      return;
    }
    // The map is created before gathering. A second call returns at once instead of rebuilding it.
    contextDeterminedTypesForElements = new System.Collections.Generic.Dictionary<StructuredQName, SchemaType>();
    gatherContextDeterminedTypesForElements(contextDeterminedTypesForElements);
  }

  private void gatherContextDeterminedTypesForElements(/*@NotNull*/ System.Collections.Generic.IDictionary<StructuredQName, SchemaType> map) {  
    SchemaType baseType = getBaseType();
    // Base types are gathered first, so a name this type also declares overwrites the base's
    // entry.
    if (baseType is UserComplexType) {
      ((UserComplexType)baseType).gatherContextDeterminedTypesForElements(map);
    }

    Particle _ref = getParticle();
    if (_ref != null) {
      IntHashSet elements = new IntHashSet();
      _ref.gatherAllPermittedElements(elements, true);
      IntIterator iter = elements.iterator();
      while (iter.hasNext()) {
	int fingerprint = iter.next();
	SchemaType type = getElementParticleType(fingerprint, false);
	// The type comes from this type's own particle lookup, with extensions left out.
	MapUtils.Put(map,getNamePool().getStructuredQName(fingerprint), type);
      } 
    } 
  } 

  /// 
  /// Get the type to be used to add type annotations to elements defined with this type,
  /// where the element is defined using an xs:any wildcard.
  /// @param element the name of the element defined using xs:any
  /// @return the type to be used in type annotations, or null if there is no context-determined
  /// type for this element name.
  /// 
  public SchemaType getContextDeterminedTypeForElement(/*@NotNull*/ StructuredQName fp) {
    
    // The map is null until compile or elaborate has built it, so earlier calls get null.
    if (contextDeterminedTypesForElements == null) {
      return null;
    }
    return MapUtils.Get(contextDeterminedTypesForElements,fp);
  } 

  /// 
  /// Build the map from the names of the attributes declared in this type (and its base types)
  /// to their types.
  /// 
  public void makeContextDeterminedTypeMapForAttributes() { 
    if (contextDeterminedTypesForAttributes != null) {
      return;
    }
    contextDeterminedTypesForAttributes = new System.Collections.Generic.Dictionary<StructuredQName,SimpleType>();
    gatherContextDeterminedTypesForAttributes(contextDeterminedTypesForAttributes);
  }
 

  private void gatherContextDeterminedTypesForAttributes(/*@NotNull*/ System.Collections.Generic.IDictionary<StructuredQName, SimpleType> map) {
    SchemaType baseType = getBaseType();
    // Base attributes go in first, so local declarations overwrite them under the same name.
    // Prohibited local uses are skipped without removing an inherited entry.
    if (baseType is UserComplexType) {
      ((UserComplexType)baseType).gatherContextDeterminedTypesForAttributes(map);
    }
    foreach (AttributeUse use in getAttributeGroup().getAttributeUses()) {
      if (use.isProhibited()) {
	continue;
      }
      StructuredQName name = use.getTargetComponentName();
      SimpleType type = getAttributeUseType(name);
      MapUtils.Put(map, name, type);
    }
  }

  /// 
  /// Get the type to be used to add type annotations to attributes defined with this type,
  /// where the attribute is defined using an xs:anyAttribute wildcard.
  /// @param attribute the name of the attribute defined using xs:anyAttribute
  /// @return the type to be used in type annotations
  /// 
  public SimpleType getContextDeterminedTypeForAttribute(/*@NotNull*/ StructuredQName fp) {
    if (contextDeterminedTypesForAttributes == null) {
      return null;
    }
    return MapUtils.Get(contextDeterminedTypesForAttributes, fp);
  }

  /// 
  /// Get a list of all element names that can appear as children of this complex type.
  /// @param children a set to which the qualified names of the children will be added
  /// @param ignoreWildcards if true, wildcards in the content model are not followed
  /// 
  public void gatherAllPermittedChildren(/*@NotNull*/ IntHashSet children, bool ignoreWildcards) {
    Particle particle = getParticle();
    if (particle == null) {
      return;
    }
    particle.gatherAllPermittedElements(children, ignoreWildcards);
    // Children of registered extension types are included, because an instance may carry one of
    // those types through xsi:type.
    if (extendedTypes != null) {
      foreach (UserComplexType extendedType in extendedTypes) {
	extendedType.gatherAllPermittedChildren(children, ignoreWildcards);
      }
    }
  }

  /// 
  /// For streaming, gather all element names that can appear as descendants of the given complex type. 
  /// This method takes the union of all the permitted child elements of this type and of its descendant types,
  /// recursively, adding all these names to the supplied IntHashSet.
  /// 
  /// the set to which the names are to be added.
  /// 
  public void gatherAllPermittedDescendants(/*@NotNull*/ IntHashSet descendants) {
    if (getParticle() == null) {
      return;
    }
    IntHashSet children = new IntHashSet(16);
    gatherAllPermittedChildren(children, false);
    // -1 in the set stands for "any element". Once it is present nothing more specific can be
    // said, so the walk stops.
    if (children.contains(-1)) {
      descendants.add(-1);
      return;
    }
    IntIterator iter = children.iterator();
    while (iter.hasNext()) {
      int fp = iter.next();
      // add returns false for names already seen, which ends recursion through recursive content
      // models.
      if (descendants.add(fp)) {
	SchemaType type = getElementParticleType(fp, true);
	if (type == null) {
	  throw new AssertionError("Child particle " + fp + " not found");
	}
	// A complex type that is not a UserComplexType may allow any content, so it is recorded as -1.
	if (type is ComplexType) {
	  if (type is UserComplexType) {
	    ((UserComplexType)type).gatherAllPermittedDescendants(descendants);
	  }
	  else {
	    // Special case of XSLT/XQuery elements that are defined as having any content
	    descendants.add(-1);
	    return;
	  }
	}
      }
    }
  }

  /// 
  /// Determine the type of descendant elements with a given name
  /// @param elementName the element whose descendant type is required
  /// @return the type of the element if it was found, or null if it was not found. If the type is
  /// ambiguous, return anyType.
  /// 
  public SchemaType getDescendantElementType(int elementName) {
    System.Collections.Generic.ISet<SchemaType> parentsConsidered = new System.Collections.Generic.HashSet<SchemaType>();
    System.Collections.Generic.ISet<SchemaType> foundTypes = new System.Collections.Generic.HashSet<SchemaType>();
    getDescendantElementTypes(elementName, parentsConsidered, foundTypes);
    if (foundTypes.Count == 0) {
      return null;
    } else if (foundTypes.Count == 1) {
      System.Collections.Generic.IEnumerator<SchemaType> p = foundTypes.GetEnumerator();
      if (p.MoveNext()) {
	return p.Current;
      }
    }
    return AnyType.getInstance();
  }

  
  /// 
  /// Internal method used when constructing the index of element types
  /// @param elementName the fingerprint of the name of the element whose type is being sought
  /// @param parentsConsidered the set of parent types that have already been examined
  /// @param foundTypes the set of element types that have been found
  /// 
  private void getDescendantElementTypes(int elementName, /*@NotNull*/ System.Collections.Generic.ISet<SchemaType> parentsConsidered, /*@NotNull*/ System.Collections.Generic.ISet<SchemaType> foundTypes) {
    if (getParticle() == null) {
      return;
    }
    // An xs:anyType result means nothing more specific can be found, so the search stops.
    SchemaType t = getElementParticleType(elementName, true);
    if (t != null) {
      foundTypes.Add(t);
      if (t == AnyType.getInstance()) {
	return;
      }
    }

    IntHashSet children = new IntHashSet(16);
    gatherAllPermittedChildren(children, false);
    if (children.contains(-1)) {
      foundTypes.Add(AnyType.getInstance());
      return;
    }
    IntIterator iter = children.iterator();
    while (iter.hasNext()) {
      int fp = iter.next();
      SchemaType type = getElementParticleType(fp, true);
      if (type == null) {
	throw new AssertionError("Child particle " + fp + " not found");
      }
      // Each child type is explored only once, which keeps recursive content models from looping.
      if (!parentsConsidered.Contains(type)) {
	parentsConsidered.Add(type);
	if (type is ComplexType) {
	  if (type is UserComplexType) {
	    ((UserComplexType)type).getDescendantElementTypes(elementName, parentsConsidered, foundTypes);
	  }
	  else {
	    foundTypes.Add(type);
	  }
	}
      }
    }
  }

  /// 
  /// Get the cardinality of descendant elements with a given name within the content
  /// of this complex type
  /// @param elementFingerprint fingerprint of the name of the element
  /// @return ALLOWS_ZERO if the element cannot be matched; ALLOWS_ONE if there is
  /// at most one match; ALLOWS_ZERO_OR_MORE if there may be many matches
  /// 
  public int getDescendantElementCardinality(int elementFingerprint) {
    int result = StaticProperty.ALLOWS_ZERO;
    IntHashSet children = new IntHashSet();
    gatherAllPermittedChildren(children, false);
    if (children.contains(-1)) {
      // This element represents an "any" which matches everything
      return StaticProperty.ALLOWS_ZERO_OR_MORE;
    }
    IntIterator iter = children.iterator();
    while (iter.hasNext()) {
      int fp = iter.next();
      int childCard = getElementParticleCardinality(fp, true);
      // Direct matches add their cardinality. Reaching "many" is final, so the method returns
      // early.
      if (fp == elementFingerprint) {
	result = Cardinality.sum(result, childCard);
	if (Cardinality.allowsMany(result)) {
	  return result;
	}
      }
      SchemaType type = getElementParticleType(fp, true);
      if (type != null &&  type.isComplexType()) {
	IntHashSet grandchildren = new IntHashSet();
	((ComplexType)type).gatherAllPermittedDescendants(grandchildren);
	if (grandchildren.contains(-1)) {
	  // This element represents an "any" which matches everything
	  return StaticProperty.ALLOWS_ZERO_OR_MORE;
	}
	if (grandchildren.contains(elementFingerprint)) {
	  // Matches nested under a child scale by that child's cardinality. For example, a child
	  // allowed zero-or-one times that holds exactly one match contributes zero-or-one.
	  result = Cardinality.sum(result, Cardinality.multiply(childCard, ((ComplexType)type).getDescendantElementCardinality(elementFingerprint)));
	  if (result == StaticProperty.ALLOWS_ZERO_OR_MORE) {
	    return result;
	  }
	}
      }
    }
    return result;
  }

  /// 
  /// Ask whether this type is validly substitutable for another type.<br>
  /// Currently this doesn't allow substitution of xs:untyped; this is used to disallow
  /// xsi:type="xs:untyped" for element declared to be of type xs:anyType (test t19).
  /// @param base
  /// 
  /// 
  public string isSubsumedBy(/*@NotNull*/ ComplexType @base, /*@NotNull*/ SchemaCompiler compiler) {
    if (@base is AnyType) {
      return null;
    }
    if (@base is Untyped) {     
      return "Untyped does not subsume any other type";
    }
    UserComplexType b = (UserComplexType)@base;

    // Check any open content model in each type
    Wildcard baseOpenContentObject = b.getOpenContentWildcard();
    Wildcard thisOpenContentObject = getOpenContentWildcard();
    if (baseOpenContentObject == null) {
      if (thisOpenContentObject!=null) {
	// We handle this case here mainly because the test suite tests it
	Particle basep = b.getParticle();
	// Special case: the base allows any elements lax-free, 0 to unbounded. The restriction has no
	// elements of its own, and its open content wildcard is a subset of the base wildcard.
	if (basep is ElementWildcard && basep.getMinOccurs()==0 && basep.getMaxOccurs()==-1) {
	  if (isEmptyContent() || ((ModelGroup)getParticle().getTarget()).getContentModelSize() == 0) {
	    // the restricted type has no local elements, so any open content object gets rolled into an xs:sequence
	    if (thisOpenContentObject.isSubset(((ElementWildcard)basep).getWildcard(), getNamePool())) {
	      // The element declarations in the restricted type match all those in the base type, so all is well.
	      return null;
	    }
	  }
	}
	return "Restricted type has open content; base type does not"; 
      }
    } else if (thisOpenContentObject != null) {
	  if (!thisOpenContentObject.isSubset(baseOpenContentObject, 
					      compiler.getNamePool())) {
	    return "Restricted type has an open content wildcard that matches names which are not matched by the open content of the base type";
	  }	  
	  // A positive comparison means the base's processContents is stricter than the derived
	  // type's.
	  if (baseOpenContentObject.compareStrength(thisOpenContentObject) > 0) {
	    return "The processContents on the open content wildcard of the restricted type is weaker than that on the open content wildcard of the base type";
	  }
	  // The interleave check applies only when the restricted type has local content.
	  if (!isLocallyEmpty()) {
	    bool baseInterleaved = b.getOpenContentMode() == OpenContentVariety.INTERLEAVE;
	    if (getOpenContentMode() == OpenContentVariety.INTERLEAVE && !baseInterleaved) {
	      return "Restricted type allows interleaved open content, but base type only allows suffixed open content";
	    }
	  }
    }
    return b.subsumes(this, compiler);
  }

  private string subsumes(/*@NotNull*/ UserComplexType sub, /*@NotNull*/ SchemaCompiler compiler) {
    computeIsAllContent();
    // Every assertion of the base must appear among the derived type's assertions.
    if (!getAssertions().All(sub.getAssertions().Contains)) {
      return "The assertions defined on complex type " + getDescription() + " are not a subset of the assertions defined on the type " + sub.getDescription();
    }
    sub.computeIsAllContent();

    if (isAllContent()) {
      return AllModelGroup.allSubsumes(this, sub, compiler);
    } else if (sub.isAllContent()) {
      return subsumesAll(sub, compiler);
    } else if (sub.isEmptyContent()) {
      if (isEmptiable()) {
	return null;
      } else {
	return "Derived type has empty content model, but base type does not allow empty content";
      }
    } else {
      // General content models are compared later through their automata. A null here only means
      // no error has been found yet.
      compiler.scheduleAutomatonCheck(this, sub);
      return null;
    }
  }

  /// 
  /// Test if the element particle of one type is a valid restriction of the element particle of another
  /// 
  /// the reason why it is not, or null if validation succeeds
  /// 
  protected internal static string elementParticleMatches(/*@NotNull*/ ElementDecl @base, /*@NotNull*/ ElementDecl sub, /*@NotNull*/ SchemaCompiler compiler) {

    SchemaType baseType = @base.getType();
    SchemaType supType = sub.getType();

    /* (2.1.5/2.2.5) {
       Thus let E1 be any particle in the {particles} of the {content type} of the CT and
       E2 be any particle in the {particles} of the {content type} of the BCT, then there
       must be a 'valid restriction' 
       as defined in Particle Valid (Restriction) (3.9.6) of E1 with respect to E2.
       }
    */
    if (sub.isNillable() && !@base.isNillable()) {
      return "Element " + eName(sub) + " in derived type is nillable but element " + eName(@base) + " in base type is not";
    }

    // Fixed value element must be fixed in the restricted type

    if (@base.getFixedValue() != null) {
      if (sub.getFixedValue() == null) {
	return "Element " + eName(@base) + " in base type has a fixed value, but element " + eName(sub) +
	  " in derived type does not";
      } else if
	(!SimpleTypeComparison.getInstance().equal(sub.getFixedValue(), @base.getFixedValue())) {
	return "Element " + eName(sub) + " in derived type has a different fixed value from element " + eName(@base) +
	  " in base type";
      }
    }
    bool tdok = true;
    string whyNot = null;
    if (supType.isSimpleType()) {
      whyNot = UserSimpleType.isTypeDerivationOK((SimpleType)supType, baseType, 0);
      tdok = (whyNot == null);
    } else {
      // For complex element types, the derived type must reach the base type by a chain made up
      // only of restriction steps.
      while (!baseType.isSameType(supType)) {
	if (supType.getDerivationMethod() != SchemaType_Fields.DERIVATION_RESTRICTION) {
	  tdok = false;
	  break;
	}
	supType = supType.getBaseType();
	if (supType == null) {
	  tdok = false;
	  break;
	}
      }
    }
    if (!tdok) {
      return "The type of element " + eName(sub) + " in the restricted content model is not validly" +
	" derived from the type of the corresponding element " + eName(sub) + " in the base content model" +
	(whyNot == null ? "" : ". " + whyNot);
    }

    if (@base.getFixedValue() != null &&
	!SimpleTypeComparison.getInstance().equal(@base.getFixedValue(), sub.getFixedValue())) {
      return "The fixed value of element " + eName(sub) + " in the base content model is not reflected" +
	" in the corresponding element " + eName(sub) + " of the restricted content model";
    }

    /* (2.1.6/2.2.6.2) 
     * Compare the identity constraints
     */
    System.Collections.Generic.HashSet<IdentityConstraint> uniqueColB = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    System.Collections.Generic.HashSet<IdentityConstraint> keyColB = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    System.Collections.Generic.HashSet<IdentityConstraint> keyRefColB = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    foreach (IdentityConstraintReference icb in @base.getIdentityConstraints()) {
      IdentityConstraint p = (IdentityConstraint)icb.getTarget();
      if (p is Unique) {
	uniqueColB.Add(p);
      } else if (p is Key) {
	keyColB.Add(p);
      } else if (p is KeyRef) {
	keyRefColB.Add(p);
      }
    }
    System.Collections.Generic.HashSet<IdentityConstraint> uniqueColS = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    System.Collections.Generic.HashSet<IdentityConstraint> keyColS = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    System.Collections.Generic.HashSet<IdentityConstraint> keyRefColS = new System.Collections.Generic.HashSet<IdentityConstraint>(4);
    foreach (IdentityConstraintReference ics in sub.getIdentityConstraints()) {
      IdentityConstraint q = (IdentityConstraint)ics.getTarget();
      if (q is Unique) {
	uniqueColS.Add(q);
      } else if (q is Key) {
	keyColS.Add(q);
      } else if (q is KeyRef) {
	keyRefColS.Add(q);
      }
    }
    
    // Only the numbers of identity constraints of each kind are compared, which is why a warning
    // follows whenever the base has any.
    if (uniqueColB.Count > uniqueColS.Count) {
      return "Element " + eName(@base) + "in the base type has an xs:unique constraint that is not present in the restricted type";
    }
    if (keyColB.Count > keyColS.Count) {
      return "Element " + eName(sub) + " in the base type has an xs:key constraint that is not present in the restricted type";
    }
    if (keyRefColB.Count > keyRefColS.Count) {
      return "Element " + eName(sub) + " in the base type has an xs:keyref constraint that is not present in the restricted type";
    }
    if (uniqueColB.Count + keyColB.Count + keyRefColB.Count > 0) {
      compiler.warning("Saxon is not able to verify that the identity constraints in element " + eName(sub) + " are compatible with those in the " +
		       "the base type", sub);
    }

    /* (2.1.6/2.2.6.3) 
     * disallowed substitutions */
    if ((@base.getBlock() & ~sub.getBlock()) != 0) {
      return "The disallowed substitutions of element " + eName(sub) + "in the restricted content model (@block) " +
	"must be a superset of those in the base content model";
    }
    return null;
  }

  private static string eName(/*@NotNull*/ ElementDecl e) {
        
    return Err.wrap(e.getDisplayName(), 1);
  }

  /// 
  /// Code specific to the case where the particle or group of one type is subsumed by the
  /// particle or group of the other, so that one of the groups is an xsd:all group
  /// 
  /// the type of which this type is a restriction
  /// 
  /// the result, or null if validation succeeds
  /// 
  public string subsumesAll(/*@NotNull*/ UserComplexType sub, /*@NotNull*/ SchemaCompiler compiler) {
    AllModelGroup asub = (AllModelGroup)(sub.getAllCompositor().getGroup());

    // If the all particle has a single child particle, then as a special case the rules can be relaxed:
    // see test supchoc045.  This is achieved by simply changing the sub particle.
    if (asub.getNumberOfElementParticles() == 1) {
      new SequenceModelGroup().addParticle(asub.getSimplifiedContentModel()[0]);
      Particle temp = sub.getParticle();
      sub.setParticle(asub.getSimplifiedContentModel()[0]);
      string result = subsumes(sub, compiler);
      sub.setParticle(temp);
      return result;
    }

    Particle b = this.makeExtendedParticle(compiler);
    EnterpriseConfiguration config = getConfiguration();

    if (b is ElementWildcard)
    {
      // Check that every member of A's group is accepted by B's wildcard
      // Updated 23 December 2012 according to spec bug 2501 - don't check the individual particles
      // against the wildcard, but rather the combined particle.
	int subParticleMinOccurs = 0;
	int subParticleMaxOccurs = 0;
      foreach (Particle asubParticle in asub.getParticles())	{
		subParticleMinOccurs += asubParticle.getMinOccurs();
		subParticleMaxOccurs += asubParticle.getMaxOccurs();
		if (!((ElementWildcard)b).getWildcard().matches(asubParticle.getTargetComponentName(), true, config, this)) {
	      string qName = asubParticle.getTargetComponentName().getURI();
	      return "The base type does not allow elements in " 
		+ ("".Equals(qName) ? "no namespace" : "namespace " + qName);
	}
      }
      if (subParticleMinOccurs < b.getMinOccurs()) {
	return "The derived type allows fewer elements to appear than the base " 
	+ "type requires in its @minOccurs";
      } else if (b.getMaxOccurs() >= 0 && subParticleMaxOccurs > b.getMaxOccurs()){
       return "The derived type allows more elements to appear than the base " 
	 + "type permits in its @maxOccurs";
      }
       return null;
      }
      return "A type using xs:all cannot be validly derived from this base type";
  }

  /// 
  /// Perform static analysis of an expression to determine whether it generates attributes or elements
  /// whose names are incompatible with the type of the containing element or document node
  /// 
  /// the expression being analyzed
  /// the kind of expression: element, attribute, or document node
  /// thrown in the case of a static type error
  /// 
  public override void analyzeContentExpression(/*@NotNull*/ Expression expression, int kind) {
    TypeHierarchy th = getConfiguration().getTypeHierarchy();

    // Check mandatory attribute declarations

    foreach (AttributeUse use3 in  getAttributeGroup().getAttributeUses() ) {
      // xs:attributes are declared in extensions, not referenced
      if (use3.isRequired()) {
	// If the expression can produce no attributes at all, a required attribute can never be
	// created.
	if (th.relationship(expression.getItemType(), NodeKindTest.ATTRIBUTE) == Affinity.DISJOINT) {
	  XPathException err = new XPathException("Type " + getDescription() + " defines a mandatory attribute " +
					       use3.getTargetComponentName().getDisplayName() +
					       ", but there is no instruction to create such an attribute");
	  err.setLocation(expression.getLocation());
	  err.setIsStaticError(true);
	  throw err;
	} else {
	  // If the element has attribute, the attribute may be missing, if defined within a conditional expression
	  if (expression is Block) {
	    Operand[] children = ((Block)expression).getOperanda();
	    bool ok = false;
	    if (children != null) {
	      foreach (Operand o4 in children) {
		/*@NotNull*/ 
		Expression child = o4.getChildExpression();
		if (child is FixedAttribute) {
		  if (((FixedAttribute)child).getAttributeFingerprint() != use3.getAttributeDeclaration().getFingerprint()) {
		    continue; // skip for this use
		  } else {
		    ok = true;
		    break;  // the required attribute is constructed here
		  }
		} else if (th.relationship(child.getItemType(), NodeKindTest.ATTRIBUTE) != Affinity.DISJOINT) {
		  ok = true;  // some child may construct the attribute
		  break; 
		}
	      }
	    }
	    if (!ok) {
	      XPathException err = new XPathException("Type " + getDescription() + " defines a mandatory attribute " +
						   use3.getTargetComponentName().getDisplayName() +
						   ", but there is no instruction to create such an attribute");
	      err.setLocation(expression.getLocation());
	      err.setIsStaticError(true);
	      throw err;
	    }
	  }
	}
      }
    }


    if (expression is Block){	// a sequence of child instructions is represented as a Block	    
      Operand[] children = ((Block)expression).getOperanda();
      if (children == null) {
	return;
      }
      foreach (Operand o5 in children) {
	o5.getChildExpression().checkPermittedContents(this, false);
      }

      // Pre-check the child elements against the content model; since this is done statically
      // it will then not have to be done at run-time

      if (getFiniteStateMachine() != null// = has complex content 
      && !isAllContent()){

	/*@Nullable*/State state = getInitialState();
	foreach (var child in children) {
	  /*@NotNull*/ Expression e = child.getChildExpression();
	  if (e is FixedElement) {
	    
	    NodeName name = ((FixedElement)e).getFixedElementName();
	    int fp = ((FixedElement)e).getFixedElementName().getFingerprint();
	    Edge edge = state.getTransition(fp, this);
	    if (edge == null) {
	      FiniteStateMachine fsm = getFiniteStateMachine();
	      Wildcard open = fsm.getOpenContentWildcard();
	      if (open != null
		  && open.matches(name, true, getConfiguration(), this)) {
		// With interleaved open content, a matching element is accepted wherever it appears. With
		// suffix open content, it is accepted only from a final state, and after that the suffix
		// state allows nothing but open content.
		if (fsm.isOpenContentInterleaved()) {
		  continue;  // no static failure, OK
		} else if (state.isFinalState()) {
		  state = SuffixState.getInstance();
		  continue;  // no static failure, still OK
		}
	      } else if (state.isFinalState()) {
		// potential trouble ahead, because the extension types may reveal that open content fits after all.
		if (getExtensionTypes().Count != 0) {
		  break;
		}
	      }
	      
	      string reason = state.listAllowedElements();
	      string message;
	      if (state is SuffixState) {				
		message = "The content model does not allow element " + Err.wrap(name.getDisplayName(), Err.ELEMENT) +
		  " to appear after an element that matches the suffix open content wildcard. ";
	      } else {
		message = "The content model does not allow element " + Err.wrap(name.getDisplayName(), Err.ELEMENT) +
		  " to appear here" + (open == null ? "" : " (it does not match the open content wildcard)") +
		  ". " + reason;
	      }
	      XPathException err = new XPathException(message);
	      err.setErrorCode("XPTY0004");
	      err.setLocation(e.getLocation());
	      throw err;
	    } else {
	      try {
		state = edge.makeTransition(state);
	      } catch (ValidationException err) {
		XPathException err2 = new XPathException(err.Message);
		err2.setErrorCode("XPTY0004");
		err2.setLocation(expression.getLocation());
		throw err2;
	      }
	    }
	  } else {
	    ItemType t = e.getItemType();
	    if (th.relationship(t, NodeKindTest.ELEMENT) != Affinity.DISJOINT) {
	      // we can't do the checking statically, so leave it to run-time
	      return;
	    }
	  }
	}
	// Ending in a non-final state means required child elements are missing. The error points at
	// the last child, or at the whole expression when there are no children.
	if (!state.isFinalState()) {
	  int len = children.Length;
	  if (len == 0) {
	    XPathException err = new XPathException(
							 "The generated content is empty: the schema requires at least one child element");
	    err.setErrorCode("XPTY0004");
	    err.setLocation(expression.getLocation());
	    throw err;
	  } else {
	    XPathException err = new XPathException(
							 "The generated content is incomplete: the schema requires further child elements");
	    err.setErrorCode("XPTY0004");
	    err.setLocation(children[len - 1].getChildExpression().getLocation());
	    throw err;
	  }
	}
      }
    } else {
      expression.checkPermittedContents(this, true);
    }
  }

  /// 
  /// Atomize the supplied node, in the case that this complex type is derived from anySimpleType
  /// 
  /// the node being atomized
  /// the null sequence if the node has no typed value; a sequence of atomic values if the node does
  /// have a typed value
  /// if the node has no typed value, for example if its complex type has element-only
  /// content and thus no simple value
  /// 
  /*@NotNull*/
  public /*@Nullable*/override AtomicSequence atomize(/*@NotNull*/ NodeInfo node) {
        
    if (isSimpleContent()) {
      // A nilled element has an empty typed value.
      if (node.isNilled()) {
	return EmptyAtomicSequence.getInstance();
      }
      try {
	return getSimpleContentType().atomize(node);
      } catch (MissingComponentException) {
	string msg = "Can't get typed value; node is annotated with an incomplete type definition";
	throw new XPathException(msg);
      }
    } else if (isMixedContent()) {
      if (node.isNilled()) {
	return EmptyAtomicSequence.getInstance();
      }
      // Mixed content atomizes to its string value as xs:untypedAtomic.
      return StringValue.makeUntypedAtomic(node.getUnicodeStringValue());
    } else if (isEmptyContent()) {
      return EmptyAtomicSequence.getInstance();
    } else {               // type has element-only content
      XPathException err = new XPathException("Cannot get the typed value of an element (" +
						   node.getDisplayName() + ") with element-only content");
      err.setErrorCode("FOTY0012");
      err.setIsTypeError(true);
      throw err;
    }
  }

  /// 
  /// Check that a type is validly derived from another type, in the sense of XML Schema. This checks for derivation
  /// block constraints, but does not apply any rule that allows a subtype to be used "instead of" a supertype. It also
  /// ignores blocking defined in the individual element declarations: the beneficiary of any extensions made to a type
  /// is entitled to know the extension was made.
  ///  
  /// Only for Complex Types
  /// the derived type
  /// the base type
  /// the derivation constraints
  /// if the types are not related by derivation, or if derivation is blocked
  /// 
  
  public static void checkTypeDerivation(/*@NotNull*/ ComplexType derived, /*@NotNull*/ SchemaType @base, int block) {
    bool typesAreEqual = derived.isSameType(@base);

    // The derivation method bits are checked against the blocked bits. Identical types are never
    // blocked.
    if (!typesAreEqual && (derived.getDerivationMethod() & block) != 0) {
      throw new SchemaException("Derivation of the requested type " + derived.getDescription() + " is blocked either by the base type " + @base.getDescription() + " or by the element declaration");
    }

    if (typesAreEqual) {
      return;        // trivial case, avoids complications with xs:anyType
    }

    SchemaType derivedBaseType = derived.getBaseType();
    if (derivedBaseType == null) {
      // A missing base type is treated as xs:anyType, so the walk ends with a "not derived" error
      // rather than a null error.
      derivedBaseType = AnyType.getInstance();
      // can't happen, but better fail to allow
    }

    if (@base.isSameType(derivedBaseType)) { // Equal types, therefore validity
      return;   // trivial, valid derivation
    }
    if (derivedBaseType == AnyType.getInstance()) { // no more levels and still not equal
      throw new SchemaException("The requested type " + derived.getDescription() + " is not derived from the declared type " + @base.getDescription());
    }
    if (derivedBaseType.isComplexType()) {
      try {
	// The check recurses up the base chain. A failure further up is reported again in terms of the
	// originally requested type.
	checkTypeDerivation((ComplexType)derivedBaseType, @base, block);
      } catch (SchemaException) {
	throw new SchemaException("The requested type " + derived.getDescription() + " is not validly derived from the declared type " + @base.getDescription());
      }
    } else {                 // simple type
      /*@Nullable*/ string whyNotOK = UserSimpleType.isTypeDerivationOK((SimpleType)derivedBaseType, @base, block);
      if (whyNotOK != null) {
	throw new SchemaException("The requested type " + derived.getDescription() + " is not validly derived from the declared type " + @base.getDescription() + ". " + whyNotOK);
      }
    }
  }

  /// 
  /// Elaborate a type that has not been validated by the schema compiler: compute the
  /// combined attribute group, the xs:all status and the context-determined type maps,
  /// after first elaborating the base type.
  ///  
  public override void elaborate(/*@NotNull*/ SchemaCompiler compiler) {
    if (getValidationStatus() != SchemaValidationStatus.VALIDATED) {
      SchemaType baseType = getBaseType();
      if (baseType is UserComplexType) {
	((UserComplexType)baseType).elaborate(compiler);
      }
      xsdVersion = compiler.getLanguageVersion();
      // For types loaded without compile-time validation, the local particle is used as the
      // extended particle directly, without being combined with the base type.
      extendedParticle = particle;
      if (particle != null) {
	particle.elaborate(compiler);
      }

      // A null compiler means no attribute validation and no error reporting.
      makeCombinedAttributeGroup(null);
      computeIsAllContent();
      extendedAttributes.buildCounterMap();
      foreach (AttributeUse use in extendedAttributes.getAttributeUses()) {
	use.elaborate(compiler);
      }
      makeContextDeterminedTypeMapForAttributes();
      makeContextDeterminedTypeMapForElements();

      setValidationStatus(SchemaValidationStatus.VALIDATED);
    }
  }


  /// 
  /// Serialize the complex type as part of a serialized schema component model
  /// 
  /// the serializer
  /// 
  
  public void serialize(/*@NotNull*/ SchemaModelSerializer serializer) {
    string idref = serializer.getId(this, true);
    serializer.startElement("complexType");
    serializer.emitAttribute("id", idref);
    // Anonymous types are written without a name or target namespace. An empty namespace is left
    // out as well.
    if (!isAnonymousType()) {
      serializer.emitAttribute("name", getName());
      if (getTargetNamespace().Length != 0) {
	serializer.emitAttribute("targetNamespace", getTargetNamespace());
      }
    }
    serializer.emitAttribute("base", serializer.getTypeLink(getBaseType()));
    if (finalProhibitions != 0) {
      string bits = "";
      if ((finalProhibitions & SchemaType_Fields.DERIVATION_EXTENSION) != 0) {
	bits = (bits.Length==0 ? "" : " ") + "extension";
      }
      if ((finalProhibitions & SchemaType_Fields.DERIVATION_RESTRICTION) != 0) {
	bits = bits + (bits.Length==0 ? "" : " ") + "restriction";
      }
      serializer.emitAttribute("final", bits);
    }
    if (block != 0) {
      string bits = "";
      if ((block & SchemaType_Fields.DERIVATION_EXTENSION) != 0) {
	bits = "extension";
      }
      if ((block & SchemaType_Fields.DERIVATION_RESTRICTION) != 0) {
	bits = bits + (bits.Length == 0 ? "" : " ") + "restriction";
      }
      serializer.emitAttribute("block", bits);
    }
    serializer.emitAttribute("derivationMethod", getDerivationMethod() == SchemaType_Fields.DERIVATION_EXTENSION ? "extension" : "restriction");
    serializer.emitAttribute("abstract", (isAbstract() ? "true" : "false"));
    string variety;
    switch (this.variety) {
    case ComplexVariety.EMPTY:
      variety = "empty";
      break;
    case ComplexVariety.MIXED:
      variety = "mixed";
      break;
    case ComplexVariety.SIMPLE:
      variety = "simple";
      break;
    default:
      variety = "element-only";
      break;
    }
    serializer.emitAttribute("variety", variety);
    if (isSimpleContent()) {
      SimpleType simpleContentType = getSimpleContentType();
      serializer.emitAttribute("simpleType", serializer.getTypeLink(simpleContentType));
    }
    // Open content is written only in interleave or suffix mode with a wildcard present.
    if (!(openContentWildcard == null
	  || openContentMode==OpenContentVariety.ABSENT
	  || openContentMode==OpenContentVariety.NONE)) {
	string mode;
	switch (openContentMode) {
	case OpenContentVariety.INTERLEAVE:
	  mode = "interleave";
	  break;
	case OpenContentVariety.SUFFIX:
	  mode = "suffix";
	  break;
	default:
	  throw new IllegalStateException("openContent mode must be suffix or interleave");
	}

	string wildcard = serializer.getId(openContentWildcard, false);
	serializer.startElement("openContent");
	serializer.emitAttribute("mode", mode);
	serializer.emitAttribute("wildcard", wildcard);
	serializer.endElement();
      }
    getCombinedAttributeGroup().serializeContents(serializer);
    if (isComplexContent()) {

      Particle particle = getParticle();
      if (particle != null) {
	particle.serializeParticle(serializer);
      }
      // The machine is serialized only if it has an initial state.
      if (machine.getInitialState() != null) {
	machine.serialize(serializer);
      }
    }
    if (hasAssertions()) {
      foreach (var assertion in getAssertions()) {
	assertion.serialize(serializer);
      }
    }

    serializer.endElement();
  }

  
  /// 
  /// Get a representation of this schema component as a function item conforming
  /// with XSLT 3.0 saxon:schema-component function.
  /// @return a function conforming to the saxon:schema-component contract.
  /// 
  /*@NotNull*/
  public override Function getComponentAsFunction() {
    return getComponentAsFunction(this);
  }

      
  /// 
  /// Get a representation of this schema component as a function item conforming
  /// with XSLT 3.0 saxon:schema-component function.
  /// @param type The ComplexType
  /// @return a function conforming to the saxon:schema-component contract.
  /// 
  public static Function getComponentAsFunction(/*@NotNull*/ ComplexType type) {

    // The function answers property-name queries. Unknown names give the empty sequence.
    CallableDelegate.Lambda effect = (context, arguments) => {
      string property = arguments[0].head().getStringValue();      
      switch (property) {

      case "class": 
	return StringValue.bmp("Complex Type Definition");

      case "implementation":
	return new ObjectValue<ComplexType>(type);

      case "name": 
	if (type.isAnonymousType()) {
	  return EmptySequence.getInstance();
	} else {
	  return new StringValue(type.getName(), BuiltInAtomicType.NCNAME);
	}

      case "target namespace":
	if (type.isAnonymousType()) {
	  return EmptySequence.getInstance();
	} else {
	  return new AnyURIValue(type.getTargetNamespace());
	}
        
      case "base type definition":
	return type.getBaseType().getComponentAsFunction();

      case "final": {
	System.Collections.Generic.IList<AtomicValue> proh = new System.Collections.Generic.List<AtomicValue>();
	int bits = type.getFinalProhibitions();
	if ((bits & SchemaType_Fields.DERIVATION_RESTRICTION) != 0) {
	  proh.Add((AtomicValue)StringValue.bmp("restriction"));
	}
	if ((bits & SchemaType_Fields.DERIVATION_EXTENSION) != 0) {
	  proh.Add((AtomicValue)StringValue.bmp("extension"));
	}
	return new AtomicArray(proh);
      }

      case "context":
	if (type is UserComplexType) {
	  if (type.isAnonymousType()) {
	    // Should anonymous types have a context?
	    return EmptySequence.getInstance();
	  } else {
	    return EmptySequence.getInstance();
	  }
	} else {
	  return EmptySequence.getInstance();
	}

      case "derivation method":
	return new StringValue(type.getDerivationMethod() == SchemaType_Fields.DERIVATION_RESTRICTION ? "restriction" : "extension");

      case "abstract":
	return BooleanValue.@get(type.isAbstract());

      case "attribute uses": {
	if(type is UserComplexType) {
	  System.Collections.Generic.IList<Item> uses = new System.Collections.Generic.List<Item>();
	  foreach (AttributeUse use in ((UserComplexType)type).getAttributeGroup().getLocalAttributes()) {
	    uses.Add(use.getComponentAsFunction());
	  }
	  return SequenceExtent.makeSequenceExtent(uses);
	} else {
	  return EmptySequence.getInstance();
	}
      }

      case "attribute wildcard": {
	if(type is UserComplexType) {
	  return ((UserComplexType)type).getAttributeGroup().getLocalAttributeWildcard().getComponentAsFunction();
	} else {
	  return EmptySequence.getInstance();
	}
      }

      case "content type": {
	CallableDelegate contentType = new CallableDelegate(
	    (context2, arguments2) => 
	    {
	      string property2 = arguments2[0].head().getStringValue();
	      switch (property2) {
	      case "class":
		return StringValue.bmp("Content Type");

	      case "variety":
		switch (type.getVariety()) {
		case ComplexVariety.EMPTY:
		  return StringValue.bmp("empty");

		case ComplexVariety.ELEMENT_ONLY:
		  return StringValue.bmp("element-only");

		case ComplexVariety.MIXED:
		  return StringValue.bmp("mixed");

		default:
		  return StringValue.bmp("simple");
		}

	      case "particle":
		// Only mixed and element-only types have a particle. The cast assumes the type is a
		// UserComplexType.
		if (type.getVariety() == ComplexVariety.MIXED || type.getVariety() == ComplexVariety.ELEMENT_ONLY) {
		  return ((UserComplexType)type).getParticle().getComponentAsFunction();
		} else {
		  return EmptySequence.getInstance();
		}

	      case "open content":
		if (type is UserComplexType) {
		  UserComplexType ctype = (UserComplexType)type;
		  // Open content is reported only for interleave or suffix mode. The mode string is
		  // captured when the inner function is created.
		  string mode = ctype.getOpenContentModeString();
		  if ("interleave".Equals(mode)
		      || "suffix".Equals(mode)) {
		    CallableDelegate ocprop = new CallableDelegate(
							(context3, arguments3) => {
							  string property3 = arguments3[0].head().getStringValue();

							  switch (property3) {
							  case "class":
							    return StringValue.bmp("Open Content");
							  case "mode":
							    return new StringValue(mode);

							  case "wildcard":
							    return ctype.getOpenContentWildcard().getComponentAsFunction();
							  default:
							    return EmptySequence.getInstance();
							  }
							});
		    return new CallableFunction(1, ocprop,
							 SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
		  } else {
		    return EmptySequence.getInstance();
		  }
		} else {
		  return EmptySequence.getInstance();
		}

	      case "simple type definition":
		if (type.isSimpleContent()) {
		  return type.getSimpleContentType().getComponentAsFunction();
		} else {
		  return EmptySequence.getInstance();
		}
		
	      default:
		return EmptySequence.getInstance();
	      }
	    });
	return new CallableFunction(1, contentType, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
      }

      case "prohibited substitutions": {
	System.Collections.Generic.IList<AtomicValue> proh = new System.Collections.Generic.List<AtomicValue>();
	int bits = type.getBlock();
	if ((bits & SchemaType_Fields.DERIVATION_EXTENSION) != 0) {
	  proh.Add((AtomicValue)StringValue.bmp("extension"));
	}
	if ((bits & SchemaType_Fields.DERIVATION_RESTRICTION) != 0) {
	  proh.Add((AtomicValue)StringValue.bmp("restriction"));
	}
	return new AtomicArray(proh);
      }

      case "assertions":
	if (type is UserComplexType) {
	  System.Collections.Generic.IList<Item> assertions = new System.Collections.Generic.List<Item>();
	  foreach (Assertion assertion in ((UserComplexType)type).getAssertions()) {
	    assertions.Add(assertion.getComponentAsFunction());
	  }
	  return SequenceExtent.makeSequenceExtent(assertions);
	} else {
	  return EmptySequence.getInstance();
	}

      default:
	return EmptySequence.getInstance();
      }
    };
	  
    CallableDelegate managerFunction = new CallableDelegate(effect);
    return new CallableFunction(1, managerFunction, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
  }
}
}
