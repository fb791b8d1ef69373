using System;
using Saxon.Ejava.text;

namespace Saxon.Eej.expr.sort
{
	/// <summary>
	/// A CollationKey represents the collating key for a string, when using a particular
	/// collator indicated by its rules.
	/// </summary>
	public class UcaCollationKeyUsingIcu : CollationKey
	{
    /// <summary>
    /// All comparison, hashing and equality go through this ICU key.
    /// </summary>
    private readonly ICU4N.Text.CollationKey ucaKey;

    /// <summary>
    /// Create a UcaCollationKey for the given string and key.
    /// </summary>
    internal UcaCollationKeyUsingIcu(string source, byte[] key)
          : base(source)
    {
        // The key bytes must come from the collator that owns this key, or comparisons are
        // meaningless.
        this.ucaKey = new ICU4N.Text.CollationKey(source, key);
    }

    /// <summary>
    /// Return the underlying ICU collation key.
    /// </summary>
    public ICU4N.Text.CollationKey getKey()
    {
        return ucaKey;
	}

    /// <summary>
    /// Return a value indicating whether the UCA key is less than,
    /// greater than, or equal to the argument.
    /// </summary>
    /// <param name="target">the key to compare this key with</param>
    public override int compareTo(CollationKey target)
    {
        // The target must also be a UcaCollationKeyUsingIcu; any other key type throws an invalid
        // cast.
        return ucaKey.CompareTo(((UcaCollationKeyUsingIcu)target).getKey());
	}

    /// <summary>
    /// Return a byte array comprising the value of the key.
    /// </summary>
    public override byte[] toByteArray()
    {
        return ucaKey.ToByteArray();
	}

    /// <summary>
    /// Returns a hash code value for the object.
    /// </summary>
    public override int GetHashCode() => ucaKey.GetHashCode();

    /// <summary>
    /// Determines whether the specified object is equal to this object.
    /// </summary>
    public override bool Equals(object obj)
    {
        // Keys of any other type are never equal to this one, matching the ICU-based hash code.
        if (!(obj is UcaCollationKeyUsingIcu other))
            return false;
        return ucaKey.Equals(other.ucaKey);
    }
}
}
