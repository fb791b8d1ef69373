using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A state of a content-model automaton as seen by a validator: it gives the transition for an
	/// element name, says whether the content may end here, and lists its outgoing edges.
	/// </summary>
	public interface State
	{
		/// <summary>
		/// The edge to follow when an element with the given fingerprint arrives, or null if the
		/// element is not allowed here. Specific element edges are tried before wildcard edges.
		/// </summary>
		Edge getTransition(int token, UserComplexType type);

		/// <summary>Whether the content may end in this state.</summary>
		bool isFinalState();

		/// <summary>A description of the elements allowed in this state, for error messages.</summary>
		string listAllowedElements();

		/// <summary>The edges of this state whose terms are wildcards.</summary>
		Edge[] getWildcardEdges();

		/// <summary>All edges out of this state: element edges first, then wildcard edges.</summary>
		IEnumerable<Edge> getEdges();
	}
}
