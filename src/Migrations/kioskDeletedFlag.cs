/*
 * Adds kiosk.deleted_flag, and Down drops it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// Adds kiosk.deleted_flag (KIOSK.deleted_flag), which the kiosk lists filter on; existing
    /// kiosks stay listed.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240106000000_kioskDeletedFlag")]
    public class kioskDeletedFlag : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-null with a default of false, so every existing kiosk row gets
            // false when the column is added.
            migrationBuilder.AddColumn<bool>(name: "deleted_flag", table: "kiosk", type: "boolean", nullable: false, defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every flag set since Up ran.
            migrationBuilder.DropColumn(name: "deleted_flag", table: "kiosk");
        }
    }
}
