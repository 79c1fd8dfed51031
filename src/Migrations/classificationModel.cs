/*
 * Creates the classification tables and adds users.cxtid in one PostgreSQL script, and Down
 * removes them again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SignalBroker.Models;

#nullable disable

namespace SignalBroker.Migrations
{
    /// <summary>
    /// The tables of the classification model (Entity.Db, read by POST svc/Downtimes/BrowseClassification)
    /// and the operator's context id on users.
    /// </summary>
    [DbContext(typeof(SignalDataContext))]
    [Migration("20240103000000_classificationModel")]
    public class classificationModel : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each table is created after any table it references, so cls_location comes before
            // cls_location_month, cls_user_location and cls_context, and cls_context comes before
            // cls_dtc. cls_downtime comes last because it points at six of the others. cxtid has
            // the same varchar(50) type as cls_context.context_id.
            migrationBuilder.Sql(@"
ALTER TABLE users ADD cxtid character varying(50);
CREATE TABLE cls_pareto (id serial PRIMARY KEY, name text);
CREATE TABLE cls_reason (id serial PRIMARY KEY, name text);
CREATE TABLE cls_problem_area (id serial PRIMARY KEY, name text);
CREATE TABLE cls_prockey (id_pro serial PRIMARY KEY, problem_root_cause text);
CREATE TABLE cls_location (id serial PRIMARY KEY, name text);
CREATE TABLE cls_location_month (id serial PRIMARY KEY, loc_id integer NOT NULL REFERENCES cls_location);
CREATE TABLE cls_user_location (id serial PRIMARY KEY, loc_id integer NOT NULL REFERENCES cls_location, user_id text);
CREATE TABLE cls_context (context_id character varying(50) PRIMARY KEY, name text, loc_id integer REFERENCES cls_location);
CREATE TABLE cls_dtc (id serial PRIMARY KEY, name text, context_id character varying(50) REFERENCES cls_context);
CREATE TABLE cls_downtime (id_dtime serial PRIMARY KEY, start_date timestamp without time zone, user_id text,
    prob_comment text, solut_comment text, pareto_id integer REFERENCES cls_pareto,
    reason_1_id integer REFERENCES cls_reason, reason_2_id integer REFERENCES cls_reason, reason_3_id integer REFERENCES cls_reason,
    reason_4_id integer REFERENCES cls_reason, reason_5_id integer REFERENCES cls_reason, reason_6_id integer REFERENCES cls_reason,
    problem_area_id integer REFERENCES cls_problem_area, dtc_id integer REFERENCES cls_dtc, prockey_id integer REFERENCES cls_prockey);");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // All ten tables go in one DROP statement, listed with referencing tables ahead of the
            // tables they reference. Then cxtid is removed, and whatever data those tables and the
            // column held is lost.
            migrationBuilder.Sql(@"
DROP TABLE cls_downtime, cls_dtc, cls_context, cls_user_location, cls_location_month, cls_location, cls_prockey, cls_problem_area, cls_reason, cls_pareto;
ALTER TABLE users DROP COLUMN cxtid;");
        }
    }
}
