/*
 * An Entity Framework context with one set per GM_ entity. Tables take the class names unchanged,
 * and four parent-child links are configured explicitly as required one-to-many relationships with
 * their foreign keys.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace GovernMetadata.Model
{
    /// <summary>
    /// The module's database. The connection string "GovernMetadataContainer" in the host's config
    /// names the server (SQL Server in a deployment); the schema comes from this model.
    /// </summary>
    public class GovernMetadataContainer : DbContext
    {
        /// <summary>
        /// "name=" makes Entity Framework require that connection string in the config file instead
        /// of creating a database by convention.
        /// </summary>
        public GovernMetadataContainer() : base("name=GovernMetadataContainer")
        {
        }

        public virtual DbSet<GM_Item> GM_Item { get; set; }
        public virtual DbSet<GM_ItemType> GM_ItemType { get; set; }
        public virtual DbSet<GM_MetadataDefinition> GM_MetadataDefinition { get; set; }
        public virtual DbSet<GM_Metadata> GM_Metadata { get; set; }
        public virtual DbSet<GM_ItemTypeMetadataDefinitionBinding> GM_ItemTypeMetadataDefinitionBinding { get; set; }
        public virtual DbSet<GM_EventRegistration> GM_EventRegistration { get; set; }
        public virtual DbSet<GM_EventHistory> GM_EventHistory { get; set; }
        public virtual DbSet<GM_AdminChangeLog> GM_AdminChangeLog { get; set; }
        public virtual DbSet<GM_WhitelistedRequest> GM_WhitelistedRequest { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, GM_Item would map to a table named GM_Items. Removing the convention
            // keeps each table name equal to its class name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // WithRequired makes ItemId non-nullable, and by Entity Framework's convention a
            // required link deletes the children along with their item.
            modelBuilder.Entity<GM_Item>().HasMany(x => x.Metadata).WithRequired().HasForeignKey(x => x.ItemId);
            modelBuilder.Entity<GM_Item>().HasMany(x => x.Resources).WithRequired().HasForeignKey(x => x.ItemId);
            modelBuilder.Entity<GM_Item>().HasMany(x => x.ItemHistory).WithRequired().HasForeignKey(x => x.ItemId);
            // Event registrations are linked to their item type the same way, through ItemTypeId.
            modelBuilder.Entity<GM_ItemType>().HasMany(x => x.EventRegistrations).WithRequired().HasForeignKey(x => x.ItemTypeId);
        }
    }
}
