/*
 * Contract that answers a message-broker scene images request asynchronously with a sequence of
 * scene image info.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface ISceneImageService
    {
        Task<IEnumerable<SceneImageInfo>> QueryAsync(ISceneImagesRequest request);
    }
}
