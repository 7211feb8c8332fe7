using System.Collections.Generic;

namespace Ixdalin.Map.Api.Models
{
    public class SceneInfo : BaseInfo
    {
        public int? ParentSceneId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsHome { get; set; }

        public string DivisionId { get; set; }

        public IList<SceneNodeInfo> SceneNodes { get; set; }

        public SceneImageInfo SceneImage { get; set; }

        /// <summary>
        /// Set by tree shaking when child scenes were left out.
        /// </summary>
        public bool HasInvisibleChilds { get; set; }
    }
}
