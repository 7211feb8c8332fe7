using System.Collections.Generic;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class EntityMasker : IEntityMasker
    {
        public T MaskContent<T>(IEnumerable<string> grantedDivisionIds, T entity) where T : BaseInfo
        {
            // merge granted division ids
            var grantedDivisions = new HashSet<string>(grantedDivisionIds, System.StringComparer.InvariantCultureIgnoreCase);

            switch (entity)
            {
                // mask scene information
                case SceneInfo sceneInfo:
                    MaskSceneInfo(grantedDivisions, sceneInfo);
                    break;
                default:
                    break;
            }

            // return entity
            return entity;
        }

        private static SceneInfo MaskSceneInfo(HashSet<string> grantedDivisions, SceneInfo sceneInfo)
        {
            // check entity and division
            if (sceneInfo != null && !grantedDivisions.Contains(sceneInfo.DivisionId))
            {
                sceneInfo.SceneNodes?.Clear();
                sceneInfo.SceneImage = null;
                sceneInfo.Description = null;
            }

            // return scene info
            return sceneInfo;
        }
    }
}
