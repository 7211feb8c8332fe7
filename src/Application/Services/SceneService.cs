using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class SceneService : ISceneService
    {
        private readonly ISceneRepository _sceneRepository;
        private readonly IEntityMasker _entityMasker;
        private readonly ISceneTreeShakingService _shakingService;
        private readonly IMapper _mapper;

        public SceneService(ISceneRepository sceneRepository, IEntityMasker entityMasker,
            ISceneTreeShakingService shakingService, IMapper mapper)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
            _entityMasker = entityMasker ?? throw new ArgumentNullException(nameof(entityMasker));
            _shakingService = shakingService ?? throw new ArgumentNullException(nameof(shakingService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<IEnumerable<SceneInfo>> QueryAsync(IScenesRequest request)
        {
            // get granted division ids
            var grantedDivisions = request.UserContext.GrantedDivisions.Select(x => x.Key).ToList();

            // perform query
            var query = _sceneRepository.GetAll(onlyPublished: false, modulesRequired: false, imageDataRequired: true);
            query = query.Where(x => x != null);

            // add optional filters
            if (request.SceneId.HasValue)
            {
                query = query.Where(x => x.Id == request.SceneId.Value);
            }

            // request list of scenes
            var sceneList = await query.ToListAsync();

            // return scene infos, shaken to the granted divisions and their parents
            return _shakingService.ShakeTree(grantedDivisions, sceneList.Select(x => _mapper.Map<SceneInfo>(x))).Select(x => _entityMasker.MaskContent(grantedDivisions, x));
        }
    }
}
