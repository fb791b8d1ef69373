/*
 * Abstract base for content-model particles. It holds the minOccurs/maxOccurs bounds, where -1
 * means unbounded, and a vulnerable flag. It declares the operations that subclasses supply for
 * fixup, validation, compilation, element lookup and serialization. computeParticleCardinality
 * maps an occurrence range onto a static-cardinality code. getComponentAsFunction exposes the
 * particle's properties through a one-argument function item keyed by property name.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.z;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
	public abstract class Particle : SimpleComponentReference, UserSchemaComponent, SchemaComponent
	{

		/// <summary>
		/// Both bounds default to 1. A maxOccurs of UNBOUNDED (-1) means no upper limit, so code
		/// that reads maxOccurs as a count must check for it first.
		/// </summary>
		private int maxOccurs = 1;
		private int minOccurs = 1;
		public const int UNBOUNDED = -1;

		/// <summary>
		/// Changed only through setVulnerable; markVulnerableSubParticles does nothing here and is
		/// left for subclasses to override.
		/// </summary>
		private bool vulnerable = false;

		public abstract Term getTerm();

		public int getMaxOccurs()
		{
			return maxOccurs;
		}

		public int getMinOccurs()
		{
			return minOccurs;
		}

		public abstract bool containsElementWildcard();

		public abstract void gatherAllPermittedElements(IntHashSet result, bool ignoreWildcards);

		public abstract int getElementParticleCardinality(int elementName);

		public abstract bool isEmptiable();

		public abstract SchemaType getElementParticleType(int fingerprint);

		public abstract override bool fixup(SchemaCompiler compiler);

		public abstract override bool validate(SchemaCompiler compiler);

		public abstract void compile(SchemaCompiler compiler);

		public abstract bool isPointless(ModelGroup container);

		public void setMaxOccurs(int maxOccurs)
		{
			this.maxOccurs = maxOccurs;
		}

		public void setMinOccurs(int minOccurs)
		{
			this.minOccurs = minOccurs;
		}

		public void setVulnerable(bool vulnerable)
		{
			this.vulnerable = vulnerable;
		}

		public virtual void markVulnerableSubParticles()
		{
		}

		public bool isVulnerable()
		{
			return vulnerable;
		}

		/// <summary>
		/// Examples: (1, UNBOUNDED) gives one-or-more, (0, 5) zero-or-more, (0, 1) zero-or-one, (1,
		/// 1) exactly one. A maxOccurs of 0 gives 0. In the many branch only a minOccurs of 0
		/// gives zero-or-more; any other minOccurs, including 2, gives one-or-more.
		/// </summary>
		public static int computeParticleCardinality(int minOccurs, int maxOccurs)
		{
			// UNBOUNDED is tested explicitly because -1 would otherwise fall through to the final
			// branch and yield 0.
			if (maxOccurs == UNBOUNDED || maxOccurs > 1)
			{
				if (minOccurs != 0)
				{
					return StaticProperty.ALLOWS_ONE_OR_MORE;
				}
				else
				{
					return StaticProperty.ALLOWS_ZERO_OR_MORE;
				}
			}
			else if (maxOccurs == 1)
			{
				if (minOccurs == 0)
				{
					return StaticProperty.ALLOWS_ZERO_OR_ONE;
				}
				else
				{
					return StaticProperty.EXACTLY_ONE;
				}
			}
			else
			{
				// Reached for a maxOccurs of 0 or for any negative value other than UNBOUNDED,
				// giving 0 with no cardinality bits set.
				return 0;
			}
		}

		public abstract void serializeParticle(SchemaModelSerializer serializer);

		public override Function getComponentAsFunction()
		{
			Particle thisParticle = this;
			Callable callable = new CallableDelegate(
				(context, arguments) => handleCall(arguments[0].head().getStringValue()));

			CallableFunction fn = new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
			return fn;

			Sequence handleCall(string prop)
			{
				switch (prop)
				{
					case "class":
						return StringValue.bmp("Particle");
					case "implementation":
						return new ObjectValue<Particle>(thisParticle);
					case "min occurs":
						return new Int64Value(getMinOccurs(), BuiltInAtomicType.NON_NEGATIVE_INTEGER, false);
					case "max occurs":
						// Any negative maxOccurs, not only UNBOUNDED, is reported as the string
						// "unbounded" instead of an integer.
						if (getMaxOccurs() < 0)
						{
							return StringValue.bmp("unbounded");
						}
						else
						{
							return new Int64Value(getMaxOccurs(), BuiltInAtomicType.NON_NEGATIVE_INTEGER, false);
						}
					case "term":
						// Returns the term's own function item, so a caller can move from the
						// particle into the term's properties; the cast requires the term to be a
						// SchemaComponent.
						return ((SchemaComponent)getTerm()).getComponentAsFunction();
					default:
						return EmptySequence.getInstance();
				}
			}
		}
	}
}
