using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A counting state of an automaton together with the number of occurrences of its looping
	/// term seen so far. Validation holds one of these, rather than the shared state itself,
	/// so that every element being validated keeps its own count.
	/// </summary>
	public class CountingState : State
	{
		private readonly AutomatonState state;
		private readonly int counter;

		/// <summary>Wrap the counting state with the count reached so far.</summary>
		public CountingState(AutomatonState state, int counter)
		{
			this.state = state;
			this.counter = counter;
		}

		/// <summary>The shared state that is being counted.</summary>
		public AutomatonState getState()
		{
			return state;
		}

		public int getCounter()
		{
			return counter;
		}

		public Edge getTransition(int token, UserComplexType type)
		{
			return state.getTransition(token, type);
		}

		/// <summary>Final when the state may end and the minimum count has been reached.</summary>
		public bool isFinalState()
		{
			return state.isConditionallyFinalState() && counter >= state.getMinOccurs();
		}

		public string listAllowedElements()
		{
			return state.listAllowedElements();
		}

		public Edge[] getWildcardEdges()
		{
			return state.getWildcardEdges();
		}

		public IEnumerable<Edge> getEdges()
		{
			return state.getEdges();
		}

		public override bool Equals(object obj)
		{
			return obj is CountingState other && other.state == state && other.counter == counter;
		}

		public override int GetHashCode()
		{
			return state.GetHashCode() ^ (counter * 31);
		}
	}
}
