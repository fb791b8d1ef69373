/*
 * An immutable pair of a streaming posture and a sweep. It has value equality, so pairs can be
 * compared or used as hash keys. Three frequently used combinations are shared as static
 * constants.
 */
using System;

namespace Saxon.Eej.ee.stream
{

	/// <summary>
	/// Composite class to represent the streaming posture and sweep together as a single entity
	/// </summary>
	public class PostureAndSweep
	{

		public static readonly PostureAndSweep ROAMING_AND_FREE_RANGING = new PostureAndSweep(Posture.ROAMING, Sweep.FREE_RANGING);
		public static readonly PostureAndSweep GROUNDED_AND_MOTIONLESS = new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
		public static readonly PostureAndSweep CLIMBING_AND_MOTIONLESS = new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);

		private readonly Posture posture;
		private readonly Sweep sweep;

		public PostureAndSweep(Posture posture, Sweep sweep)
		{
			this.posture = posture;
			this.sweep = sweep;
		}

		public Posture getPosture()
		{
			return posture;
		}

		public Sweep getSweep()
		{
			return sweep;
		}

		public override int GetHashCode()
		{
			// The posture hash is shifted left 16 bits before the XOR, so the two parts are not
			// simply folded onto the same bits.
			return (posture.GetHashCode() << 16) ^ sweep.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			// Equal only for another PostureAndSweep with equal posture and sweep. A null argument
			// fails the type test and gives false.
			return obj is PostureAndSweep && ((PostureAndSweep)obj).posture.Equals((Object)posture) &&
			       ((PostureAndSweep)obj).sweep.Equals((Object)sweep);
		}

		public override String ToString()
		{
			return posture + " and " + sweep;
		}



	}
}
