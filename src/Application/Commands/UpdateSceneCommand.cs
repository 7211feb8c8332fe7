namespace Ixdalin.Map.Api.Application.Commands {
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Runtime.Serialization;
  using Ixdalin.Map.Api.Application.Services;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Command to update the scene.
  /// </summary>
  internal class UpdateSceneCommand : BaseCommand, IRequest<OperationResult> {
    /// <summary>
    /// Gets the scene id.
    /// </summary>
    [DataMember]
    [Required]
    public int SceneId { get; }

    /// <summary>
    /// Gets the name of the scene.
    /// </summary>
    [DataMember]
    [Required]
    public string Name { get; }

    /// <summary>
    /// Gets the description of the scene.
    /// </summary>
    [DataMember]
    public string Description { get; }

    /// <summary>
    /// Gets the id of the parent scene.
    /// </summary>
    [DataMember]
    public int? ParentSceneId { get; }

    /// <summary>
    /// Gets a value indicating whether the scene is the home scene.
    /// </summary>
    [DataMember]
    [Required]
    public bool IsHome { get; }

    /// <summary>
    /// Gets the division id.
    /// </summary>
    [DataMember]
    [Required]
    public string DivisionId { get; }

    /// <summary>
    /// Gets the concurrency token of the entity.
    /// </summary>
    [DataMember]
    [Required]
    public byte[] ConcurrencyToken { get; }

    /// <summary>
    /// Constructor of the update scene command.
    /// </summary>
    /// <param name="sceneId">The scene identifier.</param>
    /// <param name="name">The name of the scene.</param>
    /// <param name="description">The description of the scene.</param>
    /// <param name="isHome">The flag indicates whether the scene should be the home scene.</param>
    /// <param name="concurrencyToken">The concurrency token of the scene entity.</param>
    /// <param name="parentSceneId">The optional id of the parent scene.</param>
    /// <param name="divisionId">The division id.</param>
    /// <param name="userService">The service to access the requesting user claims.</param>
    /// <param name="context">The context of the user performing the update.</param>
    public UpdateSceneCommand(int sceneId,
                              string name,
                              string description,
                              bool isHome,
                              byte[] concurrencyToken,
                              int? parentSceneId,
                              string divisionId,
                              IUserService userService,
                              IDictionary<string, string> context)
      : base(userService, context) {
      // ParentSceneId null means the parent is left unchanged. It does not detach the scene from
      // its parent.
      SceneId = sceneId;
      Name = name;
      // An empty description becomes null, the same as in the add commands.
      Description = string.IsNullOrEmpty(description) ? null : description;
      ParentSceneId = parentSceneId;
      IsHome = isHome;
      DivisionId = divisionId;
      // This token must equal the stored row version of the scene, or the update is refused with
      // Conflict.
      ConcurrencyToken = concurrencyToken;
    }
  }
}
