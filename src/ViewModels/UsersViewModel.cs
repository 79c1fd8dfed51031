/*
 * Holds one user for display with contact details, role, a status already as text and the creation
 * time both raw and formatted.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One row of the engineer grid.
    /// </summary>
    public class UsersViewModel
    {
        public int id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string telepon { get; set; }
        public string role { get; set; }
        public string status_text { get; set; }
        public DateTime? created_at { get; set; }
        public string created_at_formatted { get; set; }
    }
}
