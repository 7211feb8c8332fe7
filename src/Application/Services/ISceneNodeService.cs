/*
 * Contract that answers a message-broker scene nodes request asynchronously with a sequence of
 * scene node info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface ISceneNodeService
    {
        Task<IEnumerable<SceneNodeInfo>> QueryAsync(ISceneNodesRequest request);
    }
}
