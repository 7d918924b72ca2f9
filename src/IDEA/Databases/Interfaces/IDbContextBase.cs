using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace IDEA.Databases.Interfaces
{
    public interface IDbContextBase
    {
        /// <summary>
        /// Loads the collection navigation of a tracked entity from the database.
        /// </summary>
        void LoadCollection<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
            where TEntity : class
            where TProperty : class;
    }
}
