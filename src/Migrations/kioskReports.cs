/*
 * Creates the references and download_details tables, each with a serial integer key and nullable
 * data columns, and Down drops both.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// The tables of PostgreDbContext: reference values and report download records.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240104000000_kioskReports")]
    public class kioskReports : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The SerialColumn strategy makes id a PostgreSQL serial, so the database fills in the
            // key on insert. code_group is limited to 50 characters and value to 100.
            migrationBuilder.CreateTable(
                name: "references",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    code_group = table.Column<string>(type: "character varying(50)", maxLength: 50, nullable: true),
                    value = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    created_date = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_references", x => x.id));

            // name and username are limited to 100 characters and role to 20. created_at is stored
            // as timestamp without time zone.
            migrationBuilder.CreateTable(
                name: "download_details",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    username = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    role = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    created_at = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_download_details", x => x.id));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped in the reverse of their creation order. No key links them, so
            // either order works, and all their rows are lost.
            migrationBuilder.DropTable(name: "download_details");
            migrationBuilder.DropTable(name: "references");
        }
    }
}
