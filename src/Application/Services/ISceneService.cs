/*
 * Contract that answers a message-broker scenes request asynchronously with a sequence of scene
 * info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface ISceneService
    {
        Task<IEnumerable<SceneInfo>> QueryAsync(IScenesRequest request);
    }
}
