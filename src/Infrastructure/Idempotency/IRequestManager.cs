using System;
using System.Threading.Tasks;

namespace Ixdalin.Map.Infrastructure.Idempotency
{
    /// <summary>
    /// Remembers the ids of the identified requests already taken.
    /// </summary>
    public interface IRequestManager
    {
        Task<bool> ExistAsync(Guid id);

        Task CreateRequestForCommandAsync<TCommand>(Guid id);
    }
}
