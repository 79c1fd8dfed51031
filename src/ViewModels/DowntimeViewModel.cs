/*
 * Carries one downtime ticket: its ids and kiosk with province, location and address, the reason,
 * impacted system, resolution and team, plus nullable times for start, end, creation, action and
 * closing with who created, handled and closed it.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A downtime ticket with its kiosk's place.
    /// </summary>
    public class DowntimeViewModel
    {
        public int id { get; set; }
        public string downtime_id { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public string downtime_reason { get; set; }
        public string system_impacted { get; set; }
        public string resolution { get; set; }
        public string responsible_team { get; set; }
        /// <summary>
        /// status is text here, unlike the integer status of the branch and kiosk rows.
        /// </summary>
        public string status { get; set; }
        public DateTime? start_time { get; set; }
        public DateTime? end_time { get; set; }
        public DateTime? created_at { get; set; }
        public string created_by { get; set; }
        public DateTime? action_time { get; set; }
        public string enginer { get; set; }
        public DateTime? closed_at { get; set; }
        public string closed_by { get; set; }
        public string created_at_formatted { get; set; }
    }
}
