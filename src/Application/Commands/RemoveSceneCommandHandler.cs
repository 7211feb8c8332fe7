/*
 * Deletes a scene together with all its descendants. First, IsFullSceneHierarchyVisible walks the
 * loaded Scenes tree and requires every scene's division to be granted. If any one is not, the
 * caller gets 403 and nothing is removed. RemoveTreeAsync then removes the scenes depth-first,
 * each child before its parent, and collects them in removal order. One save follows, and the
 * collected scenes are appended to its result.
 */
namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using Domain.AggregatesModel.SceneAggregate;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Handler to perform the remove scene command.
  /// </summary>
  internal class RemoveSceneCommandHandler : IRequestHandler<RemoveSceneCommand, OperationResult> {
    private readonly ISceneRepository _sceneRepository;

    public RemoveSceneCommandHandler(ISceneRepository sceneRepository) {
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(RemoveSceneCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }

      var scene = await _sceneRepository.GetAsync(request.SceneId, true, true);
      if (scene == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene was not found");
      }

      if (!IsFullSceneHierarchyVisible(request.GrantedDivisions, scene)) {
        return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                             "The user not authorized the remove the scene for the given division");
      }
      var removedScenes = new List<Scene>();
      await RemoveTreeAsync(scene, request, removedScenes);

      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      // The root scene is the last of removedScenes.
      operationResult.Entities.AddRange(removedScenes);
      return operationResult;
    }

    private async Task RemoveTreeAsync(Scene parentScene,
                                       RemoveSceneCommand request,
                                       List<Scene> removedScenes) {
      // Children are found by querying all scenes by ParentId, and each level of recursion runs
      // this query again. For root A with child B and grandchild C, the order is C, B, A.
      var subScenes = _sceneRepository.GetAll(false, false, false)
                                      .Where(x => x.ParentId == parentScene.Id);
      foreach (var subScene in subScenes) {
        await RemoveTreeAsync(subScene, request, removedScenes);
      }
      // The root scene is checked against the request's token, its descendants against their own.
      await _sceneRepository.DeleteAsync(parentScene.Id,
                                         parentScene.Id == request.SceneId ? request.ConcurrencyToken : parentScene.RowVersion);
      // The domain removal is recorded only after DeleteAsync has been called for the same scene.
      parentScene.RemoveScene(request.Context);
      removedScenes.Add(parentScene);
    }

    /// <summary>
    /// Recurses into the children first and returns false at the first denied descendant; the
    /// scene's own division is checked last. An empty granted list always yields false.
    /// </summary>
    private static bool IsFullSceneHierarchyVisible(IReadOnlyList<string> grantedDivisions,
                                                    Scene scene) {
      if (scene.Scenes.Any()) {
        foreach (var subScene in scene.Scenes) {
          if (!IsFullSceneHierarchyVisible(grantedDivisions, subScene)) {
            return false;
          }
        }
      }

      return grantedDivisions.Contains(scene.DivisionId,
                                       StringComparer.InvariantCultureIgnoreCase);
    }
  }
}
