using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// The purpose of this state is to represent the situation where an element has been
	/// accepted by the validator but checking is being continued against its successor states. These
	/// successor states are typically the suffix of the regular expression describing this
	/// level of the content model. However, in other cases the acceptance of an element will
	/// require code to search along lambda-transitions for a suffix: when this happens a
	/// pointer to a SuffixState will be returned.
	/// </summary>
	/// <remarks>
	/// This state is always final, and has no transitions and no wildcard edges.
	/// </remarks>
	public class SuffixState : State
	{
		/// <summary>
		/// This state only has a single instance
		/// </summary>
		private static readonly SuffixState THE_INSTANCE = new SuffixState();

		/// <summary>
		/// The constructor is private so that getInstance is the only way to obtain the state.
		/// Callers may therefore compare against it by reference.
		/// </summary>
		private SuffixState() {}

		/// <summary>
		/// Get the sole instance of this class
		/// </summary>
		/// <returns> the only existing instance of SuffixState </returns>

		public static SuffixState getInstance()
		{
			return THE_INSTANCE;
		}

		public Edge getTransition(int token, UserComplexType type)
		{
			return null;
		}

		public bool isFinalState()
		{
			return true;
		}

		public string listAllowedElements()
		{
			return "";
		}

		public Edge[] getWildcardEdges()
		{
			// A new empty array is returned on every call, so callers cannot share or alter a
			// common array.
			return new Edge[0];
		}

		public IEnumerable<Edge> getEdges()
		{
			return new List<Edge>();
		}
	}
}
