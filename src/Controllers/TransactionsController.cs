/*
 * Exposes the svc/Transactions route with an injected data context; beyond the constructor there
 * is only a private existence check by id.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class TransactionsController : ControllerBase
    {
        private readonly SignalDataContext _context;

        public TransactionsController(SignalDataContext context)
        {
            _context = context;
        }

        private bool TRANSACTIONExists(int id)
        {
            // When the set is null, the null-conditional yields a null bool, which
            // GetValueOrDefault turns into false.
            return (_context.TRANSACTIONs?.Any(e => e.id == id)).GetValueOrDefault();
        }

    }
}
