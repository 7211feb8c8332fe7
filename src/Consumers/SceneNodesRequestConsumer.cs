using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes;
using MassTransit;
using Microsoft.Extensions.Logging;
using APIModel = Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Map.Api.Consumers
{
	/// <summary>
	/// Answers scene-node queries over the bus; every non-null request gets exactly one response,
	/// or a fault when the lookup fails.
	/// </summary>
	internal class SceneNodesRequestConsumer : IConsumer<ISceneNodesRequest>
	{
		private readonly ILogger<SceneNodesRequestConsumer> _logger;
		private readonly ISceneNodeService _sceneNodeService;
		private readonly IMapper _mapper;

		public SceneNodesRequestConsumer(
			ILogger<SceneNodesRequestConsumer> logger, 
			ISceneNodeService sceneNodeService, 
			IMapper mapper)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_sceneNodeService = sceneNodeService ?? throw new ArgumentNullException(nameof(sceneNodeService));
			_mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
		}
		
		public async Task Consume(ConsumeContext<ISceneNodesRequest> context)
		{
			// A null context or message gets no reply, so the requester waits until its own
			// timeout.
			if (context?.Message == null)
			{
				return;
			}

			var response = await HandleRequestAsync(context.Message).ConfigureAwait(false);
			await context.RespondAsync<ISceneNodesResponse>(response).ConfigureAwait(false);
		}

		private async Task<ISceneNodesResponse> HandleRequestAsync(ISceneNodesRequest request)
		{
			// Any failure in the query or the mapping is logged and reported to the requester as a
			// fault, so callers can tell an error from a scene with no nodes.
			try
			{
				var sceneNodes = await _sceneNodeService.QueryAsync(request).ConfigureAwait(false);
				var result = _mapper.Map<IEnumerable<SceneNodeInfo>, IEnumerable<APIModel.SceneNodeInfo>>(sceneNodes);
				return new SceneNodesResponse(result);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to handle scene nodes request");
				throw;
			}
		}

		private class SceneNodesResponse : ISceneNodesResponse
		{
			public SceneNodesResponse(IEnumerable<APIModel.SceneNodeInfo> sceneNodes)
			{
				// ToList materialises the mapped sequence here, so it is evaluated once before
				// being serialised into the reply.
				SceneNodes = sceneNodes?.ToList() ?? throw new ArgumentNullException(nameof(sceneNodes));
			}

			public IList<APIModel.SceneNodeInfo> SceneNodes { get; }
		}
	}
}
