using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace SignalBroker.Models
{
    /// <summary>
    /// The classification data model: classified downtimes with their pareto, reasons, problem
    /// area, distribution activity, context and location, on the program's own database (tables
    /// by the migration classificationModel). The operator is the project's USER; USER.CXTID is
    /// the context the operator belongs to.
    /// </summary>
    public static class Entity
    {
        /// <summary>The token claim that carries users.user_id (see AuthController).</summary>
        public const string _USER = "user_id";

        /// <summary>The signed-in operator's USER row, or null.</summary>
        public static async Task<USER> USER(this ClaimsPrincipal principal, string claim)
        {
            var user_id = principal.FindFirst(claim)?.Value;
            using var db = new Db();
            return await db.Set<USER>().AsNoTracking().FirstOrDefaultAsync(u => u.user_id == user_id);
        }

        /// <summary>The date as Unix time in seconds (the stored time is local), or null.</summary>
        public static long? ToEpochTime(this DateTime date, DateTime? source) =>
            source == null ? null : new DateTimeOffset(date).ToUnixTimeSeconds();

        public class Db : DbContext
        {
            /// <summary>Set by the start from ConnectionStrings:DefaultConnection.</summary>
            public static string ConnectionString;

            public DbSet<Downtime> Downtime { get; set; }

            protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(ConnectionString);

            protected override void OnModelCreating(ModelBuilder modelBuilder)
            {
                // Downtimes and location users name their user by users.user_id, not by its id.
                modelBuilder.Entity<Downtime>().HasOne(t => t.USER).WithMany().HasForeignKey(t => t.USER_ID).HasPrincipalKey(u => u.user_id);
                modelBuilder.Entity<USER_LOC>().HasOne(t => t.USER).WithMany().HasForeignKey(t => t.USER_ID).HasPrincipalKey(u => u.user_id);
                modelBuilder.Entity<Downtime>().HasOne(t => t.PROCKEY).WithMany().HasForeignKey(t => t.PROCKEY_ID);
            }
        }

        [Table("cls_downtime")]
        public class Downtime
        {
            [Column("id_dtime"), Key] public int ID_DTIME { get; set; }
            [Column("start_date")] public DateTime? START_DATE { get; set; }
            [Column("user_id")] public string USER_ID { get; set; }
            [Column("prob_comment")] public string PROB_COMMENT { get; set; }
            [Column("solut_comment")] public string SOLUT_COMMENT { get; set; }
            [Column("pareto_id")] public int? PARETO_ID { get; set; }
            [Column("reason_1_id")] public int? REASON_1_ID { get; set; }
            [Column("reason_2_id")] public int? REASON_2_ID { get; set; }
            [Column("reason_3_id")] public int? REASON_3_ID { get; set; }
            [Column("reason_4_id")] public int? REASON_4_ID { get; set; }
            [Column("reason_5_id")] public int? REASON_5_ID { get; set; }
            [Column("reason_6_id")] public int? REASON_6_ID { get; set; }
            [Column("problem_area_id")] public int? PROBLEM_AREA_ID { get; set; }
            [Column("dtc_id")] public int? DTC_ID { get; set; }
            [Column("prockey_id")] public int? PROCKEY_ID { get; set; }
            [ForeignKey(nameof(PARETO_ID))] public PARETO PARETO { get; set; }
            [ForeignKey(nameof(REASON_1_ID))] public REASON REASON_1 { get; set; }
            [ForeignKey(nameof(REASON_2_ID))] public REASON REASON_2 { get; set; }
            [ForeignKey(nameof(REASON_3_ID))] public REASON REASON_3 { get; set; }
            [ForeignKey(nameof(REASON_4_ID))] public REASON REASON_4 { get; set; }
            [ForeignKey(nameof(REASON_5_ID))] public REASON REASON_5 { get; set; }
            [ForeignKey(nameof(REASON_6_ID))] public REASON REASON_6 { get; set; }
            [ForeignKey(nameof(PROBLEM_AREA_ID))] public PROBLEM_AREA PROBLEM_AREA { get; set; }
            [ForeignKey(nameof(DTC_ID))] public DTC DTC { get; set; }
            public USER USER { get; set; }
            public PROCKEY PROCKEY { get; set; }
        }

        [Table("cls_pareto")]
        public class PARETO
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("name")] public string NAME { get; set; }
        }

        [Table("cls_reason")]
        public class REASON
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("name")] public string NAME { get; set; }
        }

        [Table("cls_problem_area")]
        public class PROBLEM_AREA
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("name")] public string NAME { get; set; }
        }

        /// <summary>A distribution activity, done in a context.</summary>
        [Table("cls_dtc")]
        public class DTC
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("name")] public string NAME { get; set; }
            [Column("context_id")] public string CONTEXT_ID { get; set; }
            [ForeignKey(nameof(CONTEXT_ID))] public CXT CXT { get; set; }
        }

        /// <summary>A context (the id an operator's USER.CXTID names), at a location.</summary>
        [Table("cls_context")]
        public class CXT
        {
            [Column("context_id"), Key, MaxLength(50)] public string CONTEXT_ID { get; set; }
            [Column("name")] public string NAME { get; set; }
            [Column("loc_id")] public int? LOC_ID { get; set; }
            [ForeignKey(nameof(LOC_ID))] public LOC LOC { get; set; }
        }

        [Table("cls_location")]
        public class LOC
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("name")] public string NAME { get; set; }
            [ForeignKey("LOC_ID")] public List<LOCATION_MONTH> LOCATION_MONTHS { get; set; }
            [ForeignKey("LOC_ID")] public List<USER_LOC> USER_LOCs { get; set; }
        }

        [Table("cls_location_month")]
        public class LOCATION_MONTH
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("loc_id")] public int LOC_ID { get; set; }
        }

        /// <summary>A user assigned to a location.</summary>
        [Table("cls_user_location")]
        public class USER_LOC
        {
            [Column("id"), Key] public int ID { get; set; }
            [Column("loc_id")] public int LOC_ID { get; set; }
            [Column("user_id")] public string USER_ID { get; set; }
            public USER USER { get; set; }
        }

        /// <summary>A problem's process key and its root cause.</summary>
        [Table("cls_prockey")]
        public class PROCKEY
        {
            [Column("id_pro"), Key] public int ID_PRO { get; set; }
            [Column("problem_root_cause")] public string PROBLEM_ROOT_CAUSE { get; set; }
        }

        /// <summary>A report filter: property path (dotted through reference navigations), value, "and"/"or".</summary>
        public class Parameter
        {
            public string property { get; set; }
            public string value { get; set; }
            public string conjunction { get; set; }
        }

        /// <summary>A DataTables sort entry: index into columns and direction.</summary>
        public class Order
        {
            public int column { get; set; }
            public string dir { get; set; }
        }

        /// <summary>A DataTables column: its member path and whether the search covers it.</summary>
        public class Column
        {
            public string data { get; set; }
            public bool searchable { get; set; }
        }
    }
}
