/*
 * Plain shape pairing a user's id, username, contacts and role with a kd_kiosk. It has no
 * attributes, so no table, key or length limit is set here.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_PIC
    {
        public int id { get; set; }
        public string user_id { get; set; }
        public string kd_kiosk { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string telepon { get; set; }
        public string role { get; set; }
    }
}
