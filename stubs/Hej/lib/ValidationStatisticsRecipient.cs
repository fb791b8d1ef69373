// Plain stand-in for the core engine's ValidationStatisticsRecipient interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.type;

namespace Saxon.Hej.lib
{
    /// <summary>Is told, at the end of a validation, how often each schema component was used.</summary>
    public interface ValidationStatisticsRecipient
    {
    }
}
