using System;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A transition of a content-model automaton: taken when an element matching its term (an
	/// element declaration or a wildcard) arrives, it leads to its target state. The particle
	/// is the one of the content model that the term came from.
	/// </summary>
	public class Edge
	{
		/// <summary>
		/// The particle paired with MaxOccursTerm in the alphabet of a machine; it stands for no
		/// particle of the content model.
		/// </summary>
		public static readonly Particle MAX_OCCURS_PARTICLE = new ElementWildcard(new Wildcard());

		private Term term;
		private Particle particle;
		private AutomatonState targetState;

		public void setTerm(Term term)
		{
			this.term = term;
		}

		public Term getTerm()
		{
			return term;
		}

		public void setParticle(Particle particle)
		{
			this.particle = particle;
		}

		public Particle getParticle()
		{
			return particle;
		}

		public void setTargetState(AutomatonState state)
		{
			targetState = state;
		}

		public AutomatonState getTargetState()
		{
			return targetState;
		}

		/// <summary>
		/// Follow this edge out of the given state and return the state reached. Counting states
		/// are returned wrapped in a CountingState holding the new count: a loop on a counting
		/// state adds one and fails once the maximum is exceeded, and on reaching the maximum the
		/// state's after-max edge is followed; leaving a counting state fails if its minimum count
		/// has not been reached.
		/// </summary>
		/// <exception cref="ValidationException">if the occurrence limits are not met</exception>
		public State makeTransition(State from)
		{
			if (from is CountingState cs) {
				AutomatonState current = cs.getState();
				int count = cs.getCounter();
				if (current == targetState) {
					int max = current.getMaxOccurs();
					int newCount = count + 1;
					if (max != -1 && newCount > max) {
						throw occurrenceError("Too many occurrences of " + describeTerm() +
								": at most " + max + " are allowed", "cvc-complex-type", "2.4");
					}
					if (max == -1 && newCount > Math.Max(current.getMinOccurs(), 1)) {
						// Beyond the minimum the exact count of an unbounded loop no longer matters.
						newCount = Math.Max(current.getMinOccurs(), 1);
					}
					if (max != -1 && newCount == max && current.getMaxTransition() != null) {
						return enter(current.getMaxTransition().getTargetState(), 0);
					}
					return new CountingState(current, newCount);
				}
				if (count < current.getMinOccurs()) {
					throw occurrenceError("Too few occurrences of the repeated element before " + describeTerm() +
							": at least " + current.getMinOccurs() + " are required", "cvc-complex-type", "2.4");
				}
			}
			State next = enter(targetState, 1);
			if (next is CountingState c2 && c2.getState().getMaxOccurs() == 1 && c2.getState().getMaxTransition() != null) {
				return enter(c2.getState().getMaxTransition().getTargetState(), 0);
			}
			return next;
		}

		private static State enter(AutomatonState target, int count)
		{
			if (target.requiresCounter()) {
				return new CountingState(target, count);
			}
			return target;
		}

		private ValidationException occurrenceError(string message, string section, string clause)
		{
			ValidationFailure failure = new ValidationFailure(message);
			failure.setConstraintReference(1, section, clause);
			return new ValidationException(failure);
		}

		private string describeTerm()
		{
			if (term is ElementDecl e) {
				return "element " + e.getDisplayName();
			}
			return "elements matching the wildcard";
		}

		/// <summary>
		/// Check, when a restricted type is compared with its base type, that the edge of the
		/// restricted type (other) is allowed by this edge of the base type.
		/// </summary>
		/// <returns>null if it is allowed; "No match" if the terms do not correspond; otherwise a
		/// description of the difference</returns>
		/// <exception cref="MissingComponentException">if a component needed for the check is missing</exception>
		public string matches(Edge other, SchemaCompiler compiler)
		{
			Term subTerm = other.getTerm();
			if (term is ElementDecl baseDecl) {
				if (!(subTerm is ElementDecl subDecl) || subDecl.getFingerprint() != baseDecl.getFingerprint()) {
					return "No match";
				}
				if (subDecl == baseDecl) {
					return null;
				}
				if (subDecl.isNillable() && !baseDecl.isNillable()) {
					return "The element is nillable in the restricted type but not in the base type.";
				}
				if (baseDecl.getFixedValue() != null) {
					var subFixed = subDecl.getFixedValueLexicalForm();
					if (subFixed == null || !subFixed.ToString().Equals(baseDecl.getFixedValueLexicalForm().ToString())) {
						return "The base type requires the fixed value " + baseDecl.getFixedValueLexicalForm() +
								" which the restricted type does not keep.";
					}
				}
				SchemaType subType = subDecl.getType();
				SchemaType baseType = baseDecl.getType();
				if (subType != null && baseType != null && subType != baseType) {
					try {
						subType.checkTypeDerivationIsOK(baseType, 0);
					} catch (SchemaException err) {
						return "The type of the element is not validly derived from its type in the base type: " + err.Message;
					}
				}
				return null;
			}
			if (term is Wildcard baseWildcard) {
				if (subTerm is ElementDecl subElement) {
					UserComplexType parent = other.getTargetState() == null ? null : other.getTargetState().getMachine().getComplexType();
					return baseWildcard.matches(subElement.getFingerprint(), true, compiler.getConfiguration(), parent)
							? null : "No match";
				}
				if (subTerm is Wildcard subWildcard) {
					if (!subWildcard.isSubset(baseWildcard, compiler.getConfiguration().getNamePool())) {
						return "The wildcard in the restricted type allows names that the base wildcard does not.";
					}
					return null;
				}
			}
			return "No match";
		}

		public override string ToString()
		{
			string target = targetState == null ? "?" : "" + targetState.stateNumber;
			if (term is ElementDecl e) {
				return "element " + e.getDisplayName() + " -> " + target;
			}
			if (term is MaxOccursTerm) {
				return "after max -> " + target;
			}
			return "wildcard -> " + target;
		}

		/// <summary>
		/// The term of the edge leaving a counting state once its maximum count is reached. There is
		/// one instance.
		/// </summary>
		public class MaxOccursTerm : Term
		{
			private static readonly MaxOccursTerm THE_INSTANCE = new MaxOccursTerm();

			private MaxOccursTerm() {}

			public static MaxOccursTerm getInstance()
			{
				return THE_INSTANCE;
			}
		}
	}
}
