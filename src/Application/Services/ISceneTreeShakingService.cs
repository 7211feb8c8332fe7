/*
 * Contract that takes granted division ids and a sequence of scene info and returns a sequence of
 * scene info.
 */
using System.Collections.Generic;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Services
{
    public interface ISceneTreeShakingService
    {
        IEnumerable<SceneInfo> ShakeTree(IEnumerable<string> grantedDivisions, IEnumerable<SceneInfo> sceneInfos);

    }
}
