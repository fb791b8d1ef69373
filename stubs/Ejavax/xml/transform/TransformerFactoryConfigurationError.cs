// Plain stand-in for the runtime's javax.xml.transform.TransformerFactoryConfigurationError: only the members that src/ calls.
using System;

namespace Saxon.Ejavax.xml.transform
{
    /// <summary>
    /// Thrown when a processor factory cannot be configured or created.
    /// </summary>
    public class TransformerFactoryConfigurationError : Exception
    {
    }
}
