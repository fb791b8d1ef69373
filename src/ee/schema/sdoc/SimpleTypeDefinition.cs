using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema.sdoc
{
	/**
     * A user-defined simple type as defined in the schema. This is a compile time (sdoc)
     * object which is converted to a run-time representation for execution.
     */

	public class SimpleTypeDefinition : UserSimpleType
	{

		private bool isSimpleContent = false;

		/*@Nullable*/
		private TypeReference itemTypeReference;

		/*@Nullable*/
		private RegularExpression tokenSeparator;

		/*@Nullable*/
		private IList<TypeReference> members;

		/*@Nullable*/
		private UserSimpleType workingType;

		// the UserSimpleType object created during fixup (or afterwards) for an invalid
		// schema component, representing the effective type (not the user intention).

		/**
         * Create a SimpleTypeDefinition
         *
         * @param config the Configuration
         */

		public SimpleTypeDefinition(EnterpriseConfiguration config)
		{
			setConfiguration(config);
		}

		/**
         * Set the reference to the item type for a list type
         *
         * @param itemType the itemType to set
         */

		public void setItemTypeReference(TypeReference itemType)
		{
			itemTypeReference = itemType;
		}

		/**
         * Test whether this schema type is an atomic type
         * A user-defined type is atomic if it is a restriction of a built-in atomic type:
         * specifically, if it is a restriction (possibly indirectly) of a built-in atomic type,
         * and if its own variety is atomic.
         *
         * @return true if the type is an atomic type
         */

		public override bool isAtomicType()
		{
			// Atomic is defined by exclusion, so any definition that is not yet known to be a list
			// or a union reports atomic.
			return !isListType() && !isUnionType();
		}

		/**
         * Test whether this schema type is a list type
         * A user-defined type is a list type if it is a restriction of xs:anySimpleType, and if its own
		 * variety is list.
         *
         * @return true if the type is a list type
         */

		public override bool isListType()
		{
			// A list either has its own item type or inherits the list variety by restricting a
			// list base. The base cast assumes a restriction always has a simple base type.
			return (itemTypeReference != null) ||
				(getDerivationMethod() == RESTRICTION &&
				 getBaseTypeReference() != null &&
				 ((SimpleType)getBaseType()).isListType());
		}

		/**
         * Test whether this schema type is a union type
          * A user-defined type is a union type if it is a restriction of xs:anySimpleType, and if its own
		 * variety is union.
         *
         * @return true if the type is a union type
         */

		public override bool isUnionType()
		{
			return (members != null) ||
				(getDerivationMethod() == RESTRICTION &&
				 getBaseTypeReference() != null &&
				 ((SimpleType)getBaseType()).isUnionType());
		}

		/**
         * Mark this type as being a simple type definition at the outermost level of a complex
         * type definition.
         *
         * @param b true if this is the simple content of a complex type definition, false
         *          if it is a simpleType definition at the outermost level.
         */

		public void setIsSimpleContent(bool b)
		{
			isSimpleContent = b;
		}

		/**
         * Add a new member type of this union type
         *
         * @param memberType the member type to add
         */

		public void addMemberType(TypeReference memberType)
		{
			if (members == null)
			{
				members = new List<TypeReference>(5);
			}
			members.Add(memberType);
		}

		/**
         * Set the separator pattern applicable to a list type
         *
         * @param separator the separator separator character
         */

		public void setTokenSeparator(RegularExpression separator)
		{
			tokenSeparator = separator;
		}

		/**
         * Get the working type: that is, the type that should actually be used to perform validation
         *
         * @return the working type,
         * if the derivation method indicates that validation should be performed against a working type
         */

		/*@Nullable*/
		public UserSimpleType getWorkingType()
		{
			return workingType;
		}

		/**
         * Resolve all references within the object
         *
         * @param compiler the schema compiler
         * @return false if any references could not be resolved
         * @throws XPathException in the event of failure
         */

		public override bool fixup(SchemaCompiler compiler)
		{
			// The status doubles as a recursion guard. A type already being fixed up, or already
			// finished, returns true at once, so a cycle through base, item or member references
			// ends here instead of recursing forever.
			if (getFixupStatus() == SchemaValidationStatus.NOT_VALIDATED)
			{
				setFixupStatus(SchemaValidationStatus.VALIDATING);
			}
			else
			{
				return true;
			}
			// A definition without an explicit base defaults to xs:anySimpleType, with the target
			// set directly so the reference needs no resolution.
			if (getBaseTypeReference() == null)
			{
				TypeReference anyType = new TypeReference(StandardNames.XS_ANY_SIMPLE_TYPE,
													  compiler.getConfiguration(), this);
				anyType.setTarget(AnySimpleType.getInstance());
				setBaseTypeReference(anyType);
			}

			TypeReference baseTypeReference = getBaseTypeReference();
			if (baseTypeReference != null && !baseTypeReference.isResolved())
			{
				SchemaType baseType = (SchemaType)PreparedSchema.validateReference(baseTypeReference, compiler, true);
				if (baseType == null)
				{
					setFixupStatus(SchemaValidationStatus.INVALID);
					return false;
				}

				if (baseType is UserSchemaComponent)
				{
					if (!((UserSchemaComponent)baseType).fixup(compiler))
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}

					if (baseType is SimpleTypeDefinition)
					{
						// The reference is redirected to the base's working type, so that
						// derivation uses the compiled form rather than the compile-time
						// definition.
						SchemaType baseWorkingType = ((SimpleTypeDefinition)baseType).getWorkingType();
						if (baseWorkingType != null)
						{
							baseTypeReference.setTarget(baseWorkingType);
						}
					}
					else if (baseType.isComplexType())
					{
						if (isSimpleContent)
						{ // type is defined using xs:simpleContent
							if (((ComplexType)baseType).isSimpleContent())
							{
								if (baseType is UserComplexType)
								{
									TypeReference baseSimpleType = ((UserComplexType)baseType).getSimpleContentTypeReference();
									if (baseSimpleType != null)
									{
										PreparedSchema.validateReference(baseSimpleType, compiler, false);
										if (!baseSimpleType.isResolved())
										{
											setFixupStatus(SchemaValidationStatus.INVALID);
											return false;
										}
									}
									// For simple content, the base reference is replaced by the
									// simple content type of the complex base. This can be null if
									// the complex base carries none.
									setBaseTypeReference(baseSimpleType);
								}
							}
							else
							{
								compiler.error("A complex type with simple content " +
										Err.wrap(baseType.getDescription()) + " cannot have a type with complex content as its base type", this);
								setFixupStatus(SchemaValidationStatus.INVALID);
								setValidationStatus(SchemaValidationStatus.INVALID);
								return false;
							}
						}
						else
						{
							compiler.error("A simple type cannot have a complex type " +
									Err.wrap(baseType.getDescription()) + " as its base type", this);
							setFixupStatus(SchemaValidationStatus.INVALID);
							return false;
						}
					}
				}
			}

			// The item type and members are resolved before makeWorkingType, because that method
			// reads their targets directly through getTarget.
			if (itemTypeReference != null)
			{
				bool invalid = false;
				SchemaType itemType = (SchemaType)PreparedSchema.validateReference(itemTypeReference, compiler, false);
				if (itemType == null)
				{
					invalid = true;
				}
				else if (itemType is UserSchemaComponent)
				{
					if (!((UserSchemaComponent)itemType).fixup(compiler))
					{
						invalid = true;
					}

					else if (itemType is SimpleTypeDefinition)
					{
						SchemaType itemWorkingType = ((SimpleTypeDefinition)itemType).getWorkingType();
						if (itemWorkingType != null)
						{
							itemTypeReference.setTarget(itemWorkingType);
						}
					}
					else if (itemType.isComplexType())
					{
						invalid = true;
						compiler.error("A list type cannot have a complex type " +
								Err.wrap(itemType.getDescription()) + " as its item type", this);
					}
				}
				if (invalid)
				{
					// An unusable item type still gets a list working type. It is given a
					// substitute item reference, so callers of getWorkingType never receive null
					// for a list that failed fixup.
					UserListType workingType = makeListType();
					workingType.setItemTypeReference(new TypeReference(StandardNames.XS_ERROR,
																	   getConfiguration(), this));
					this.workingType = workingType;
					setFixupStatus(SchemaValidationStatus.INVALID);
					return false;
				}
			}

			if (members != null)
			{
				// Processing stops at the first unresolved or complex member, so later members are
				// not checked.
				foreach (TypeReference mem in members)
				{
					SchemaType member = (SchemaType)PreparedSchema.validateReference(mem, compiler, false);
					if (member == null)
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}

					if (member is SimpleTypeDefinition)
					{
						if (!((SimpleTypeDefinition)member).fixup(compiler))
						{
							setFixupStatus(SchemaValidationStatus.INVALID);
							return false;
						}
						SchemaType memberWorkingType = ((SimpleTypeDefinition)member).getWorkingType();
						if (memberWorkingType != null)
						{
							mem.setTarget(memberWorkingType);
						}
					}
					else if (member.isComplexType())
					{
						compiler.error("A member of a union type cannot be a complex type " +
								member.getDescription(), this);
						setFixupStatus(SchemaValidationStatus.INVALID);
						return false;
					}
				}
			}

			// At this point, unless the method returned already, the type is validated insofar
			// as it's constituent parts are accepted, but we haven't built the working type from its base etc

			if (makeWorkingType(compiler))
			{
				// When makeWorkingType succeeds it has already set VALIDATED, so this assignment
				// repeats that result.
				setFixupStatus(SchemaValidationStatus.VALIDATED);
				return true;
			}
			else
			{
				// Unlike the other failure exits, this also marks the validation status INVALID,
				// which validateContent then reports as a failure instead of throwing.
				setFixupStatus(SchemaValidationStatus.INVALID);
				setValidationStatus(SchemaValidationStatus.INVALID);
				return false;
			}
		}

		/// <summary>
		/// Builds the run-time type (list, union or atomic) that validation delegates to. A working
		/// type is stored even when the definition is invalid, so later callers see the effective
		/// type rather than a null. Returns false whenever this definition ends up INVALID.
		/// </summary>
		private bool makeWorkingType(SchemaCompiler compiler)
		{
			if (getDerivationMethod() == LIST)
			{
				bool invalid = false;
				if (checkFacetsForListType(compiler))
				{
					SimpleType itemType = (SimpleType)itemTypeReference.getTarget();
					if (!itemType.allowsDerivation(LIST))
					{
						invalid = true;
						compiler.error("The item type of the list type " + getDescription() +
								" disallows derivation by list", this);
					}
					if (itemType is ListType)
					{
						invalid = true;
						compiler.error("The item type of the list type " + getDescription() +
								" is itself a list type", this);
					}
					if (itemType == BuiltInAtomicType.ANY_ATOMIC || itemType == AnySimpleType.getInstance())
					{
						invalid = true;
						compiler.error("The item type of the list type " + getDescription() +
								" must not be xs:anySimpleType or xs:anyAtomicType", this);
					}
				}
				else
				{
					invalid = true;
				}

				UserListType t = makeListType();
				workingType = t;
				if (invalid)
				{
					// The declared item reference is replaced only in the invalid case. Every
					// failed check above therefore still yields a list working type, and the
					// method returns false.
					t.setItemTypeReference(new TypeReference(StandardNames.XS_ERROR, getConfiguration(), this));
					return false;
				}
				else
				{
					t.setItemTypeReference(itemTypeReference);
				}
			}
			else if (getDerivationMethod() == UNION)
			{
				if (members == null)
				{
					members = new List<TypeReference>();
				}
				if (members.Count == 0)
				{
					compiler.error("The union type " + getDescription() + " has no members", this);
					setFixupStatus(SchemaValidationStatus.INVALID);
					// A placeholder member is added so that the loop below and makeUnionType
					// always have at least one member. The status is already INVALID, so the
					// method still returns false.
					members.Add(new TypeReference(StandardNames.XS_ERROR, getConfiguration(), this));
				}
				foreach (TypeReference mem in members)
				{
					SimpleType memberType = (SimpleType)mem.getTarget();
					if (!memberType.allowsDerivation(UNION))
					{
						compiler.error("The member type " + memberType.getDescription() +
								" of the type " + getDescription() + " disallows derivation by union", this);
						setFixupStatus(SchemaValidationStatus.INVALID);
						// The member is redirected to ErrorType rather than dropped. The union
						// keeps its member count while the definition is marked invalid.
						mem.setTarget(ErrorType.getInstance());
					}
				}
				if (!checkFacetsForUnionType(compiler))
				{
					setFixupStatus(SchemaValidationStatus.INVALID);
				}
				UserUnionType t = makeUnionType();
				t.setMemberTypeReferences(members);
				workingType = t;
				// Errors in the union branch only set the status, so every member is checked and
				// reported before the result is returned.
			}
			else
			{
				// this must be restriction
				SchemaType baseType = getBaseType();
				if (!baseType.allowsDerivation(RESTRICTION))
				{
					compiler.error("The base type of the type " + getDescription() +
							" disallows derivation by restriction", this);
					setFixupStatus(SchemaValidationStatus.INVALID);
				}

				// we now want to get a working type and if it's a Simple Type from a schema,
				// then make sure its workingType is built

				if (baseType is SimpleTypeDefinition)
				{
					// A working type built by an earlier fixup is preferred over the definition
					// itself, because that is the object that holds the merged facets.
					if (((SimpleTypeDefinition)baseType).workingType != null)
					{
						baseType = ((SimpleTypeDefinition)baseType).workingType;
					}
					else if (baseType.getValidationStatus() == SchemaValidationStatus.INVALID ||
							((SimpleTypeDefinition)baseType).getFixupStatus() == SchemaValidationStatus.INVALID)
					{
						setFixupStatus(SchemaValidationStatus.INVALID);
					}
					else
					{
						((SimpleTypeDefinition)baseType).makeWorkingType(compiler);
						baseType = ((SimpleTypeDefinition)baseType).workingType;
					}
				}

				if (baseType != null
					&& baseType.getFingerprint() == StandardNames.XS_ANY_SIMPLE_TYPE
					&& !getTypeName().hasURI(NamespaceConstant.SCHEMA))
				{
					compiler.error("A simple type cannot be derived by restricting xs:anySimpleType", this);
					setFixupStatus(SchemaValidationStatus.INVALID);
					// After the error, xs:string is substituted as the base. This lets the atomic
					// working type below still be built, which keeps later steps from failing on a
					// missing base.
					setBaseTypeReference(new TypeReference(BuiltInAtomicType.STRING.getFingerprint(), getConfiguration(), this));
				}

				if (baseType != null
					&& baseType.getFingerprint() == StandardNames.XS_ANY_ATOMIC_TYPE
					&& !getTypeName().hasURI(NamespaceConstant.SCHEMA))
				{
					compiler.error("A simple type cannot be derived by restricting xs:anyAtomicType", this);
					setFixupStatus(SchemaValidationStatus.INVALID);
					setBaseTypeReference(new TypeReference(BuiltInAtomicType.STRING.getFingerprint(), getConfiguration(), this));
				}

				// Merge the facets of this type with those of the ancestors. If this type is
				// a union type, this has been done already when constructing the working type from the members

				if (baseType is SimpleType)
				{
					try
					{
						checkFacetsForRestrictedType((SimpleType)baseType, compiler);
					}
					catch (Exception e) when (e is SchemaException || e is ValidationException)
					{
						compiler.error(e.Message, this);
						setFixupStatus(SchemaValidationStatus.INVALID);
						setFacetList(new List<Facet>());
					}

					// Both tests are needed because a list base may be a built-in ListType or a
					// user type whose variety is list.
					if (baseType is ListType || ((SimpleType)baseType).isListType())
					{
						if (!checkFacetsForListType(compiler))
						{
							setFixupStatus(SchemaValidationStatus.INVALID);
						}
						UserListType workingType = makeListType();
						// A user list base passes on its item reference and separator. A built-in
						// list base gives only its item type's fingerprint, which is re-resolved
						// through a new reference.
						if (baseType is UserListType)
						{
							workingType.setItemTypeReference(((UserListType)baseType).getItemTypeReference());
							workingType.inheritSeparator((UserListType)baseType);
						}
						else
						{
							workingType.setItemTypeReference(new TypeReference(
									((ListType)baseType).getItemType().getFingerprint(), compiler.getConfiguration(), this));
						}
						this.workingType = workingType;
					}
					else if (baseType is UserUnionType || ((SimpleType)baseType).isUnionType())
					{
						if (!checkFacetsForUnionType(compiler))
						{
							setFixupStatus(SchemaValidationStatus.INVALID);
						}
						UserUnionType t = makeUnionType();
						if (baseType is UserUnionType)
						{
							t.setMemberTypeReferences(((UserUnionType)baseType).getMemberTypeReferences());
						}
						else if (baseType is SimpleTypeDefinition)
						{
							t.setMemberTypeReferences(((SimpleTypeDefinition)baseType).members);
						}
						workingType = t;
					}
				}
			}

			// Still null here means the branch above produced neither a list nor a union. This
			// covers a restriction of an atomic base, and also the case where the base's working
			// type could not be built.
			if (workingType == null)
			{
				// the working type couldn't be constructed from the base types, so it's atomic.
				// We construct a definition for the relevant primitive type.
				// We should really do this fixup when we preprocess the atomic restriction, but
				// we can't be sure the base type has been fully fixed up at that time.

				UserAtomicType t = new UserAtomicType(getConfiguration());
				t.setBaseTypeReference(getBaseTypeReference());
				t.setDerivationMethod(getDerivationMethod());
				t.setTypeName(getTypeName(), getFingerprint());
				t.setFacetList(getLocalFacetList());
				t.convertFacetValues();
				t.setFinalProhibitions(finalProhibitions);
				t.setSystemId(getSystemId());
				t.setLineNumber(getLineNumber());
				t.setGeneratedId(getGeneratedId());
				t.setContainingDeclaration(getContainingDeclarationName(), containingDeclarationIsElement());
				t.setExtendedTypes(extendedTypes);
				t.setRedefinitionLevel(getRedefinitionLevel());
				t.setSchemaDocumentURI(getSchemaDocumentURI());
				workingType = t;
			}

			// merge enumeration facets if they are both enumeration facets. The approach
			// here means an enumeration simple type cannot be further restricted.

			workingType.mergeEnumerationFacets(compiler);
			// The returned list is discarded. The call is made only so the working type computes
			// and caches its extended facet list now.
			workingType.getExtendedFacetList();  // needed for cacheing

			workingType.setContextComponent(getContextComponent());

			// Either source of invalidity fails the build. This covers errors already recorded on
			// this definition, as well as errors found on the working type itself.
			if (workingType.getValidationStatus() == SchemaValidationStatus.INVALID || getFixupStatus() == SchemaValidationStatus.INVALID)
			{
				setFixupStatus(SchemaValidationStatus.INVALID);
				return false;
			}
			else
			{
				setFixupStatus(SchemaValidationStatus.VALIDATED);
			}

			// Make sure every anonymous type is in the list of global types

			if (getName() == null)
			{
				// Anonymous types have no name to be found by. Registering them with the
				// super-schema makes sure every working type can be reached from the global list.
				getConfiguration().getSuperSchema().addAnonymousType(workingType);
			}
			return true;
		}

		private UserUnionType makeUnionType()
		{
			UserUnionType t = new UserUnionType(getConfiguration());
			t.setBaseTypeReference(getBaseTypeReference());
			t.setDerivationMethod(getDerivationMethod());
			t.setTypeName(getTypeName(), getFingerprint());
			t.setFacetList(getLocalFacetList());
			t.convertFacetValues();
			t.setFinalProhibitions(finalProhibitions);
			t.setSystemId(getSystemId());
			t.setLineNumber(getLineNumber());
			t.setGeneratedId(getGeneratedId());
			t.setContainingDeclaration(getContainingDeclarationName(), containingDeclarationIsElement());
			t.setExtendedTypes(extendedTypes);
			t.setRedefinitionLevel(getRedefinitionLevel());
			t.setSchemaDocumentURI(getSchemaDocumentURI());
			return t;
		}

		private UserListType makeListType()
		{
			UserListType t = new UserListType(getConfiguration());
			t.setBaseTypeReference(getBaseTypeReference());
			t.setDerivationMethod(getDerivationMethod());
			t.setTypeName(getTypeName(), getFingerprint());
			t.setFacetList(getLocalFacetList());
			t.convertFacetValues();
			t.setFinalProhibitions(finalProhibitions);
			t.setSystemId(getSystemId());
			t.setLineNumber(getLineNumber());
			t.setGeneratedId(getGeneratedId());
			t.setContainingDeclaration(getContainingDeclarationName(), containingDeclarationIsElement());
			t.setExtendedTypes(extendedTypes);
			t.setRedefinitionLevel(getRedefinitionLevel());
			t.setSchemaDocumentURI(getSchemaDocumentURI());
			t.setTokenSeparator(tokenSeparator);
			return t;
		}



		/// <summary>
		/// Rejects the numeric-range and digit facets on a list. The check stops at the first
		/// offending facet, so only one error is reported.
		/// </summary>
		private bool checkFacetsForListType(SchemaCompiler compiler)
		{
			foreach (Facet f in getLocalFacetList())
			{
				System.Type facetClass = f.GetType();
				if (facetClass.Equals(typeof(MaxExclusiveFacet))
					|| facetClass.Equals(typeof(MaxInclusiveFacet))
					|| facetClass.Equals(typeof(MinExclusiveFacet))
					|| facetClass.Equals(typeof(MinInclusiveFacet))
					|| facetClass.Equals(typeof(TotalDigitsFacet))
					|| facetClass.Equals(typeof(FractionDigitsFacet)))
				{
					compiler.error("The " + facetClass + " facet is not allowed on the list type " +
							getDescription(), this);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only pattern, enumeration and assertion facets are allowed on a union. Any other facet
		/// fails the check at its first occurrence.
		/// </summary>
		private bool checkFacetsForUnionType(SchemaCompiler compiler)
		{
			foreach (Facet f in getLocalFacetList())
			{
				var facetClass = f.GetType();
				if (!facetClass.Equals(typeof(PatternFacet))
					&& !facetClass.Equals(typeof(EnumerationFacet))
					&& !facetClass.Equals(typeof(AssertionFacet)))
				{
					compiler.error("The " + f.getName() + " facet is not allowed on the union type " +
							getDescription(), this);
					return false;
				}
			}
			return true;
		}

		private void checkFacetsForRestrictedType(SimpleType baseType, SchemaCompiler compiler)
		{
			foreach (Facet f in getLocalFacetList())
			{
				f.checkFacetRestriction(this, baseType, compiler);
			}
		}

		/**
         * Validate the type (most of which has already been done by fixup)
         *
         * @param compiler Used to report errors
         * @return true if this SchemaElement is valid
         * @throws XPathException if some error happens
         */
		public override bool validate(SchemaCompiler compiler)
		{
			// Without a working type the definition counts as invalid.
			return workingType != null && workingType.validate(compiler);
		}

		/**
         * Get the typed value of a value that has been validated against this type
         *
         * @param value    the value to be converted
         * @param resolver NamespaceResolver used to resolve any namespace prefixes in
         *                 the value (e.g. for types derived from QName or NOTATION)
         * @param rules    the conversion rules associated with the configuration.
         * @return the typed value
         * @throws UnsupportedOperationException if the working type has not been built
         */
		public override AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules)
		{
			if (workingType != null)
			{
				return workingType.getTypedValue(value, resolver, rules);
			}
			else
			{
				throw new UnsupportedOperationException(getUnresolvedMessage());
			}
		}

		/**
         * Ask whether this Schema component is a built-in type
         *
         * @return true if this type is a built-in type
         */
		public override bool isBuiltInType()
		{
			return false;
		}

		/**
         * Ask whether the type of the context item is namespace-sensitive. When the type of the context
         * item is namespace-sensitive, the context item cannot be used in a streamed path expression that
         * selects nodes using a name test
         *
         * @return true if the type of the context item is namespace-sensitive
         */
		public override bool isNamespaceSensitive()
		{
			throw new UnsupportedOperationException(getUnresolvedMessage());
		}

		/**
         * Validate that a primitive (atomic) value conforms to the content type of this simple type.
         * This class handles this simple content type itself, delegating to the primitive type
         * object to check primitive types against their particular constraints
         *
         * @param value       The value to be checked
         * @param nsResolver  Used to resolve prefixes in a QName, if the value is a QName
         * @param rules  the conversion rules to be applied
         * @return null if validation succeeds, or a ValidationFailure indicating the reasonm for failure if validation
         *         fails
         * @throws UnsupportedOperationException if the working type has not been built and the type is not invalid
         */
		public override ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules)
		{
			// With no working type, an invalid definition yields a failure result. Any other state
			// means fixup never ran, so the call throws.
			if (workingType != null)
			{
				return workingType.validateContent(value, nsResolver, rules);
			}
			else if (getValidationStatus() == SchemaValidationStatus.INVALID)
			{
				return new ValidationFailure("Cannot validate value, because simple type definition is invalid");
			}
			else
			{
				throw new UnsupportedOperationException(getUnresolvedMessage());
			}
		}

		/**
         * Serialize for debug purposes
         *
         * @param serializer The serializer used to display the schema components in the compiled package file
         * @throws UnsupportedOperationException if the working type has not been built
         */
		public override void serialize(SchemaModelSerializer serializer)
		{
			if (workingType != null)
			{
				workingType.serialize(serializer);
			}
			else
			{
				throw new UnsupportedOperationException(getUnresolvedMessage());
			}
		}

		/**
         * Serialize variety of this SimpleType World class
         *
         * @param serializer used to display the schema components in the compiled package file
         * @throws UnsupportedOperationException always (we cannot do it at this level)
         */
		protected internal override void serializeVariety(SchemaModelSerializer serializer)
		{
			throw new UnsupportedOperationException(getUnresolvedMessage());
		}

		private String getUnresolvedMessage()
		{
			return "SimpleTypeDefinition " + this +
					" should have been resolved by now (" +
					getDescription() + ") #" +
					getFingerprint() + ": " + getNamePool().getClarkName(getFingerprint());
		}


	}

}
