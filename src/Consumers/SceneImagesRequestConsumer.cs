/*
 * Serves queries for scene images. Consume takes the request, and HandleRequestAsync passes it to
 * ISceneImageService.QueryAsync. The resulting Api model images are mapped to broker payload
 * SceneImageInfo objects and sent back as a SceneImagesResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
    /// <summary>
    /// Answers image queries; a failed query is reported to the requester as a fault.
    /// </summary>
    internal class SceneImagesRequestConsumer : IConsumer<ISceneImagesRequest>
    {
        private readonly ILogger<ScenesRequestConsumer> _logger;
        private readonly ISceneImageService _sceneImageService;
        private readonly IMapper _mapper;

        public SceneImagesRequestConsumer(
            ILogger<ScenesRequestConsumer> logger,
            ISceneImageService sceneImageService,
            IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sceneImageService = sceneImageService ?? throw new ArgumentNullException(nameof(sceneImageService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<ISceneImagesRequest> context)
        {
            // A null context or message ends the call with no reply sent.
            var request = context?.Message;
            if (request == null)
            {
                return;
            }

            var response = await HandleRequestAsync(request).ConfigureAwait(false);
            await context.RespondAsync(response).ConfigureAwait(false);
        }

        private async Task<SceneImagesResponse> HandleRequestAsync(ISceneImagesRequest request)
        {
            try
            {
                var images = await _sceneImageService.QueryAsync(request).ConfigureAwait(false);
                // The two-type-argument Map call converts the whole sequence from the Api model
                // SceneImageInfo to the broker payload type.
                var mapped = _mapper.Map<IEnumerable<SceneImageInfo>, IEnumerable<MessageBroker.Contracts.Payloads.SceneImageInfo>>(images);
                return new SceneImagesResponse(mapped);
            }
            catch (Exception e)
            {
                // The exception is logged and reported to the caller as a fault.
                _logger.LogError(e, "Failed to handle scenes request");
                // throw; rethrows the original exception with its stack trace, so no response is
                // built and the exception leaves Consume before RespondAsync runs.
                throw;
            }
        }

        private class SceneImagesResponse: ISceneImagesResponse
        {
            public IList<MessageBroker.Contracts.Payloads.SceneImageInfo> SceneImages { get; }

            public SceneImagesResponse(IEnumerable<MessageBroker.Contracts.Payloads.SceneImageInfo> images)
            {
                // ToList copies the mapped sequence into a list, so it is enumerated once here. A
                // null sequence throws ArgumentNullException.
                SceneImages = images?.ToList() ?? throw new ArgumentNullException(nameof(images));
            }
        }
    }
}
