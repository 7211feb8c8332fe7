using System.Collections.Generic;
using Ixdalin.Map.Domain.Common;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// A node placed on a scene, tied to a node of a module.
    /// </summary>
    public class SceneNode : Entity
    {
        public int SceneId { get; set; }

        public Scene Scene { get; set; }

        public string ModuleNodeId { get; set; }

        public string ModuleId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public IDictionary<string, string> Properties { get; set; }
    }
}
