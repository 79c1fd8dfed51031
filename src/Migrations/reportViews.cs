using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// The views the reports select from. Where each column comes from:
    /// v_print: the print rows not deleted; req_number = transaction_id, subject_dn = nama_pencetak
    /// (the person printed for), role = status_pencetak, email = none kept for a print (NULL).
    /// v_verif: the verifications; req_number = transaction_id, subject_dn = pic (the person
    /// verified), role and email = none kept for a verification (NULL).
    /// v_verification: the verifications; service_id = transaction_id, office_type = branch_type of
    /// the branch of the verification's kiosk.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240102000000_reportViews")]
    public class reportViews : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"CREATE VIEW v_print AS SELECT p.kd_kiosk, p.transaction_id AS req_number, p.no_blangko, p.no_certificate,
p.nama_pencetak AS subject_dn, p.status_pencetak AS role, NULL::varchar AS email, p.created_at FROM print p WHERE p.is_deleted = false");
            migrationBuilder.Sql(@"CREATE VIEW v_verif AS SELECT v.kd_kiosk, v.transaction_id AS req_number, v.pic AS subject_dn,
NULL::varchar AS role, NULL::varchar AS email, v.created_at FROM verifications v");
            migrationBuilder.Sql(@"CREATE VIEW v_verification AS SELECT v.client_id, v.transaction_id AS service_id, b.branch_type::varchar AS office_type
FROM verifications v LEFT JOIN kiosk k ON k.kd_kiosk = v.kd_kiosk LEFT JOIN branches b ON b.branch_id = k.branch_id");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("DROP VIEW v_verification; DROP VIEW v_verif; DROP VIEW v_print;");
        }
    }
}
