using Microsoft.EntityFrameworkCore;

namespace SignalBroker.Models
{
    /// <summary>
    /// The context the kiosk reports build with new: the program's own tables (it is a
    /// SignalDataContext) plus the reference values and the download records, on the same
    /// database. Program.cs sets ConnectionString from ConnectionStrings:DefaultConnection.
    /// </summary>
    public class PostgreDbContext : SignalDataContext
    {
        public static string ConnectionString;

        public virtual DbSet<REFERENCE> REFERENCES { get; set; } = default!;
        public virtual DbSet<DOWNLOAD_DETAIL> DOWNLOAD_DETAILs { get; set; } = default!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConnectionString);
        }
    }
}
