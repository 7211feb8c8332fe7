/*
 * Adds a node to an existing scene. It returns 404 when the scene is missing and 403 when the
 * caller's granted divisions lack the scene's division, compared ignoring case. The aggregate's
 * AddSceneNode builds the node and hands it back. That lets the node join the scene in the result
 * of the single save. The command constructor has already turned an empty description into null.
 */
namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using System.Linq;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using Domain.AggregatesModel.SceneAggregate;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Handler to add the scene node command.
  /// </summary>
  internal class AddSceneNodeCommandHandler :
    IRequestHandler<AddSceneNodeCommand, OperationResult> {
    private readonly ISceneRepository _sceneRepository;

    public AddSceneNodeCommandHandler(ISceneRepository sceneRepository) {
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(AddSceneNodeCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }
      var scene = await _sceneRepository.GetAsync(request.SceneId, true, false);
      if (scene == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene of the scene node wasn't found");
      }
      if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase)) {
        return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                             "The user is not authorized to add a scene node to the scene");
      }
      // The module ids are passed through unchecked here. The node returned is the one put into
      // the result after saving.
      var sceneNode = scene.AddSceneNode(request.ModuleNodeId,
                                         request.ModuleId,
                                         request.Name,
                                         request.Description,
                                         request.Properties,
                                         request.Context);
      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      operationResult.Entities.Add(scene);
      operationResult.Entities.Add(sceneNode);
      return operationResult;
    }
  }
}
