namespace Ixdalin.Map.Api.Application.Commands {
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Runtime.Serialization;
  using Ixdalin.Map.Api.Application.Services;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Command to remove a scene node from a scene.
  /// </summary>
  internal class RemoveSceneNodeCommand : BaseCommand, IRequest<OperationResult> {
    /// <summary>
    /// Gets the scene node id.
    /// </summary>
    [DataMember]
    [Required]
    public int SceneNodeId { get; }

    /// <summary>
    /// Gets the concurrency token.
    /// </summary>
    [DataMember]
    [Required]
    public byte[] ConcurrencyToken { get; }

    /// <summary>
    /// Constructor of the remove scene node command.
    /// </summary>
    /// <param name="sceneNodeId">The scene node identifier.</param>
    /// <param name="concurrencyToken">The concurrency token.</param>
    /// <param name="userService">The service to access the requesting user claims.</param>
    /// <param name="context">The context of the user performing the remove operation.</param>
    public RemoveSceneNodeCommand(int sceneNodeId,
                                  byte[] concurrencyToken,
                                  IUserService userService,
                                  IDictionary<string, string> context)
      : base(userService, context) {
      // The token must match the stored node exactly, byte for byte, or the handler answers
      // Conflict.
      SceneNodeId = sceneNodeId;
      ConcurrencyToken = concurrencyToken;
    }
  }
}
