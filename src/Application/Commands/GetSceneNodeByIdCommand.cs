/*
 * Answers a get-by-id for a scene node through MediatR, handing the id to the scene node queries
 * rather than to the repository and wrapping their answer in a QueryResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Application.Queries;
using Ixdalin.Map.Api.Models;
using MediatR;

namespace Ixdalin.Map.Api.Application.Commands
{
    /// <summary>
    /// Reloads a stored scene node as its API model.
    /// </summary>
    internal class GetSceneNodeByIdCommand : IRequest<QueryResult<SceneNodeInfo>>
    {
        public int SceneNodeId { get; }

        public GetSceneNodeByIdCommand(int sceneNodeId) => SceneNodeId = sceneNodeId;
    }

    internal class GetSceneNodeByIdCommandHandler : IRequestHandler<GetSceneNodeByIdCommand, QueryResult<SceneNodeInfo>>
    {
        private readonly ISceneNodeQueries _sceneNodeQueries;

        public GetSceneNodeByIdCommandHandler(ISceneNodeQueries sceneNodeQueries)
        {
            _sceneNodeQueries = sceneNodeQueries ?? throw new ArgumentNullException(nameof(sceneNodeQueries));
        }

        /// <summary>
        /// Whatever GetSceneNode returns is put into Result as it is; no AutoMapper step happens
        /// here, unlike the scene and image handlers.
        /// </summary>
        public async Task<QueryResult<SceneNodeInfo>> Handle(GetSceneNodeByIdCommand request, CancellationToken cancellationToken) =>
            new QueryResult<SceneNodeInfo>(await _sceneNodeQueries.GetSceneNode(request.SceneNodeId));
    }
}
