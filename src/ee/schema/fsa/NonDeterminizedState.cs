using System.Collections.Generic;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A NonDeterminizedState is a state in the non-deterministic automaton
	/// used for modelling content models.
	/// </summary>
	public class NonDeterminizedState : AutomatonState
	{
		private IList<AutomatonState> lambdaTransitions;

		/// <summary>
		/// Create a state belonging to the given finite state automaton
		/// </summary>
		/// <param name="machine">the finite state automaton to which this state belongs</param>
		public NonDeterminizedState(FiniteStateMachine machine) : base(machine) {}

		/// <summary>
		/// Add a transition that relates to no input from the token stream. Processing consumes no input,
		/// and moves the automaton to the new state
		/// </summary>
		/// <param name="newState">the new state.</param>
		public void addLambdaTransition(AutomatonState newState)
		{
			// Reaching a final state through a lambda means this state may also finish. Final
			// status is copied when the edge is added, so the target must already be marked final.
			if (newState.isFinalState()) {
				setFinalState(true);
			}

			if (lambdaTransitions == null) {
				lambdaTransitions = new List<AutomatonState>(3);
			}
			// Duplicate targets are ignored, so the list stays a set.
			if (!lambdaTransitions.Contains(newState)) {
				lambdaTransitions.Add(newState);
			}
		}

		/// <summary>
		/// Get the target states of the lambda transitions out of this state. These are the transitions
		/// with no term, which can be followed without reading from the input.
		/// </summary>
		/// <returns> the list of target states of the lambda transitions, or null if there are none </returns>

		public IList<AutomatonState> getLambdaTransitions()
		{
			return lambdaTransitions;
		}

		public override void displayLambdaTransitions()
		{
			if (lambdaTransitions != null) {
				StringBuilder buff = new StringBuilder(64);
				buff.append("   lambda transitions -> ");
				for (int i = 0; i < lambdaTransitions.Count; i++) {
					buff.append("" + lambdaTransitions[i].stateNumber + (i < lambdaTransitions.Count - 1 ? ", " : ""));
				}
				System.Console.Error.WriteLine(buff.ToString());
			}
		}
	}
}
