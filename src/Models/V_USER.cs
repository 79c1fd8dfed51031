/*
 * Maps v_user by name, holding user identity, contact details, role, a nullable status and audit
 * fields.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    [Table("v_user")]
    public class V_USER
    {
        public int id { get; set; }
        public string user_id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string telepon { get; set; }
        public string role { get; set; }
        public int? status { get; set; }
        /// <summary>
        /// A new object starts with the local time from DateTime.Now, not UTC, until another value
        /// is assigned.
        /// </summary>
        public DateTime? created_at { get; set; } = DateTime.Now;
        public DateTime? updated_at { get; set; }
        public DateTime? last_updated_at { get; set; }
        public string created_by { get; set; }

    }
}
