/*
 * Maps a PostgreSQL schema for Entity Framework Core. A context class exposes one DbSet per mapped
 * shape, and the plain classes below describe the tables paper, print, printer, role_user,
 * status_ulang_cetak, toner, transactions, ulang_cetak and users through attributes. [Table] and
 * [Column] fix the names, [MaxLength] the varchar widths, and [Key] the primary keys.
 * OnModelCreating adds what the attributes cannot express: serial key generation and keyless
 * mappings for the V_ shapes. Keyed classes are tracked and written back by SaveChanges, while
 * keyless ones can only be queried.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SignalBroker.Models
{
    /// <summary>
    /// Unit of work over the database. Every query and write for the classes in this file goes
    /// through an instance, and each DbSet property below becomes one entity type in the model
    /// built by OnModelCreating.
    /// </summary>
    public class SignalDataContext : DbContext
    {
		protected readonly IConfiguration Configuration;

		/// <summary>
		/// Sets a process-wide AppContext switch, so it changes timestamp handling for every Npgsql
		/// connection in the process, not only for this context. The options constructor below does
		/// not set it.
		/// </summary>
		public SignalDataContext()
        {
			// Npgsql reads this switch to pick its older DateTime-to-timestamp mapping, which
			// governs how the many DateTime? columns below are written and read. It must be set
			// before Npgsql first handles a timestamp to have any effect.
			AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
		}

		/// <summary>
		/// Constructor used when options are supplied by the caller, for example by dependency
		/// injection. It leaves the legacy timestamp switch untouched, so that switch only applies
		/// if something in the process has already set it.
		/// </summary>
		public SignalDataContext(DbContextOptions<SignalDataContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// DbContext fills these DbSet properties itself when the context is constructed. The `=
        /// default!` only silences nullable warnings and is never the value seen at run time. Each
        /// set is virtual, so it can be overridden, for instance by a test double.
        /// </summary>
        public virtual DbSet<BRANCH> BRANCHes { get; set; } = default!;
        public virtual DbSet<CLIENT> CLIENTs { get; set; } = default!;
        public virtual DbSet<CONNECTION> CONNECTIONs { get; set; } = default!;
        public virtual DbSet<CONNECTION_LOG> CONNECTION_LOGs { get; set; } = default!;
        public virtual DbSet<LOGGER> LOGGERs { get; set; } = default!;
        public virtual DbSet<USER> USERs { get; set; } = default!;
		public virtual DbSet<TRANSACTION> TRANSACTIONs { get; set; } = default!;
		public virtual DbSet<VERIFICATION> VERIFICATIONs { get; set; } = default!;
		public virtual DbSet<MSFIELD> MSFIELDs { get; set; } = default!;
		public virtual DbSet<DOWNTIME> DOWNTIMEs { get; set; } = default!;
		public virtual DbSet<DT_DOWNTIME> DT_DOWNTIMEs { get; set; } = default!;
		public virtual DbSet<KIOSK> KIOSKs { get; set; } = default!;
		public virtual DbSet<PRINTER> PRINTERs { get; set; } = default!;
		public virtual DbSet<TONER> TONERs { get; set; } = default!;
		public virtual DbSet<PAPER> PAPERs { get; set; } = default!;
		public virtual DbSet<CPU> CPUs { get; set; } = default!;
		public virtual DbSet<WEBCAM> WEBCAMs { get; set; } = default!;
		public virtual DbSet<UTILIZATION> UTILIZATIONs { get; set; } = default!;
		public virtual DbSet<PRINT> PRINTs { get; set; } = default!;
		public virtual DbSet<ACTIVITY> ACTIVITies { get; set; } = default!;
		public virtual DbSet<DT_ACTIVITY> DT_ACTIVITies { get; set; } = default!;
		public virtual DbSet<BLANGKO> BLANGKOs { get; set; } = default!;
		public virtual DbSet<GROUP_USER> GROUP_USERs { get; set; } = default!;
		public virtual DbSet<ACCESS_GROUP_KIOSK> ACCESS_GROUP_KIOSKs { get; set; } = default!;
		public virtual DbSet<ERROR_CODE> ERROR_CODEs { get; set; } = default!;
		/// <summary>
		/// The V_ sets from here down are mapped keyless in OnModelCreating. Querying them works,
		/// but Add, Update or Remove on them fails at SaveChanges because EF Core cannot track rows
		/// without a key.
		/// </summary>
		public virtual DbSet<V_TOT_TRANSACTION> V_TOT_TRANSACTIONs { get; set; } = default!;
		public virtual DbSet<V_LIST_TRANSACTION> V_LIST_TRANSACTIONs { get; set; } = default!;
		public virtual DbSet<V_PRINTER> V_PRINTERs { get; set; } = default!;
		public virtual DbSet<V_CHANGE_PAPER> V_CHANGE_PAPERs { get; set; } = default!;
		public virtual DbSet<V_REFILL_TONER> V_REFILL_TONERs { get; set; } = default!;
		public virtual DbSet<V_TONER> V_TONERs { get; set; } = default!;
		public virtual DbSet<V_PIC> V_PICs { get; set; } = default!;
		public virtual DbSet<V_VERIFICATION> V_VERIFICATIONs { get; set; } = default!;
		public virtual DbSet<V_TRANSACTION> V_TRANSACTIONs { get; set; } = default!;
		public virtual DbSet<V_FREQ_ERROR> V_FREQ_ERRORs { get; set; } = default!;
		public virtual DbSet<V_LIST_DATA_TRANSACTION> V_LIST_DATA_TRANSACTIONs { get; set; } = default!;
		public virtual DbSet<ULANG_CETAK> ULANG_CETAKs { get; set; } = default!;
		public virtual DbSet<ROLE_USER> ROLE_USERs { get; set; } = default!;
		public virtual DbSet<STATUS_ULANG_CETAK> STATUS_ULANG_CETAKs { get; set; } = default!;
		public virtual DbSet<LOG_ACCESS> LOG_ACCESSs { get; set; } = default!;
		public virtual DbSet<V_PRINT> V_PRINTs { get; set; } = default!;
		public virtual DbSet<V_VERIF> V_VERIFs { get; set; } = default!;
		public virtual DbSet<V_Verification> V_Verifications { get; set; } = default!;

		protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
			// Makes the int [Key] columns of every table here serial in migrations, backed by a
			// sequence default, instead of Npgsql's identity columns. Inserts should leave id at 0
			// so the database assigns it, and changing this line changes generated migration SQL
			// for every table.
			modelBuilder.UseSerialColumns();

			// The V_ shapes are filled by raw SQL or read from views, never saved: keyless, so rows
			// that repeat an id (one per kiosk per month) stay apart.
			modelBuilder.Entity<V_TOT_TRANSACTION>().HasNoKey();
			modelBuilder.Entity<V_LIST_TRANSACTION>().HasNoKey();
			modelBuilder.Entity<V_PRINTER>().HasNoKey();
			modelBuilder.Entity<V_CHANGE_PAPER>().HasNoKey();
			modelBuilder.Entity<V_REFILL_TONER>().HasNoKey();
			modelBuilder.Entity<V_TONER>().HasNoKey();
			modelBuilder.Entity<V_PIC>().HasNoKey();
			modelBuilder.Entity<V_VERIFICATION>().HasNoKey();
			modelBuilder.Entity<V_TRANSACTION>().HasNoKey();
			modelBuilder.Entity<V_FREQ_ERROR>().HasNoKey();
			modelBuilder.Entity<V_LIST_DATA_TRANSACTION>().HasNoKey();
			modelBuilder.Entity<V_Verification>().HasNoKey();
			// Besides being keyless, these two are bound to database views v_print and v_verif.
			// Migrations then treat them as existing views and emit no CREATE TABLE for them.
			modelBuilder.Entity<V_PRINT>().HasNoKey().ToView("v_print");
			modelBuilder.Entity<V_VERIF>().HasNoKey().ToView("v_verif");
        }
    }

	/// <summary>
	/// One record per paper event at a kiosk printer, tied to a downtime_id and kd_kiosk and
	/// carrying the range start_kd_blangko to end_kd_blangko. All strings map to varchar columns
	/// whose width is the [MaxLength] value.
	/// </summary>
	[Table("paper")]
	public class PAPER
	{

		/// <summary>
		/// [Required] adds nothing for a non-nullable int. The key stays 0 on new objects so that
		/// the serial default configured in the context supplies it on insert.
		/// </summary>
		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		/// <summary>
		/// MaxLength(10) becomes varchar(10). A value of 11 characters is not caught by EF Core
		/// before SaveChanges; PostgreSQL rejects the insert with a value-too-long error instead.
		/// </summary>
		[Column("downtime_id")]
		[MaxLength(10)]
		public string downtime_id { get; set; } = default!;

		[Column("kd_kiosk")]
		[MaxLength(10)]
		public string kd_kiosk { get; set; } = default!;

		[Column("printer_name")]
		[MaxLength(100)]
		public string printer_name { get; set; } = default!;

		[Column("printer_version")]
		[MaxLength(50)]
		public string printer_version { get; set; } = default!;

		/// <summary>
		/// Nullable counts map to nullable integer columns. An unset value is stored as NULL, not
		/// 0.
		/// </summary>
		[Column("remaining_paper")]
		public int? remaining_paper { get; set; } = default!;

		[Column("amount_added")]
		public int? amount_added { get; set; } = default!;

		[Column("start_kd_blangko")]
		[MaxLength(20)]
		public string start_kd_blangko { get; set; } = default!;

		[Column("end_kd_blangko")]
		[MaxLength(20)]
		public string end_kd_blangko { get; set; } = default!;

		/// <summary>
		/// Unlike remaining_paper, this starts at 0 on a new object, so an insert that never sets
		/// it writes 0 rather than NULL.
		/// </summary>
		[Column("gramation")]
		public int? gramation { get; set; } = 0;

		/// <summary>
		/// DateTime? with no explicit column type. How its Kind is written depends on the Npgsql
		/// timestamp switch set in the parameterless context constructor.
		/// </summary>
		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

	}

	/// <summary>
	/// One row per print at a kiosk, linked by transaction_id and client_id as plain strings with
	/// no navigation or foreign key declared here. It records the printer, the toner and paper
	/// readings, and the toner serial numbers at print time.
	/// </summary>
	[Table("print")]
	public class PRINT
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		/// <summary>
		/// Width 50 matches TRANSACTION.transaction_id, so any id that fits in transactions also
		/// fits here.
		/// </summary>
		[Column("transaction_id")]
		[MaxLength(50)]
		public string transaction_id { get; set; } = default!;

		[Column("kd_kiosk")]
		[MaxLength(10)]
		public string kd_kiosk { get; set; } = default!;

		[Column("client_id")]
		[MaxLength(50)]
		public string client_id { get; set; } = default!;

		[Column("printer_name")]
		[MaxLength(100)]
		public string printer_name { get; set; } = default!;

		[Column("printer_version")]
		[MaxLength(50)]
		public string printer_version { get; set; } = default!;

		[Column("print_id")]
		[MaxLength(10)]
		public string print_id { get; set; } = default!;

		[Column("no_certificate")]
		[MaxLength(100)]
		public string no_certificate { get; set; } = default!;

		[Column("no_blangko")]
		[MaxLength(20)]
		public string no_blangko { get; set; } = default!;

		/// <summary>
		/// No [MaxLength], so the column maps to unbounded text, unlike the varchar columns around
		/// it.
		/// </summary>
		[Column("cipher_text")]
		public string cipher_text { get; set; } = default!;

		/// <summary>
		/// The paper and four toner figures default to 0 on a new object, so an insert that omits
		/// them stores zeros rather than NULL.
		/// </summary>
		[Column("papers_qty")]
		public int? papers_qty { get; set; } = 0;

		[Column("toner_black")]
		public int? toner_black { get; set; } = 0;

		[Column("toner_cyan")]
		public int? toner_cyan { get; set; } = 0;

		[Column("toner_magenta")]
		public int? toner_magenta { get; set; } = 0;

		[Column("toner_yellow")]
		public int? toner_yellow { get; set; } = 0;

		[Column("nama_pencetak")]
		[MaxLength(100)]
		public string nama_pencetak { get; set; } = default!;

		[Column("status_pencetak")]
		[MaxLength(20)]
		public string status_pencetak { get; set; } = default!;

		[Column("source_print")]
		[MaxLength(20)]
		public string source_print { get; set; } = default!;

		[Column("sn_black")]
		[MaxLength(50)]
		public string sn_black { get; set; } = default!;

		[Column("sn_cyan")]
		[MaxLength(50)]
		public string sn_cyan { get; set; } = default!;

		[Column("sn_magenta")]
		[MaxLength(50)]
		public string sn_magenta { get; set; } = default!;

		[Column("sn_yellow")]
		[MaxLength(50)]
		public string sn_yellow { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("jenis_cetak")]
		[MaxLength(10)]
		public string jenis_cetak { get; set; } = default!;

		/// <summary>
		/// Marks rows as deleted without removing them. OnModelCreating declares no query filter,
		/// so queries on PRINTs return deleted rows unless they test this flag themselves. A new
		/// object gets false from the bool default.
		/// </summary>
		[Column("is_deleted", TypeName = "boolean")]
		[DefaultValue(false)]
		public bool is_deleted { get; set; } = default!;
	}

	/// <summary>
	/// Current state of a printer at a kiosk: its name and version, the serial number of each of
	/// the four toners, and paper and toner levels. The field names and widths match those in
	/// PRINT, so values can be copied across without truncation.
	/// </summary>
	[Table("printer")]
	public class PRINTER
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("kd_kiosk")]
		[MaxLength(10)]
		public string kd_kiosk { get; set; } = default!;

		[Column("printer_name")]
		[MaxLength(100)]
		public string printer_name { get; set; } = default!;

		[Column("printer_version")]
		[MaxLength(50)]
		public string printer_version { get; set; } = default!;

		[Column("sn_black")]
		[MaxLength(50)]
		public string sn_black { get; set; } = default!;

		[Column("sn_cyan")]
		[MaxLength(50)]
		public string sn_cyan { get; set; } = default!;

		[Column("sn_magenta")]
		[MaxLength(50)]
		public string sn_magenta { get; set; } = default!;

		[Column("sn_yellow")]
		[MaxLength(50)]
		public string sn_yellow { get; set; } = default!;

		/// <summary>
		/// Level fields default to 0, so a newly added printer row starts with zeros rather than
		/// NULL.
		/// </summary>
		[Column("papers_qty")]
		public int? papers_qty { get; set; } = 0;

		[Column("toner_black")]
		public int? toner_black { get; set; } = 0;

		[Column("toner_cyan")]
		public int? toner_cyan { get; set; } = 0;

		[Column("toner_magenta")]
		public int? toner_magenta { get; set; } = 0;

		[Column("toner_yellow")]
		public int? toner_yellow { get; set; } = 0;

		/// <summary>
		/// Status is a nullable int with no range enforced here. Any int or NULL is stored as
		/// given.
		/// </summary>
		[Column("status")]
		public int? status { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("updated_at")]
		public DateTime? updated_at { get; set; } = default!;

		/// <summary>
		/// A third timestamp beside created_at and updated_at. Nothing in this file sets any of
		/// them, so callers must fill them before saving.
		/// </summary>
		[Column("last_updated_at")]
		public DateTime? last_updated_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

	}

	/// <summary>
	/// Lookup table of role names and descriptions, with audit columns for creation and update.
	/// </summary>
	[Table("role_user")]
	public class ROLE_USER
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		/// <summary>
		/// Width 20 equals USER.role, so any role_name stored here also fits a user's role column.
		/// </summary>
		[Column("role_name")]
		[MaxLength(20)]
		public string role_name { get; set; } = default!;

		[Column("description")]
		[MaxLength(100)]
		public string description { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

		[Column("updated_at")]
		public DateTime? updated_at { get; set; } = default!;

		[Column("updated_by")]
		[MaxLength(50)]
		public string updated_by { get; set; } = default!;

	}

	/// <summary>
	/// Lookup of status text and description for the ulang_cetak workflow. Its status is a string
	/// of up to 15 characters, while ULANG_CETAK.status is an int, so the link between them is not
	/// expressed in this model.
	/// </summary>
	[Table("status_ulang_cetak")]
	public class STATUS_ULANG_CETAK
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("status")]
		[MaxLength(15)]
		public string status { get; set; } = default!;

		[Column("description")]
		[MaxLength(50)]
		public string description { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

		[Column("updated_at")]
		public DateTime? updated_at { get; set; } = default!;

		[Column("updated_by")]
		[MaxLength(50)]
		public string updated_by { get; set; } = default!;

	}

	/// <summary>
	/// One record per toner event at a kiosk printer, tied to a downtime_id like PAPER. It stores
	/// the new and previous toner serial numbers together with the colour and level readings.
	/// </summary>
	[Table("toner")]
	public class TONER
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("downtime_id")]
		[MaxLength(10)]
		public string downtime_id { get; set; } = default!;

		[Column("kd_kiosk")]
		[MaxLength(10)]
		public string kd_kiosk { get; set; } = default!;

		[Column("printer_name")]
		[MaxLength(100)]
		public string printer_name { get; set; } = default!;

		[Column("printer_version")]
		[MaxLength(50)]
		public string printer_version { get; set; } = default!;

		/// <summary>
		/// serial_number_toner and serial_number_before are varchar(30), while PRINT and PRINTER
		/// store toner serials in varchar(50). A serial longer than 30 characters fits there but
		/// fails when inserted here.
		/// </summary>
		[Column("serial_number_toner")]
		[MaxLength(30)]
		public string serial_number_toner { get; set; } = default!;

		[Column("serial_number_before")]
		[MaxLength(30)]
		public string serial_number_before { get; set; } = default!;

		[Column("color")]
		[MaxLength(10)]
		public string color { get; set; } = default!;

		[Column("remaining_toner")]
		public int? remaining_toner { get; set; } = default!;

		/// <summary>
		/// Stored as a whole int. Nothing here keeps it within 0 to 100, so out-of-range values are
		/// saved unchanged.
		/// </summary>
		[Column("toner_percentage")]
		public int? toner_percentage { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

	}

	/// <summary>
	/// Class TRANSACTION maps to the plural table transactions. The integer id is the serial key,
	/// while transaction_id is a separate string of up to 50 characters with no unique constraint
	/// declared here.
	/// </summary>
	[Table("transactions")]
	public class TRANSACTION
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("transaction_id")]
		[MaxLength(50)]
		public string transaction_id { get; set; } = default!;

		[Column("branch_id")]
		[MaxLength(50)]
		public string branch_id { get; set; } = default!;

		[Column("client_id")]
		[MaxLength(50)]
		public string client_id { get; set; } = default!;

		[Column("source")]
		[MaxLength(20)]
		public string source { get; set; } = default!;

		[Column("pic")]
		[MaxLength(100)]
		public string pic { get; set; } = default!;

		/// <summary>
		/// Unbounded text, the same as PRINT.cipher_text.
		/// </summary>
		[Column("cipher_text")]
		public string cipher_text { get; set; } = default!;

		[Column("status")]
		public int? status { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		/// <summary>
		/// Stays NULL until set. A row with a created_at but no closed_at therefore has no end time
		/// recorded.
		/// </summary>
		[Column("closed_at")]
		public DateTime? closed_at { get; set; } = default!;

	}

	/// <summary>
	/// Record of a ulang_cetak request at a kiosk for a kd_blangko. It carries an int status, a
	/// second int status_updated, and separate time and user pairs for pengajuan, verifikator,
	/// creation and update.
	/// </summary>
	[Table("ulang_cetak")]
	public class ULANG_CETAK
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("kd_kiosk")]
		[MaxLength(10)]
		public string kd_kiosk { get; set; } = default!;

		[Column("kd_blangko")]
		[MaxLength(20)]
		public string kd_blangko { get; set; } = default!;

		[Column("no_berkas")]
		[MaxLength(10)]
		public string no_berkas { get; set; } = default!;

		/// <summary>
		/// varchar(4): a four-character value fits, and a five-character one is rejected by
		/// PostgreSQL on insert.
		/// </summary>
		[Column("tahun")]
		[MaxLength(4)]
		public string tahun { get; set; } = default!;

		[Column("keterangan")]
		[MaxLength(200)]
		public string keterangan { get; set; } = default!;

		[Column("status")]
		public int? status { get; set; } = default!;

		/// <summary>
		/// Kept apart from status so that both values can be stored on the same row. Neither field
		/// is constrained to a set of values here.
		/// </summary>
		[Column("status_updated")]
		public int? status_updated { get; set; } = default!;

		[Column("pengajuan_at")]
		public DateTime? pengajuan_at { get; set; } = default!;

		[Column("pengajuan_by")]
		[MaxLength(50)]
		public string pengajuan_by { get; set; } = default!;

		[Column("verifikator_at")]
		public DateTime? verifikator_at { get; set; } = default!;

		[Column("verifikator_by")]
		[MaxLength(50)]
		public string verifikator_by { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

		[Column("updated_at")]
		public DateTime? updated_at { get; set; } = default!;

		[Column("updated_by")]
		[MaxLength(50)]
		public string updated_by { get; set; } = default!;

	}

	/// <summary>
	/// Maps to the plural table users. Each user row ties a user_id and username to a branch_id and
	/// a role string of up to 20 characters, matching ROLE_USER.role_name.
	/// </summary>
	[Table("users")]
	public class USER
	{

		[Key]
		[Required]
		[Column("id")]
		public int id { get; set; }

		[Column("branch_id")]
		[MaxLength(50)]
		public string branch_id { get; set; } = default!;

		[Column("user_id")]
		[MaxLength(50)]
		public string user_id { get; set; } = default!;

		[Column("username")]
		[MaxLength(100)]
		public string username { get; set; } = default!;

		[Column("email")]
		[MaxLength(100)]
		public string email { get; set; } = default!;

		[Column("telepon")]
		[MaxLength(15)]
		public string telepon { get; set; } = default!;

		/// <summary>
		/// Stored as free text and not a foreign key. Nothing in this model forces it to match a
		/// role_name in role_user.
		/// </summary>
		[Column("role")]
		[MaxLength(20)]
		public string role { get; set; } = default!;

		[Column("password")]
		[MaxLength(100)]
		public string password { get; set; } = default!;

		[Column("status")]
		public int? status { get; set; } = default!;

		[Column("created_at")]
		public DateTime? created_at { get; set; } = default!;

		[Column("updated_at")]
		public DateTime? updated_at { get; set; } = default!;

		[Column("last_updated_at")]
		public DateTime? last_updated_at { get; set; } = default!;

		/// <summary>
		/// The last plain-column property. The CXTID below, unlike the other strings, has no `=
		/// default!` initializer and no [Required], so it stays null on a new USER and is saved as
		/// NULL unless it is assigned.
		/// </summary>
		[Column("created_by")]
		[MaxLength(50)]
		public string created_by { get; set; } = default!;

		/// <summary>
		/// The classification context (Entity.CXT) the user works in; added by the migration
		/// classificationModel.
		/// </summary>
		[Column("cxtid")]
		[MaxLength(50)]
		public string CXTID { get; set; }

	}

}
