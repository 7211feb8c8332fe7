using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Map.Domain.Common;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    public interface ISceneRepository
    {
        IUnitOfWork UnitOfWork { get; }

        /// <summary>
        /// All scenes as a query, with their nodes and image when asked.
        /// </summary>
        IQueryable<Scene> GetAll(bool onlyPublished = false, bool modulesRequired = false, bool imageDataRequired = false);

        /// <summary>
        /// The scene with its parent and the whole tree of its child scenes; null when no scene has
        /// the id.
        /// </summary>
        Task<Scene> GetAsync(int sceneId, bool includeSceneNodes = false, bool includeSceneImage = false);

        Task AddAsync(Scene scene);

        /// <summary>
        /// The row version is the one the change is checked against when saved.
        /// </summary>
        Task UpdateAsync(Scene scene, byte[] rowVersion);

        Task DeleteAsync(int sceneId, byte[] rowVersion);
    }
}
