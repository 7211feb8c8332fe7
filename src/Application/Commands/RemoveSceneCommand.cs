namespace Ixdalin.Map.Api.Application.Commands {
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Runtime.Serialization;
  using Ixdalin.Map.Api.Application.Services;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Command to remove the scene.
  /// </summary>
  internal class RemoveSceneCommand : BaseCommand, IRequest<OperationResult> {
    /// <summary>
    /// Gets the scene id.
    /// </summary>
    [DataMember]
    [Required]
    public int SceneId { get; }

    /// <summary>
    /// Gets the concurrency token.
    /// </summary>
    [DataMember]
    [Required]
    public byte[] ConcurrencyToken { get; }

    /// <summary>
    /// Constructor of the remove scene command.
    /// </summary>
    /// <param name="sceneId">The scene identifier.</param>
    /// <param name="concurrencyToken">The concurrency token.</param>
    /// <param name="userService">The service to access the requesting user claims.</param>
    /// <param name="context">The context of the user performing the remove operation.</param>
    public RemoveSceneCommand(int sceneId,
                              byte[] concurrencyToken,
                              IUserService userService,
                              IDictionary<string, string> context)
      : base(userService, context) {
      SceneId = sceneId;
      ConcurrencyToken = concurrencyToken;
    }
  }
}
