/*
 * Removes a node from its scene. The node is first read through ISceneNodeQueries, which supplies
 * its owning SceneId and current ConcurrencyToken. The token is compared with the caller's before
 * the aggregate is loaded, so a stale request gets 409 without loading the scene. The scene is
 * then loaded, with 404 and 403 checks, and RemoveSceneNode takes the node out. After one save,
 * the removed node and the scene are appended to the result.
 */
namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using System.Linq;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using Application.Queries;
  using Domain.AggregatesModel.SceneAggregate;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Handler to perform the remove scene node command.
  /// </summary>
  internal class RemoveSceneNodeCommandHandler : IRequestHandler<RemoveSceneNodeCommand, OperationResult> {
    private readonly ISceneNodeQueries _sceneNodeQueries;
    private readonly ISceneRepository _sceneRepository;

    public RemoveSceneNodeCommandHandler(ISceneNodeQueries sceneNodeQueries,
                                         ISceneRepository sceneRepository) {
      _sceneNodeQueries = sceneNodeQueries ?? throw new ArgumentNullException(nameof(sceneNodeQueries));
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(RemoveSceneNodeCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }

      // Only the query side is used to find which scene owns the node, since the request carries
      // just the node id.
      var sceneNode = await _sceneNodeQueries.GetSceneNode(request.SceneNodeId);
      if (sceneNode == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene node was not found");
      }
      // SequenceEqual compares byte by byte: {0,0,7} against {0,0,8} differs at the last byte and
      // gives 409. A null request token makes SequenceEqual throw ArgumentNullException.
      if (!sceneNode.ConcurrencyToken.SequenceEqual(request.ConcurrencyToken)) {
        return OperationResult.FailureResult(HttpStatusCode.Conflict,
                                             "The provided scene node data has an old concurrency token.");
      }
      var scene = await _sceneRepository.GetAsync(sceneNode.SceneId, true, false);
      if (scene == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene was not found");
      }
      if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase)) {
        return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                             "The user is not authorized to remove the scene node from the given scene");
      }
      // The node is removed by the request's id from the loaded scene, and the removed entity is
      // returned for the result.
      var removedSceneNode = scene.RemoveSceneNode(request.SceneNodeId, request.Context);
      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      operationResult.Entities.Add(removedSceneNode);
      operationResult.Entities.Add(scene);
      return operationResult;
    }
  }
}
