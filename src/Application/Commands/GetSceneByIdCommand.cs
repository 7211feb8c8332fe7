/*
 * Looks up one scene by id through MediatR: the command carries only the id, and its handler
 * queries the scene repository and maps the entity to SceneInfo with AutoMapper, wrapping the
 * answer in QueryResult.
 */
using System;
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
    /// Reloads a stored scene as its API model.
    /// </summary>
    internal class GetSceneByIdCommand : IRequest<QueryResult<SceneInfo>>
    {
        public int SceneId { get; }

        public GetSceneByIdCommand(int sceneId) => SceneId = sceneId;
    }

    internal class GetSceneByIdCommandHandler : IRequestHandler<GetSceneByIdCommand, QueryResult<SceneInfo>>
    {
        private readonly ISceneRepository _sceneRepository;
        private readonly IMapper _mapper;

        public GetSceneByIdCommandHandler(ISceneRepository sceneRepository, IMapper mapper)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<QueryResult<SceneInfo>> Handle(GetSceneByIdCommand request, CancellationToken cancellationToken)
        {
            // GetAll() with its defaults includes neither nodes nor image; SingleOrDefaultAsync
            // gives null when no scene has the id and throws if several do.
            var scene = await _sceneRepository.GetAll().SingleOrDefaultAsync(x => x.Id == request.SceneId, cancellationToken);
            // A null scene maps to a null Result.
            return new QueryResult<SceneInfo>(_mapper.Map<SceneInfo>(scene));
        }
    }
}
