// Plain stand-in for the core engine's Numberer_en class: only the members that src/ uses.
using System;

namespace Saxon.Hej.expr.number
{
    /// <summary>Stand-in for the English numberer: the names of months and days, cut to fit a width.</summary>
    public class Numberer_en
    {
        private static readonly string[] englishMonths = {
            "January", "February", "March", "April", "May", "June",
            "July", "August", "September", "October", "November", "December"
        };

        private static readonly string[] englishDays = {
            "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"
        };

        private static string fit(string name, int minWidth, int maxWidth)
        {
            if (name.Length > maxWidth)
            {
                name = name.Substring(0, Math.Min(name.Length, Math.Max(maxWidth, 3)));
            }
            while (name.Length < minWidth)
            {
                name = name + " ";
            }
            return name;
        }

        /// <summary>The name of a month (1 = January).</summary>
        public virtual string monthName(int month, int minWidth, int maxWidth)
        {
            return fit(englishMonths[month - 1], minWidth, maxWidth);
        }

        /// <summary>The name of a day of the week (1 = Monday).</summary>
        public virtual string dayName(int day, int minWidth, int maxWidth)
        {
            return fit(englishDays[day - 1], minWidth, maxWidth);
        }
    }
}
