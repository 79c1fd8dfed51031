/*
 * Rolls back a database migration by dropping 29 tables through Entity Framework Core's migration
 * builder. On rollback, EF Core calls Down and turns each DropTable call into a DROP TABLE
 * statement for the configured provider, here PostgreSQL through Npgsql. The operations run in the
 * order they are added, and the tables' rows are deleted along with them.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable
// ReSharper disable InconsistentNaming

namespace SignalBroker.Migrations
{
    /// <inheritdoc />
    public partial class newMigrations : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Order matters. If another table holds a foreign key to a table dropped here, the
            // referencing table has to be dropped first, or the database rejects the drop.
            migrationBuilder.DropTable(
                name: "activities");

            migrationBuilder.DropTable(
                name: "blangkos");

            migrationBuilder.DropTable(
                name: "branches");

            migrationBuilder.DropTable(
                name: "clients");

            // Each name must match the created table exactly, spelling included, as with
            // connetions. A name with no matching table makes the drop fail.
            migrationBuilder.DropTable(
                name: "connetions");

            migrationBuilder.DropTable(
                name: "connetions_logs");

            migrationBuilder.DropTable(
                name: "cpu");

            migrationBuilder.DropTable(
                name: "downtime");

            migrationBuilder.DropTable(
                name: "dt_activities");

            migrationBuilder.DropTable(
                name: "dt_downtime");

            migrationBuilder.DropTable(
                name: "kiosk");

            migrationBuilder.DropTable(
                name: "loggers");

            migrationBuilder.DropTable(
                name: "msfield");

            migrationBuilder.DropTable(
                name: "paper");

            migrationBuilder.DropTable(
                name: "print");

            migrationBuilder.DropTable(
                name: "printer");

            migrationBuilder.DropTable(
                name: "toner");

            migrationBuilder.DropTable(
                name: "transactions");

            migrationBuilder.DropTable(
                name: "verifications");

            migrationBuilder.DropTable(
                name: "users");

            migrationBuilder.DropTable(
                name: "utilization");

            migrationBuilder.DropTable(
                name: "webcam");

            migrationBuilder.DropTable(
                name: "group_users");

            migrationBuilder.DropTable(
                name: "access_group_kiosks");

            migrationBuilder.DropTable(
                name: "error_code");

            migrationBuilder.DropTable(
                name: "ulang_cetak");

            migrationBuilder.DropTable(
                name: "role_user");

            migrationBuilder.DropTable(
                name: "status_ulang_cetak");

            // log_access is dropped last, so every other table listed here is already gone by this
            // point.
            migrationBuilder.DropTable(
                name: "log_access");
        }
    }
}
