using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Stubs;

namespace IDEA.Databases.Models
{
    /// <summary>
    /// Base of the project's database contexts. Without given options it connects to the server
    /// named by its connection setting in the settings file beside the library.
    /// </summary>
    public abstract class CustomDbContextBase : DbContext
    {
        private const string SettingsFileName = "TestRunDatabase.json";

        private readonly DatabaseServerType serverType;
        private readonly string migrationsAssembly;
        private readonly HashSet<Type> indexTypes = new HashSet<Type>();

        protected CustomDbContextBase(DbContextOptions options, DatabaseServerType serverType)
            : base(options)
        {
            this.serverType = serverType;
        }

        protected CustomDbContextBase(DatabaseServerType serverType, string migrationsAssembly)
        {
            this.serverType = serverType;
            this.migrationsAssembly = migrationsAssembly;
        }

        /// <summary>
        /// Name of the connection string in the settings file.
        /// </summary>
        protected abstract string ConnSettingName { get; }

        /// <summary>
        /// Reads the named connection string from the ConnectionStrings section of the settings file.
        /// </summary>
        protected static string GetConnectionString(string name)
        {
            var settingsPath = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
            using (var settings = JsonDocument.Parse(File.ReadAllText(settingsPath)))
            {
                return settings.RootElement.GetProperty("ConnectionStrings").GetProperty(name).GetString();
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured && this.serverType == DatabaseServerType.MySql)
            {
                optionsBuilder.UseMySQL(GetConnectionString(this.ConnSettingName), mySql => mySql.MigrationsAssembly(this.migrationsAssembly));
            }

            // Navigations are loaded on first access, as EF6 did by default.
            optionsBuilder.UseLazyLoadingProxies();
            optionsBuilder.AddInterceptors(MariaDbMigrationLockInterceptor.Instance);
        }

        /// <summary>
        /// The entity types whose ids are handed out by <see cref="GetIndexValue{T}"/>.
        /// </summary>
        protected void RegisterIndexTypes(IEnumerable<Type> types)
        {
            this.indexTypes.UnionWith(types);
        }

        /// <summary>
        /// For a registered type, an id above every stored and every tracked one of that type. For
        /// any other type 0, so the database assigns the id on saving.
        /// </summary>
        protected int GetIndexValue<T>() where T : class
        {
            if (!this.indexTypes.Contains(typeof(T)))
            {
                return 0;
            }

            var highestStoredId = this.Set<T>().Max(e => (int?)EF.Property<int>(e, "Id")) ?? 0;
            var highestTrackedId = this.ChangeTracker.Entries<T>().Select(e => e.Property<int>("Id").CurrentValue).DefaultIfEmpty(0).Max();
            return Math.Max(highestStoredId, highestTrackedId) + 1;
        }

        protected void LoadCollection<TEntity, TProperty>(TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression)
            where TEntity : class
            where TProperty : class
        {
            this.Entry(entity).Collection(propertyExpression).Load();
        }
    }
}
