/*
 * Holds one branch as plain settable properties: a numeric id beside string branch and parent
 * keys, nullable type and status codes with their display texts, coordinates kept as strings, and
 * nullable timestamps.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One row of the branch grid.
    /// </summary>
    public class BranchesViewModel
    {
        public int id { get; set; }
        public string branch_id { get; set; }
        public string parent_id { get; set; }
        public int? branch_type { get; set; }
        public string branch_name { get; set; }
        public string address { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int? status { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
        public DateTime? last_updated_at { get; set; }
        public string created_by { get; set; }
        /// <summary>
        /// The two _text fields sit beside the numeric codes, and nothing in this class keeps them
        /// in step.
        /// </summary>
        public string branch_type_text { get; set; }
        public string status_text { get; set; }
    }
}
