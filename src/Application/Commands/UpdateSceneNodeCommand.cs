/*
 * Edits one node of a scene through MediatR. The command carries the node's new name, description
 * and properties plus a concurrency token. Its handler loads the scene with its nodes and runs
 * ordered checks. It then delegates the change to the scene aggregate and persists it through the
 * repository's unit of work. Failures come back as OperationResult values that carry HTTP
 * statuses, and within the handler only a null request throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using MediatR;

namespace Ixdalin.Map.Api.Application.Commands
{
    internal class UpdateSceneNodeCommand : BaseCommand, IRequest<OperationResult>
    {
        [DataMember]
        [Required]
        public int SceneId { get; }

        [DataMember]
        [Required]
        public int SceneNodeId { get; }

        [DataMember]
        [Required]
        public string ModuleNodeId { get; }

        [DataMember]
        [Required]
        public string ModuleId { get; }

        [DataMember]
        [Required]
        public string Name { get; }

        [DataMember]
        public string Description { get; }

        [DataMember]
        [Required]
        public byte[] ConcurrencyToken { get; }

        [DataMember]
        public IDictionary<string, string> Properties { get; }

        public UpdateSceneNodeCommand(int sceneNodeId, int sceneId, string moduleNodeId, string moduleId, string name, string description, byte[] concurrencyToken, IDictionary<string, string> properties, IUserService userService, IDictionary<string, string> context)
            : base(userService, context)
        {
            SceneNodeId = sceneNodeId;
            SceneId = sceneId;
            ModuleNodeId = moduleNodeId;
            ModuleId = moduleId;
            Name = name;
            // Empty and null descriptions are both normalised to null, so the handler never passes
            // an empty string on as the description.
            Description = string.IsNullOrEmpty(description) ? null : description;
            ConcurrencyToken = concurrencyToken;
            Properties = properties;
        }
    }

    internal class UpdateSceneNodeCommandHandler : IRequestHandler<UpdateSceneNodeCommand, OperationResult>
    {
        private readonly ISceneRepository _sceneRepository;

        public UpdateSceneNodeCommandHandler(ISceneRepository sceneRepository)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
        }

        /// <summary>
        /// The checks run scene not found, forbidden, node not found, conflict; the first one that
        /// fails decides the status, and nothing is saved unless all of them pass.
        /// </summary>
        public async Task<OperationResult> Handle(UpdateSceneNodeCommand request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var scene = await _sceneRepository.GetAsync(request.SceneId, includeSceneNodes: true);

            if (scene is null)
            {
                return OperationResult.FailureResult(HttpStatusCode.NotFound, "The referenced scene was not found");
            }

            // The scene's DivisionId must appear among the caller's granted divisions, compared
            // ignoring case.
            if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase))
            {
                return OperationResult.FailureResult(HttpStatusCode.Forbidden, "The user is not authorized to update the scene");
            }

            // The node is searched for only among this scene's loaded nodes, so a node id that
            // does not belong to this scene is reported as not found.
            var sceneNode = scene.SceneNodes.FirstOrDefault(e => e.Id == request.SceneNodeId);

            if (sceneNode is null)
            {
                return OperationResult.FailureResult(HttpStatusCode.NotFound, "The referenced scene node was not found");
            }

            // The token must equal the node's RowVersion byte for byte; a token read before
            // another edit no longer matches and gives 409 Conflict.
            if (!sceneNode.RowVersion.SequenceEqual(request.ConcurrencyToken))
            {
                return OperationResult.FailureResult(HttpStatusCode.Conflict, "The provided scene node data was using an old concurrency token.");
            }

            // The node returned by the aggregate replaces the one looked up earlier, so the result
            // lists the instance the update produced.
            sceneNode = scene.UpdateSceneNode(request.SceneNodeId, request.Name, request.Description, request.Properties, request.Context);

            var results = await _sceneRepository.UnitOfWork.SaveEntitiesAsync();

            // Both the scene and the node are appended to the saved result's Entities, so the
            // returned result carries both.
            results.Entities.Add(scene);
            results.Entities.Add(sceneNode);

            return results;
        }
    }
}
