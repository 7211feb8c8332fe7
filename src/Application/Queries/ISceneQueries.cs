/*
 * Read contract that returns info for one scene or for all scenes, plus a nullable home scene id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Queries
{
    public interface ISceneQueries
	{
		Task<SceneInfo> GetSceneAsync(int sceneId);

		Task<IEnumerable<SceneInfo>> GetScenesAsync();

		Task<int?> GetHomeSceneAsync();
	}
}
