/*
 * Read contract that returns scene node info for one node by id, for the nodes of one scene, or
 * for all nodes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Queries
{
    public interface ISceneNodeQueries
	{
		Task<SceneNodeInfo> GetSceneNode(int sceneNodeId);

		Task<IEnumerable<SceneNodeInfo>> GetSceneNodes(int sceneId);

		Task<IEnumerable<SceneNodeInfo>> GetAll();
	}
}
