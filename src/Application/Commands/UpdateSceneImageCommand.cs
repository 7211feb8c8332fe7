/*
 * Replaces the stored image of a scene through MediatR. The command carries the new bytes, content
 * type, file name and the caller's concurrency token. Its handler loads the scene together with
 * its image and runs its checks in a fixed order. It then applies the change through the scene
 * aggregate and saves through the repository's unit of work. Each failed check returns an
 * OperationResult with an HTTP status instead of throwing, so within the handler only a null
 * request raises an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using MediatR;
using System.Linq;
using System.Net;

namespace Ixdalin.Map.Api.Application.Commands
{
    internal class UpdateSceneImageCommand : BaseCommand, IRequest<OperationResult>
    {
        [DataMember]
        [Required]
        public int SceneId { get; }

        [DataMember]
        [Required]
        public string ContentType { get; }

        [DataMember]
        [Required]
        public byte[] Image { get; }

        [DataMember]
        public string FileName { get; }

        [DataMember]
        [Required]
        public byte[] ConcurrencyToken { get; }

        public UpdateSceneImageCommand(int sceneId, string fileName, string contentType, byte[] image, byte[] concurrencyToken, IUserService userService, IDictionary<string, string> context)
            : base(userService, context)
        {
            SceneId = sceneId;
            ContentType = contentType;
            Image = image;
            FileName = fileName;
            ConcurrencyToken = concurrencyToken;
        }
    }

    internal class UpdateSceneImageCommandHandler : IRequestHandler<UpdateSceneImageCommand, OperationResult>
    {
        private readonly ISceneRepository _sceneRepository;

        public UpdateSceneImageCommandHandler(ISceneRepository sceneRepository)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
        }

        /// <summary>
        /// The checks run in the order not found, forbidden, bad request, conflict, so the first
        /// one that fails decides the status; the scene is not changed unless all of them pass.
        /// </summary>
        public async Task<OperationResult> Handle(UpdateSceneImageCommand request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var scene = await _sceneRepository.GetAsync(request.SceneId, includeSceneImage: true);

            if (scene is null)
            {
                return OperationResult.FailureResult(HttpStatusCode.NotFound, "The referenced scene was not found");
            }

            // Division ids are matched ignoring case, so a granted "north" allows a scene whose
            // DivisionId is "NORTH".
            if (!request.GrantedDivisions.Contains(scene.DivisionId, StringComparer.InvariantCultureIgnoreCase))
            {
                return OperationResult.FailureResult(HttpStatusCode.Forbidden, "The user is not authorized to update the scene image for the referenced scene");
            }

            if (scene.SceneImage is null)
            {
                return OperationResult.FailureResult(HttpStatusCode.BadRequest, "No scene contains no scene image to update");
            }

            // Optimistic concurrency: the token must equal the image's current RowVersion byte for
            // byte; a stale copy such as {0,1} checked against a stored {0,2} yields 409 Conflict.
            if (!scene.SceneImage.RowVersion.SequenceEqual(request.ConcurrencyToken))
            {
                return OperationResult.FailureResult(HttpStatusCode.Conflict, "The provided scene image data was using an old concurrency token.");
            }

            scene.UpdateSceneImage(request.ContentType, request.Image, request.FileName, request.Context);

            var results = await _sceneRepository.UnitOfWork.SaveEntitiesAsync();

            // The saved scene and its image are appended to the result's Entities, so the returned
            // result carries both.
            results.Entities.Add(scene);
            results.Entities.Add(scene.SceneImage);

            return results;
        }
    }
}
