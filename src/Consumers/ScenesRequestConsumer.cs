/*
 * Serves scene queries arriving over the bus: Consume passes each non-null request to
 * HandleRequestAsync, which queries the scene service, maps domain scenes to contract payloads
 * with AutoMapper and wraps them in a private response type that Consume sends back to the
 * requester.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes;
using MassTransit;
using Microsoft.Extensions.Logging;
using APIModel = Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Map.Api.Consumers
{
	internal class ScenesRequestConsumer : IConsumer<IScenesRequest>
	{
		private readonly ILogger<ScenesRequestConsumer> _logger;
		private readonly ISceneService _sceneService;
		private readonly IMapper _mapper;

		public ScenesRequestConsumer(ILogger<ScenesRequestConsumer> logger, ISceneService sceneService, IMapper mapper)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_sceneService = sceneService ?? throw new ArgumentNullException(nameof(sceneService));
			_mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
		}

		public async Task Consume(ConsumeContext<IScenesRequest> context)
		{
			// A missing context or message is ignored, and no response is sent.
			if (context?.Message == null)
			{
				return;
			}

			var response = await HandleRequestAsync(context.Message).ConfigureAwait(false);
			await context.RespondAsync<IScenesResponse>(response).ConfigureAwait(false);
		}

		private async Task<IScenesResponse> HandleRequestAsync(IScenesRequest request)
		{
			// Errors from the service or mapper are logged and reported to the requester as a fault.
			try
			{
				var scenes = await _sceneService.QueryAsync(request).ConfigureAwait(false);
				var result = _mapper.Map<IEnumerable<SceneInfo>, IEnumerable<APIModel.SceneInfo>>(scenes);
				return new ScenesResponse(result);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to handle scenes request");
				// Rethrowing with throw; keeps the original stack trace and leaves the failure for
				// the message pipeline to handle.
				throw;
			}
		}

		private class ScenesResponse : IScenesResponse
		{
			public ScenesResponse(IEnumerable<APIModel.SceneInfo> scenes)
			{
				// The list is built inside the try block, so a null or failing mapped sequence is
				// logged and rethrown there too; for example, a null result raises
				// ArgumentNullException.
				Scenes = scenes?.ToList() ?? throw new ArgumentNullException(nameof(scenes));
			}

			public IList<APIModel.SceneInfo> Scenes { get; }
		}
	}
}
