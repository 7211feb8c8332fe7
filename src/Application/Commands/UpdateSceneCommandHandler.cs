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
  /// Handler of the update scene command.
  /// </summary>
  internal class UpdateSceneCommandHandler : IRequestHandler<UpdateSceneCommand, OperationResult> {
    private readonly ISceneRepository _sceneRepository;
    private readonly ISceneQueries _sceneQueries;

    public UpdateSceneCommandHandler(ISceneQueries sceneQueries,
                                     ISceneRepository sceneRepository) {
      _sceneQueries = sceneQueries ?? throw new ArgumentNullException(nameof(sceneQueries));
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(UpdateSceneCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }

      // The scene is loaded without nodes or image, since only its own fields change.
      var scene = await _sceneRepository.GetAsync(request.SceneId, false, false);
      if (scene == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene was not found");
      }

      // 1. The scene can only be moved around when the authorized user is allowed for the current and new division

      // 2. In case the parent has changed, user can move the old scene to another parent scene as long the destination and
      // the current scene division is authorized

      // 3. If the scene is set as home scene, the current home scene must be updated to set is home to false
      if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase) ||
          !request.GrantedDivisions.Contains(request.DivisionId, StringComparer.InvariantCultureIgnoreCase)) {
        // Both the current and the new division must be granted, so a scene can only move between
        // two divisions the user holds.
        return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                             "The user not authorized to update the scene for the given division");
      }
      // The row version is checked before any related scene is loaded or changed.
      if (!scene.RowVersion.SequenceEqual(request.ConcurrencyToken)) {
        return OperationResult.FailureResult(HttpStatusCode.Conflict,
                                             "The provided scene data was using an old concurrency token.");
      }
      // 2. In case the parent has changed, user can move the old scene to another parent scene as long the destination
      if (request.ParentSceneId != null) {
        var newParent = await _sceneRepository.GetAsync(request.ParentSceneId.Value, false, false);
        if (newParent == null) {
          return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                               "The referenced parent scene was not found");
        }

        // The division of the new parent is checked only when the parent actually changes. Keeping
        // the same parent needs no right on it.
        if (scene.ParentId != newParent.Id &&
            !request.GrantedDivisions.Contains(newParent.DivisionId, StringComparer.InvariantCultureIgnoreCase)) {
          return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                               "The user is not authorized to modify the scene hierarchy because the parent scene is not within the authorized scope");
        }

        // Setting Parent here is what feeds scene.Parent?.Id into UpdateScene below. When no
        // parent id is given, the parent already loaded, if any, is kept.
        scene.Parent = newParent;
      }

      // 3. If the scene is set as home scene, the current home scene must be updated to set is home to false
      if (!scene.IsHome && request.IsHome) {
        var currentHomeSceneId = await _sceneQueries.GetHomeSceneAsync();
        if (currentHomeSceneId != null) {
          var currentHomeScene = await _sceneRepository.GetAsync(currentHomeSceneId.Value, false, false);
          if (currentHomeScene != null) {
            if (!request.GrantedDivisions.Contains(currentHomeScene.DivisionId,
                                                   StringComparer.InvariantCultureIgnoreCase)) {
              return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                                   "The user not allowed the change the home scene for the given division");
            }
            currentHomeScene.IsHome = false;
            // The old home scene is passed its own row version, so only the token of the updated
            // scene comes from the request.
            await _sceneRepository.UpdateAsync(currentHomeScene, currentHomeScene.RowVersion);
          }
        }
      }
      scene.UpdateScene(request.Name,
                        request.Description,
                        scene.Parent?.Id,
                        request.IsHome,
                        request.DivisionId,
                        request.Context);
      await _sceneRepository.UpdateAsync(scene, request.ConcurrencyToken);
      // The old home flag and the updated scene are written in this single save.
      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      operationResult.Entities.Add(scene);
      return operationResult;
    }
  }
}
