using System;

namespace SignalBroker.Models
{
    /// <summary>
    /// Row of the v_print view: one certificate print with its request and signer.
    /// </summary>
    public class V_PRINT
    {
        public string kd_kiosk { get; set; }
        public string req_number { get; set; }
        public string no_blangko { get; set; }
        public string no_certificate { get; set; }
        public string subject_dn { get; set; }
        public string role { get; set; }
        public string email { get; set; }
        public DateTime? created_at { get; set; }
    }
}
