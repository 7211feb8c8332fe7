/*
 * Looks up a scene image by the image's own id: the handler loads scenes with their images, finds
 * the one scene whose image has that id, and maps that image to SceneImageInfo inside a
 * QueryResult.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Api.Application.Commands
{
    /// <summary>
    /// Reloads a stored scene image as its API model.
    /// </summary>
    internal class GetSceneImageByIdCommand : IRequest<QueryResult<SceneImageInfo>>
    {
        public int SceneImageId { get; }

        public GetSceneImageByIdCommand(int sceneImageId) => SceneImageId = sceneImageId;
    }

    internal class GetSceneImageByIdCommandHandler : IRequestHandler<GetSceneImageByIdCommand, QueryResult<SceneImageInfo>>
    {
        private readonly ISceneRepository _sceneRepository;
        private readonly IMapper _mapper;

        public GetSceneImageByIdCommandHandler(ISceneRepository sceneRepository, IMapper mapper)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<QueryResult<SceneImageInfo>> Handle(GetSceneImageByIdCommand request, CancellationToken cancellationToken)
        {
            // Images are reached through their scene, so the image must be included; the filter is
            // on the image id, not the scene id, and more than one match throws.
            var scene = await _sceneRepository.GetAll(imageDataRequired: true)
                .SingleOrDefaultAsync(x => x.SceneImage.Id == request.SceneImageId, cancellationToken);
            // When no scene matches, scene?.SceneImage is null and so is Result.
            return new QueryResult<SceneImageInfo>(_mapper.Map<SceneImageInfo>(scene?.SceneImage));
        }
    }
}
