/*
 * Attaches an image to an existing scene. The checks run in order: the scene must exist (404), the
 * caller's granted divisions must include the scene's division (403), and the scene must not
 * already have an image (400). An existing image is never replaced here. After AddSceneImage, one
 * save runs, and both the scene and its new image go into the result.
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
  /// Handler to add the scene image command.
  /// </summary>
  internal class AddSceneImageCommandHandler :
    IRequestHandler<AddSceneImageCommand, OperationResult> {
    private readonly ISceneRepository _sceneRepository;

    public AddSceneImageCommandHandler(ISceneRepository sceneRepository) {
      _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
    }

    /// <inheritdoc />
    public async Task<OperationResult> Handle(AddSceneImageCommand request, CancellationToken cancellationToken) {
      if (request == null) {
        throw new ArgumentNullException(nameof(request));
      }
      var scene = await _sceneRepository.GetAsync(request.SceneId, false, true);
      if (scene == null) {
        return OperationResult.FailureResult(HttpStatusCode.NotFound,
                                             "The referenced scene of the scene node wasn't found");
      }
      if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase)) {
        return OperationResult.FailureResult(HttpStatusCode.Forbidden,
                                             "The user is not authorized to add an image to the scene");
      }
      // A scene holds at most one image, so a second upload is rejected rather than overwriting
      // the first.
      if (scene.SceneImage != null) {
        return OperationResult.FailureResult(HttpStatusCode.BadRequest,
                                             "The referenced scene already has an scene image");
      }
      scene.AddSceneImage(request.ContentType, request.Image, request.FileName, request.Context);
      var operationResult = await _sceneRepository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
      operationResult.Entities.Add(scene);
      // SceneImage is read after AddSceneImage, so this is the image just attached.
      operationResult.Entities.Add(scene.SceneImage);
      return operationResult;
    }
  }
}
