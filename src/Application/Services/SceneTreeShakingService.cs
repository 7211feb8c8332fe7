using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Map.Api.Models;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class SceneTreeShakingService : ISceneTreeShakingService
    {
        private int _getId(SceneInfo x) => x.Id;

        private int _getParentId(SceneInfo y) => y.ParentSceneId ?? -1;

        private bool _isGranted(IEnumerable<string> grantedDivisions, SceneInfo n) => grantedDivisions.Contains(n.DivisionId, StringComparer.InvariantCultureIgnoreCase);

        public IEnumerable<SceneInfo> ShakeTree(IEnumerable<string> grantedDivisions, IEnumerable<SceneInfo> sceneInfos)
        {
            if (sceneInfos == null) return new SceneInfo[0];
            var nodes = sceneInfos.ToList();

            // start processing each node
            var excludedNodes = new List<SceneInfo>();
            var shakenList = new List<SceneInfo>();

            // createa a tree structure, the root is the top node
            var treeRootItems = Tree<SceneInfo>.GetRootItems(nodes, _getId, _getParentId);

            foreach (var root in treeRootItems)
            {
                var tree = Tree<SceneInfo>.BuildTree(nodes, _getId, _getParentId, root.Id);
                shakenList.AddRange(tree.ShakeTree(x => _isGranted(grantedDivisions, x), n => excludedNodes.Add(n)));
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
