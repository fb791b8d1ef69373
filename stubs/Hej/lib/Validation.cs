// Plain stand-in for the core engine's Validation: only the members that src/ calls.
using System;

namespace Saxon.Hej.lib
{
    /// <summary>Codes for the schema validation modes, and their names.</summary>
    public static class Validation
    {
        public const int INVALID = -1;
        public const int DEFAULT = 0;
        public const int STRICT = 1;
        public const int LAX = 2;
        public const int PRESERVE = 3;
        /// <summary>Strip and skip are the same mode: type annotations are removed.</summary>
        public const int STRIP = 4;
        public const int SKIP = 4;
        public const int BY_TYPE = 8;

        /// <summary>The code for a mode name ("strict", "lax", "preserve", "strip", "skip"), or INVALID.</summary>
        public static int getCode(string value)
        {
            switch (value == null ? null : value.Trim())
            {
                case "strict":
                    return STRICT;
                case "lax":
                    return LAX;
                case "preserve":
                    return PRESERVE;
                case "strip":
                case "skip":
                    return STRIP;
                default:
                    return INVALID;
            }
        }

        /// <summary>The name of a mode code.</summary>
        public static string describe(int validation)
        {
            switch (validation)
            {
                case STRICT:
                    return "strict";
                case LAX:
                    return "lax";
                case PRESERVE:
                    return "preserve";
                case STRIP:
                    return "skip";
                case BY_TYPE:
                    return "by type";
                case DEFAULT:
                    return "default";
                default:
                    return "invalid";
            }
        }
    }
}
