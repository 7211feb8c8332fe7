// Stand-in for the bus contracts library (Ixdalin.MessageBroker.Contracts), which no registry
// serves: requests, responses, facts and commands, with only the members that the map service
// calls.
using System.Collections.Generic;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Newtonsoft.Json;

namespace Ixdalin.MessageBroker.Contracts.RequestResponse
{
    public interface IErrorResponse
    {
        string ErrorMessage { get; }
        int ErrorCode { get; }
    }

    public interface IUserRequest
    {
        UserContext UserContext { get; }
    }

    public interface IModifyRequest : IUserRequest
    {
        IDictionary<string, string> Context { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes
{
    public interface IScenesRequest : IUserRequest
    {
        int? SceneId { get; }
    }

    public interface IScenesResponse
    {
        IList<SceneInfo> Scenes { get; }
    }

    public interface ISceneModifyRequest : IModifyRequest
    {
        SceneInfo Scene { get; }
    }

    public interface IAddSceneRequest : ISceneModifyRequest { }

    public interface IUpdateSceneRequest : ISceneModifyRequest { }

    public interface IDeleteSceneRequest : ISceneModifyRequest { }

    public interface ISceneModifiedResponse
    {
        SceneInfo Entity { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes
{
    public interface ISceneNodesRequest : IUserRequest
    {
        int? SceneId { get; }
        string ModuleNodeId { get; }
    }

    public interface ISceneNodesResponse
    {
        IList<SceneNodeInfo> SceneNodes { get; }
    }

    public interface ISceneNodeModifyRequest : IModifyRequest
    {
        SceneNodeInfo SceneNode { get; }
    }

    public interface IAddSceneNodeRequest : ISceneNodeModifyRequest { }

    public interface IUpdateSceneNodeRequest : ISceneNodeModifyRequest { }

    public interface IDeleteSceneNodeRequest : ISceneNodeModifyRequest { }

    public interface ISceneNodeModifiedResponse
    {
        SceneNodeInfo Entity { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages
{
    public interface ISceneImagesRequest : IUserRequest
    {
        int? SceneId { get; }
    }

    public interface ISceneImagesResponse
    {
        IList<SceneImageInfo> SceneImages { get; }
    }

    public interface ISceneImageModifyRequest : IModifyRequest
    {
        SceneImageInfo SceneImage { get; }
    }

    public interface IAddSceneImageRequest : ISceneImageModifyRequest { }

    public interface IUpdateSceneImageRequest : ISceneImageModifyRequest { }

    public interface IDeleteSceneImageRequest : ISceneImageModifyRequest { }

    public interface ISceneImageModifiedResponse
    {
        SceneImageInfo Entity { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.Maps
{
    public interface IMapFact<out TEntity>
    {
        TEntity Entity { get; }
        IDictionary<string, string> Context { get; }
    }

    public interface ISceneAddedFact : IMapFact<SceneInfo> { }

    public interface ISceneUpdatedFact : IMapFact<SceneInfo> { }

    public interface ISceneDeletedFact : IMapFact<SceneInfo> { }

    public interface ISceneNodeAddedFact : IMapFact<SceneNodeInfo> { }

    public interface ISceneNodeUpdatedFact : IMapFact<SceneNodeInfo> { }

    public interface ISceneNodeDeletedFact : IMapFact<SceneNodeInfo> { }

    public interface ISceneImageAddedFact : IMapFact<SceneImageInfo> { }

    public interface ISceneImageUpdatedFact : IMapFact<SceneImageInfo> { }

    public interface ISceneImageDeletedFact : IMapFact<SceneImageInfo> { }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.Versions
{
    public interface IVersionFact
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        bool IsApi { get; }
        string Version { get; }
        string ProductVersion { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.Events
{
    public interface IEventCreatedFact
    {
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        Event Event { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.Versions
{
    public interface ISendVersionCommand
    {
    }
}
