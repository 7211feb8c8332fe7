namespace Ixdalin.Map.Api.Models
{
    public class SceneNodeInfo : BaseInfo
    {
        public int SceneId { get; set; }

        public string ModuleNodeId { get; set; }

        public string ModuleId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The node properties as stored: a JSON object of strings.
        /// </summary>
        public string JsonProperties { get; set; }
    }
}
