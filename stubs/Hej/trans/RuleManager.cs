// Plain stand-in for the core engine's RuleManager: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.trans
{
    /// <summary>The modes of a stylesheet package: the unnamed mode and the named ones, made on demand.</summary>
    public class RuleManager
    {
        private readonly Configuration config;
        private readonly CompilerInfo compilerInfo;
        private readonly SimpleMode unnamedMode;
        private readonly Dictionary<StructuredQName, Mode> modes = new Dictionary<StructuredQName, Mode>();

        public SimpleMode getUnnamedMode()
        {
            return unnamedMode;
        }

        public IEnumerable<Mode> getAllNamedModes()
        {
            return modes.Values;
        }

        /// <summary>The mode with the given name (null or the unnamed-mode name gives the unnamed mode); if asked, a missing mode is created.</summary>
        public Mode obtainMode(StructuredQName modeName, bool createIfAbsent)
        {
            if (modeName == null || modeName.Equals(Mode.UNNAMED_MODE_NAME))
            {
                return unnamedMode;
            }
            if (!modes.TryGetValue(modeName, out Mode m) && createIfAbsent)
            {
                m = config.makeMode(modeName, compilerInfo);
                modes[modeName] = m;
            }
            return m;
        }
    }
}
