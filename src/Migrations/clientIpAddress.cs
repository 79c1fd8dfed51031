/*
 * Changes the length limit of clients.ip_address between 30 and 45 characters; the column stays
 * nullable in both directions.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// Widens clients.ip_address (CLIENT.ip_address) to 45 characters, the longest IPv6 text form.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240108000000_clientIpAddress")]
    public class clientIpAddress : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widening from varchar(30) to varchar(45) keeps every existing value.
            migrationBuilder.AlterColumn<string>(name: "ip_address", table: "clients", type: "character varying(45)", maxLength: 45, nullable: true,
                oldClrType: typeof(string), oldType: "character varying(30)", oldMaxLength: 30, oldNullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Narrowing back to 30 fails in PostgreSQL if any stored value is longer than 30
            // characters.
            migrationBuilder.AlterColumn<string>(name: "ip_address", table: "clients", type: "character varying(30)", maxLength: 30, nullable: true,
                oldClrType: typeof(string), oldType: "character varying(45)", oldMaxLength: 45, oldNullable: true);
        }
    }
}
