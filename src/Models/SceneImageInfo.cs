/*
 * Scene image API model; the bus payload renames ContentType and Image.
 */
namespace Ixdalin.Map.Api.Models
{
    public class SceneImageInfo : BaseInfo
    {
        public int SceneId { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public byte[] Image { get; set; }
    }
}
