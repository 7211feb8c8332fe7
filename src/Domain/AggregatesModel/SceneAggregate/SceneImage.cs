using Ixdalin.Map.Domain.Common;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// The one image of a scene.
    /// </summary>
    public class SceneImage : Entity
    {
        public int SceneId { get; set; }

        public string ContentType { get; set; }

        public byte[] Image { get; set; }

        public string FileName { get; set; }
    }
}
