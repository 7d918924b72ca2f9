using IDEA.Databases.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace IDEA.Databases.Models
{
    /// <summary>
    /// The flags of one context, set on its change tracker. As in EF6, navigations are loaded lazily
    /// only while both lazy loading and proxy creation are enabled.
    /// </summary>
    public class DbConfigurationManager : IDbConfigurationManager
    {
        private readonly DbContext context;
        private bool lazyLoadingEnabled = true;
        private bool proxyCreationEnabled = true;

        public DbConfigurationManager(DbContext context)
        {
            this.context = context;
        }

        public bool LazyLoadingEnabled
        {
            get => this.lazyLoadingEnabled;
            set
            {
                this.lazyLoadingEnabled = value;
                this.ApplyLazyLoading();
            }
        }

        public bool ProxyCreationEnabled
        {
            get => this.proxyCreationEnabled;
            set
            {
                this.proxyCreationEnabled = value;
                this.ApplyLazyLoading();
            }
        }

        public bool AutoDetectChangesEnabled
        {
            get => this.context.ChangeTracker.AutoDetectChangesEnabled;
            set => this.context.ChangeTracker.AutoDetectChangesEnabled = value;
        }

        /// <summary>
        /// EF Core validates no entity on saving, so this flag is only kept, not applied.
        /// </summary>
        public bool ValidateOnSaveEnabled { get; set; } = true;

        private void ApplyLazyLoading()
        {
            this.context.ChangeTracker.LazyLoadingEnabled = this.lazyLoadingEnabled && this.proxyCreationEnabled;
        }
    }
}
