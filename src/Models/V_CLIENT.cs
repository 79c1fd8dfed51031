/*
 * Maps v_client by name and lists client identity, branch, group, mode, connection details, a
 * nullable status and audit fields. No property is marked as the key here.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("v_client")]
    public class V_CLIENT
    {
        public int id { get; set; }
        public string branch_id { get; set; }
        public string branch_name { get; set; }
        public string client_id { get; set; }
        public string client_name { get; set; }
        public string client_type { get; set; }
        public string group_id { get; set; }
        public string client_mode { get; set; }
        /// <summary>
        /// connection_id and connection_status are plain strings with no length limit set here.
        /// </summary>
        public string connection_id { get; set; }
        public string connection_status { get; set; }
        public int? status { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
        public DateTime? last_updated_at { get; set; }
        public string created_by { get; set; }

    }
}
