using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class SceneImageService : ISceneImageService
    {
        private readonly ISceneRepository _sceneRepository;
        private readonly IMapper _mapper;

        public SceneImageService(ISceneRepository sceneRepository, IMapper mapper)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<IEnumerable<SceneImageInfo>> QueryAsync(ISceneImagesRequest request)
        {
            // get granted division ids
            var grantedDivisions = request.UserContext.GrantedDivisions.Select(x => x.Key).ToList();

            // perform query
            var query = _sceneRepository.GetAll(onlyPublished: false, modulesRequired: false, imageDataRequired: true)
                .Where(x => x != null && grantedDivisions.Contains(x.DivisionId));

            // add optional filters
            if (request.SceneId.HasValue)
            {
                query = query.Where(x => x.Id == request.SceneId.Value);
            }

            // request list of scenes
            var sceneList = await query.ToListAsync().ConfigureAwait(false);

            // return scene images
            return sceneList.Select(x => _mapper.Map<SceneImageInfo>(x.SceneImage));
        }
    }
}
