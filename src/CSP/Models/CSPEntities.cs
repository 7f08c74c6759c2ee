/*
 * Entity Framework context that opens the connection string named CSPEntities. It exposes one set
 * per table, covering incidents, their logs, comments, attachments, notes, templates, booking
 * records and log entries.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace CSP.Models
{
    public  class CSPEntities : DbContext
    {
        public CSPEntities()
            : base("name=CSPEntities")
        {
        }
    
        /// <summary>
        /// Throwing here stops Code First from building the model. The mapping must instead come
        /// from the metadata in the connection string, and entity classes must match that mapping.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<INCIDENT> INCIDENTS { get; set; }
        public virtual DbSet<INCIDENT_LOGS> INCIDENT_LOGS { get; set; }
        public virtual DbSet<COMMENT_LOG> COMMENT_LOG { get; set; }
        public virtual DbSet<ATTACHMENT> ATTACHMENTS { get; set; }
        public virtual DbSet<ATTACHMENTS_TEMP> ATTACHMENTS_TEMP { get; set; }
        public virtual DbSet<TODO_NOTES> TODO_NOTES { get; set; }
        public virtual DbSet<MAIL_TEMPLATES> MAIL_TEMPLATES { get; set; }
        public virtual DbSet<PNR_INFO> PNR_INFO { get; set; }
        public virtual DbSet<LOG_ERROR> LOG_ERROR { get; set; }
        public virtual DbSet<LOG_INFO> LOG_INFO { get; set; }
    }
}
