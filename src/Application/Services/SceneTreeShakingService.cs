using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class SceneTreeShakingService : ISceneTreeShakingService
    {
        private int GetId(SceneInfo sceneInfo) => sceneInfo.Id;

        private int GetParentId(SceneInfo sceneInfo) => sceneInfo.ParentSceneId ?? -1;

        private bool IsGranted(IEnumerable<string> grantedDivisions, SceneInfo sceneInfo) => grantedDivisions.Contains(sceneInfo.DivisionId, StringComparer.InvariantCultureIgnoreCase);

        public IEnumerable<SceneInfo> ShakeTree(IEnumerable<string> grantedDivisions, IEnumerable<SceneInfo> sceneInfos)
        {
            if (sceneInfos == null) return new SceneInfo[0];
            var nodes = sceneInfos.ToList();

            // start processing each node
            var excludedNodes = new List<SceneInfo>();
            var shakenList = new List<SceneInfo>();

            // createa a tree structure, the root is the top node
            var treeRootItems = Tree<SceneInfo>.GetRootItems(nodes, GetId, GetParentId);

            foreach (var root in treeRootItems)
            {
                var tree = Tree<SceneInfo>.BuildTree(nodes, GetId, GetParentId, root.Id);
                shakenList.AddRange(tree.ShakeTree(x => IsGranted(grantedDivisions, x), n => excludedNodes.Add(n)));
            }

            // mark parent nodes which have invisible child nodes
            foreach (var node in excludedNodes)
            {
                var parentNode = shakenList.FirstOrDefault(x => x.Id == node.ParentSceneId);
                if (parentNode != null && !parentNode.HasInvisibleChilds)
                {
                    parentNode.HasInvisibleChilds = true;
                }
            }

            // return shaken list
            return shakenList;
        }
    }
}
