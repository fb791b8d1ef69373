/*
 * Copies the matching flag and every captured group out of a RegexIterator when the object is
 * built. They stay readable after the base iterator moves on.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream
{
	public class ManualRegexIterator : ManualIterator, RegexIterator
	{
		private readonly bool currentItemMatches;
		private readonly UnicodeString[] groups;

		public ManualRegexIterator(RegexIterator @base) // Saxon.Hej.trans.XPathException
        {
			currentItemMatches = @base.isMatching();
			// The array has one slot more than the base group count; for example, 2 groups give 3
			// slots, indexes 0 through 2.
			groups = new UnicodeString[@base.getNumberOfGroups() + 1];
			for (int i=0; i<groups.Length; i++) {
				groups[i] = @base.getRegexGroup(i);
			}
		}

		public override StringValue next()
		{
			return (StringValue) base.next();
		}

		public int getNumberOfGroups()
		{
			return groups.Length;
		}

		public bool isMatching()
		{
			return currentItemMatches;
		}

		public UnicodeString getRegexGroup(int number)
		{
			// Out-of-range numbers, negative ones included, return an empty string and raise no
			// error.
			if (number >=0 && number < groups.Length) {
				return groups[number];
			} else {
				return EmptyUnicodeString.getInstance();
			}
		}

		public void processMatchingSubstring(RegexMatchHandler action)
		{
			throw new UnsupportedOperationException();
		}

	}
}
