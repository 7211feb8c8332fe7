/*
 * AutoMapper profile with two hops: domain entities become API models, with ParentId and
 * RowVersion renamed, and API models become bus payloads; node properties travel between the two
 * as a JSON string.
 */
using System.Collections.Generic;
using System.Text.Json;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Payloads = Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Map.Api.Application.Mappings
{
    /// <summary>
    /// Maps the domain to the API models, and the API models to the bus payloads.
    /// </summary>
    internal class MapProfile : Profile
    {
        public MapProfile()
        {
            CreateMap<Scene, SceneInfo>()
                .ForMember(x => x.ParentSceneId, o => o.MapFrom(x => x.ParentId))
                .ForMember(x => x.ConcurrencyToken, o => o.MapFrom(x => x.RowVersion));
            CreateMap<SceneNode, SceneNodeInfo>()
                .ForMember(x => x.ConcurrencyToken, o => o.MapFrom(x => x.RowVersion))
                .ForMember(x => x.JsonProperties, o => o.MapFrom((x, _) => JsonSerializer.Serialize(x.Properties, (JsonSerializerOptions)null)));
            CreateMap<SceneImage, SceneImageInfo>()
                .ForMember(x => x.ConcurrencyToken, o => o.MapFrom(x => x.RowVersion));

            CreateMap<SceneInfo, Payloads.SceneInfo>();
            CreateMap<SceneNodeInfo, Payloads.SceneNodeInfo>()
                .ForMember(x => x.Properties, o => o.MapFrom((x, _) => x.JsonProperties == null ? null
                    : JsonSerializer.Deserialize<Dictionary<string, string>>(x.JsonProperties, (JsonSerializerOptions)null)));
            // Renames ContentType to FileType and Image to FileData; the other members map by
            // name.
            CreateMap<SceneImageInfo, Payloads.SceneImageInfo>()
                .ForMember(x => x.FileType, o => o.MapFrom(x => x.ContentType))
                .ForMember(x => x.FileData, o => o.MapFrom(x => x.Image));
        }
    }
}
