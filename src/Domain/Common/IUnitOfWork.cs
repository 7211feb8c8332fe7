using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Map.Domain.Common
{
    public interface IUnitOfWork
    {
        /// <summary>
        /// Saves all changes, then publishes the domain events raised on the saved entities.
        /// </summary>
        Task<OperationResult> SaveEntitiesAsync(CancellationToken cancellationToken = default);
    }
}
