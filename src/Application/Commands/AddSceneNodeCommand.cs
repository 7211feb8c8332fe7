namespace Ixdalin.Map.Api.Application.Commands {
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Runtime.Serialization;
  using Ixdalin.Map.Api.Application.Services;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Command that adds a node to a scene. Description and Properties are optional.
  /// </summary>
  internal class AddSceneNodeCommand :
    BaseCommand,
    IRequest<OperationResult> {
    /// <summary>
    /// Gets the scene identifier.
    /// </summary>
    [DataMember]
    [Required]
    public int SceneId { get; }

    /// <summary>
    /// Gets the module node id.
    /// </summary>
    [DataMember]
    [Required]
    public string ModuleNodeId { get; }

    /// <summary>
    /// Gets the module id.
    /// </summary>
    [DataMember]
    [Required]
    public string ModuleId { get; }

    /// <summary>
    /// Gets the name of the scene node.
    /// </summary>
    [DataMember]
    [Required]
    public string Name { get; }

    /// <summary>
    /// Gets the description of the scene node.
    /// </summary>
    [DataMember]
    public string Description { get; }

    /// <summary>
    /// Gets the properties of the scene node.
    /// </summary>
    [DataMember]
    public IDictionary<string, string> Properties { get; }

    /// <summary>
    /// Constructor of the add scene node command.
    /// </summary>
    /// <param name="sceneId">The scene id.</param>
    /// <param name="moduleNodeId">The module node identifier.</param>
    /// <param name="moduleId">The module identifier.</param>
    /// <param name="name">The name of the scene node.</param>
    /// <param name="description">Tha description of the scene node.</param>
    /// <param name="properties">The additional properties of the scene node.</param>
    /// <param name="userService">The service to access the requesting user claims.</param>
    /// <param name="context">The context of the user performing the add operation.</param>
    public AddSceneNodeCommand(int sceneId,
                               string moduleNodeId,
                               string moduleId,
                               string name,
                               string description,
                               IDictionary<string, string> properties,
                               IUserService userService,
                               IDictionary<string, string> context)
      : base(userService, context) {
      SceneId = sceneId;
      ModuleNodeId = moduleNodeId;
      ModuleId = moduleId;
      Name = name;
      // An empty description is stored as null, so "" and a missing value end up the same.
      Description = string.IsNullOrEmpty(description) ? null : description;
      // Properties is kept as the same dictionary reference and is neither copied nor checked for
      // null.
      Properties = properties;
    }
  }
}
