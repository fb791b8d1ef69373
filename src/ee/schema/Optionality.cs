/*
 * Emulates a Java-style enum with three fixed instances. Each instance pairs a name with an
 * InnerEnum member and an ordinal drawn from a shared counter. values() returns the instances in
 * declaration order.
 */
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema
{
	public class Optionality
	{
		public static readonly Optionality REQUIRED = new Optionality("REQUIRED", InnerEnum.REQUIRED);
		public static readonly Optionality OPTIONAL = new Optionality("OPTIONAL", InnerEnum.OPTIONAL);
		public static readonly Optionality PROHIBITED = new Optionality("PROHIBITED", InnerEnum.PROHIBITED);

		private static readonly List<Optionality> valueList = new List<Optionality>();

		static Optionality()
		{
			valueList.Add(REQUIRED);
			valueList.Add(OPTIONAL);
			valueList.Add(PROHIBITED);
		}

		public enum InnerEnum
		{
			REQUIRED,
			OPTIONAL,
			PROHIBITED
		}

		public readonly InnerEnum innerEnumValue;
		public readonly string nameValue;
		public readonly int ordinalValue;
		public static int nextOrdinal = 0;

		public static IList<Optionality> values()
		{
			return valueList;
		}

		internal Optionality(string name, InnerEnum innerEnum)
		{
			nameValue = name;
			// Static field initializers run in textual order, so REQUIRED, OPTIONAL and PROHIBITED
			// receive ordinals 0, 1 and 2 before values() can be called.
			ordinalValue = nextOrdinal++;
			innerEnumValue = innerEnum;
		}


	}
}
