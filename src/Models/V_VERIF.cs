using System;

namespace SignalBroker.Models
{
    /// <summary>
    /// Row of the v_verif view: one verification with its request and signer.
    /// </summary>
    public class V_VERIF
    {
        public string kd_kiosk { get; set; }
        public string req_number { get; set; }
        public string subject_dn { get; set; }
        public string role { get; set; }
        public string email { get; set; }
        public DateTime? created_at { get; set; }
    }
}
