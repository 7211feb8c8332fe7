namespace Ixdalin.Map.Api.Application.Commands {
  using System.Collections.Generic;
  using System.ComponentModel.DataAnnotations;
  using System.Runtime.Serialization;
  using Ixdalin.Map.Api.Application.Services;
  using Domain.Common;
  using MediatR;

  /// <summary>
  /// Command that adds one image to an existing scene. A scene holds at most one image, which the
  /// handler checks.
  /// </summary>
  internal class AddSceneImageCommand :
    BaseCommand,
    IRequest<OperationResult> {
    /// <summary>
    /// Gets the scene identifier.
    /// </summary>
    [DataMember]
    [Required]
    public int SceneId { get; }

    /// <summary>
    /// Gets the content type of the image.
    /// </summary>
    [DataMember]
    [Required]
    public string ContentType { get; }

    /// <summary>
    /// Gets the image as a byte array.
    /// </summary>
    [DataMember]
    [Required]
    public byte[] Image { get; }

    /// <summary>
    /// Gets the file name of the image.
    /// </summary>
    [DataMember]
    public string FileName { get; }

    /// <summary>
    /// Constructor of the add scene image command.
    /// </summary>
    /// <param name="sceneId">The scene id.</param>
    /// <param name="fileName">The file name of the scene image.</param>
    /// <param name="contentType">The content type of the scene image.</param>
    /// <param name="image">The image byte array.</param>
    /// <param name="userService">The service to access the requesting user claims.</param>
    /// <param name="context">The context of the user performing the add operation.</param>
    public AddSceneImageCommand(int sceneId,
                                string fileName,
                                string contentType,
                                byte[] image,
                                IUserService userService,
                                IDictionary<string, string> context)
      : base(userService, context) {
      // Only SceneId, Image and ContentType are required. FileName may be null and is passed
      // through as given.
      SceneId = sceneId;
      Image = image;
      ContentType = contentType;
      FileName = fileName;
    }
  }
}
