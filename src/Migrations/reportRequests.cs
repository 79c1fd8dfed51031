using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// The tables of the report requests (DB, read by ReportsController.ReportRequests); its users are the
    /// project's users.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240107000000_reportRequests")]
    public class reportRequests : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
CREATE TABLE report_requests (task_id serial PRIMARY KEY, max_no_to_be_verified integer NOT NULL,
    max_no_to_be_verified_for_repeat integer NOT NULL, min_confidence_score real NOT NULL, max_confidence_score real NOT NULL,
    start_time timestamp without time zone NOT NULL, end_time timestamp without time zone NOT NULL,
    no_of_requests_status integer NOT NULL, requested_by_uid text);
CREATE TABLE reports (id serial PRIMARY KEY, task_id integer NOT NULL, signal_id bigint NOT NULL, file_name text);
CREATE TABLE named_report_requests (id serial PRIMARY KEY, task_id_list text, file_name text, requested_by_uid text,
    no_of_requests_status integer NOT NULL, request_count integer NOT NULL, confirmed_areacoded_records_count integer NOT NULL,
    unconfirmed_areacoded_records_count integer NOT NULL, created_at timestamp without time zone NOT NULL);
CREATE TABLE named_reports (id serial PRIMARY KEY, task_id integer NOT NULL);
CREATE TABLE single_records (id bigserial PRIMARY KEY, task_id integer NOT NULL, phone_number text,
    date_start timestamp without time zone NOT NULL, date_end timestamp without time zone NOT NULL);
CREATE TABLE current_running_tasks (id serial PRIMARY KEY, task_id integer NOT NULL, requested_by_uid text);
CREATE TABLE report_log_entries (id serial PRIMARY KEY, user_id text, message text, created_at timestamp without time zone NOT NULL);");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("DROP TABLE report_log_entries, current_running_tasks, single_records, named_reports, named_report_requests, reports, report_requests;");
        }
    }
}
