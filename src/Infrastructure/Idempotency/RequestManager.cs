/*
 * Stores each identified request's id in the map database so a repeated id can be recognised;
 * ExistAsync looks it up and CreateRequestForCommandAsync records it.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Idempotency
{
    /// <summary>
    /// Keeps the request ids in the database.
    /// </summary>
    public class RequestManager : IRequestManager
    {
        private readonly MapContext _context;

        public RequestManager(MapContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// FindAsync looks at tracked entities before querying the database.
        /// </summary>
        public async Task<bool> ExistAsync(Guid id) => await _context.Requests.FindAsync(id) != null;

        public async Task CreateRequestForCommandAsync<TCommand>(Guid id)
        {
            _context.Requests.Add(new ClientRequest { Id = id, Name = typeof(TCommand).Name, Time = DateTime.UtcNow });
            // Saves at once, which also writes any other pending changes of the shared context.
            await _context.SaveChangesAsync();
        }
    }

    public class ClientRequest
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }
    }
}
