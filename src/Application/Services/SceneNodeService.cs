using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Api.Application.Services
{
    internal class SceneNodeService : ISceneNodeService
    {
        private readonly ISceneRepository _sceneRepository;
        private readonly IMapper _mapper;

        public SceneNodeService(ISceneRepository sceneRepository, IMapper mapper)
        {
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task<IEnumerable<SceneNodeInfo>> QueryAsync(ISceneNodesRequest request)
        {
            // get granted division ids
            var grantedDivisions = request.UserContext.GrantedDivisions.Select(x => x.Key).ToList();

            // perform query
            var query = _sceneRepository.GetAll()
                .SelectMany(scene => scene.SceneNodes)
                .Where(node => node != null && (node.Scene != null && grantedDivisions.Contains(node.Scene.DivisionId)));

            // add optional filters
            if (request.SceneId.HasValue)
            {
                query = query.Where(x => x.Scene.Id == request.SceneId.Value);
            }

            if (!string.IsNullOrEmpty(request.ModuleNodeId))
            {
                query = query.Where(x => x.ModuleNodeId == request.ModuleNodeId);
            }

            // request list of scenes
            var sceneNodeList = await query.ToListAsync().ConfigureAwait(false);

            // return scene nodes
            return sceneNodeList.Select(x => _mapper.Map<SceneNodeInfo>(x));
        }
    }
}
