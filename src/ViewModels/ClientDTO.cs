using System.Collections.Generic;
using SignalBroker.Models;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A client's branch and the choices its edit form offers.
    /// </summary>
    public class ClientDTO
    {
        public BRANCH branch { get; set; }
        public List<BRANCH> branch_list { get; set; }
        public List<MSFIELD> client_mode_list { get; set; }
        public List<MSFIELD> client_type_list { get; set; }
        public List<MSFIELD> group_client_list { get; set; }
    }
}
