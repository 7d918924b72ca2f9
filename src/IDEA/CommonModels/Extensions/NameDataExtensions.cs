using System.Collections.Generic;
using System.Linq;
using IDEA.CommonModels.Interfaces;
using IDEA.CommonModels.Utilities;

namespace IDEA.CommonModels.Extensions
{
    public static class NameDataExtensions
    {
        /// <summary>
        /// Gives the item a name that none of the given items has.
        /// </summary>
        public static void SetValidName<T>(this IEnumerable<T> items, T item) where T : INameData
        {
            item.Name = NameDataUtlities.GetValidName(items.Select(i => i.Name), item.Name);
        }
    }
}
