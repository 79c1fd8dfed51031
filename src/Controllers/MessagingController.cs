/*
 * Holds an injected SignalDataContext for an API controller that declares no actions of its own.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    [ApiController]
    public class MessagingController : ControllerBase
    {
        private readonly SignalDataContext _context;

        public MessagingController(SignalDataContext context)
        {
            _context = context;
        }
    }
}
