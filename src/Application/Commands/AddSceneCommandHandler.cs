/*
 * Creates a scene after checking that the caller's granted divisions include the requested
 * division. When the new scene is to be the home scene, the current home scene is looked up first
 * and its flag cleared, which needs access to that scene's division too. With a parent id, the
 * parent is loaded and the new scene is attached as its child; without one, the scene starts as a
 * root through NewScene. SaveEntitiesAsync on the repository's unit of work is called once, after
 * every change has been made, and the new scene is appended to the returned result.
 */
namespace Ixdalin.Map.Api.Application.Commands {
  using System;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using Ixdalin.Map.Api.Application.Queries;
  using Domain.AggregatesModel.SceneAggregate;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Handler of the add scene command.
  /// </summary>
  internal class AddSceneCommandHandler : IRequestHandler<AddSceneCommand, OperationResult> {
    private readonly ISceneQueries _sceneQueries;
    private readonly ISceneRepository _sceneRepository;

    public AddSceneCommandHandler(ISceneQueries sceneQueries, ISceneRepository sceneRepository) {
      _sceneQueries = sceneQueries ?? throw new ArgumentNullException(nameof(sceneQueries));
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(AddSceneCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }

      // Division ids are compared ignoring case, so "North" matches "north". A denied caller gets
      // 403 before any repository call is made.
      if (!request.GrantedDivisions.Contains(request.DivisionId,
                                             StringComparer.InvariantCultureIgnoreCase)) {
        return OperationResult.FailureResult(System.Net.HttpStatusCode.Forbidden,
                                             "The user not allowed the create a scene for the specified division");
      }
      if (request.IsHome) {
        // A null id means there is no home scene yet, so the new scene becomes home with nothing
        // to clear.
        var existingHomeSceneId = await _sceneQueries.GetHomeSceneAsync();
        if (existingHomeSceneId != null) {
          var existingHomeScene = await _sceneRepository.GetAsync(existingHomeSceneId.Value, false, false);
          // If the id is known but no entity comes back, the demotion is skipped and creation goes
          // on.
          if (existingHomeScene != null) {
            if (!request.GrantedDivisions.Contains(existingHomeScene.DivisionId,
                                                   StringComparer.InvariantCultureIgnoreCase)) {
              return OperationResult.FailureResult(System.Net.HttpStatusCode.Forbidden,
                                                   "The user not allowed the change the home scene for the given division");
            }
            existingHomeScene.IsHome = false;
            // The home scene's own RowVersion is passed, so the concurrency check is against the
            // version just read here.
            await _sceneRepository.UpdateAsync(existingHomeScene, existingHomeScene.RowVersion);
          }
        }
      }
      var scene = new Scene {
        Name = request.Name,
        Description = request.Description,
        IsHome = request.IsHome,
        DivisionId = request.DivisionId
      };
      if (request.ParentSceneId != null) {
        var parentSceneId = request.ParentSceneId.Value;
        var parent = await _sceneRepository.GetAsync(parentSceneId, false, false);
        if (parent == null) {
          return OperationResult.FailureResult(System.Net.HttpStatusCode.NotFound,
                                               "The referenced parent scene wasn't found");
        }
        // Both the navigation and the foreign key are set, so the link holds whichever one later
        // code reads.
        scene.Parent = parent;
        scene.ParentId = parent.Id;

        // Add the new sub scene to the parent scene
        parent.AddChildScene(scene, request.Context);
      }
      else {
        // A scene without a parent is started as a root instead of being added through
        // AddChildScene.
        scene.NewScene(request.Context);
      }

      // Add the new scene to the repository
      await _sceneRepository.AddAsync(scene);

      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      // The scene is appended to whatever result the save returns.
      operationResult.Entities.Add(scene);
      return operationResult;
    }
  }
}
