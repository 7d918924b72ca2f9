using System;
using System.Collections.Generic;
using System.Linq;

namespace IDEA.CommonModels.Utilities
{
    public static class NameDataUtlities
    {
        /// <summary>
        /// Returns the name itself when none of the existing names equals it, otherwise the name
        /// followed by the lowest number in brackets that makes it unique, e.g. "Line A (2)".
        /// Names are compared ignoring case, as the database's latin1_general_ci collation does.
        /// </summary>
        public static string GetValidName(IEnumerable<string> existingNames, string name)
        {
            var takenNames = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);
            var validName = name;
            for (var number = 2; takenNames.Contains(validName); number++)
            {
                validName = $"{name} ({number})";
            }
            return validName;
        }
    }
}
