/*
 * Handles request/response messages for adding, updating and deleting scene images. Add and update
 * each turn the payload into a MediatR command that also carries a UserService built from the
 * request's user context and the request's Context. On success they query the stored image by the
 * returned id, map it with AutoMapper and reply with a SceneImageModifiedResponse. On failure they
 * reply with an ErrorResponse carrying the command's message. Delete never reaches the mediator
 * and always replies with an error.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages;
using MassTransit;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
    internal class SceneImageModifyRequestConsumer :
        IConsumer<IAddSceneImageRequest>,
        IConsumer<IUpdateSceneImageRequest>,
        IConsumer<IDeleteSceneImageRequest>
    {
        private readonly ILogger<SceneImageModifyRequestConsumer> _logger;
        private readonly IMapper _mapper;
        private readonly IMediator _mediator;

        public SceneImageModifyRequestConsumer(
            ILogger<SceneImageModifyRequestConsumer> logger,
            IMapper mapper,
            IMediator mediator)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Success takes two mediator round trips: the add command yields only AffectedEntityId, so
        /// the image is fetched again by that id to build the reply from stored values.
        /// </summary>
        public async Task Consume(ConsumeContext<IAddSceneImageRequest> context)
        {
            var sceneImage = context.Message.SceneImage;
            _logger.LogDebug("Scene image create request: {0}", sceneImage.FileName);

            var result = await _mediator.Send(new AddSceneImageCommand(
                                                  sceneImage.SceneId,
                                                  sceneImage.FileName,
                                                  sceneImage.FileType,
                                                  sceneImage.FileData,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Created scene image: {0}", result.AffectedEntityId);

                var cmdResult = await _mediator.Send(new GetSceneImageByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                // The qualified name fixes the mapping target to the broker contract
                // SceneImageInfo.
                var model = _mapper.Map<MessageBroker.Contracts.Payloads.SceneImageInfo>(cmdResult.Result);

                var response = new SceneImageModifiedResponse()
                {
                    Entity = model
                };

                // Returning here stops the error reply below from also being sent, so each outcome
                // produces a single response.
                await context.RespondAsync(response).ConfigureAwait(false);
                return;
            }

            _logger.LogWarning("Scene image add request failed. Error message: {0}", result.Message);

            // Only ErrorMessage is filled; ErrorCode keeps the int default of 0. The reply goes
            // out typed as IErrorResponse rather than as the private class.
            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Works like add, but the image of scene sceneImage.SceneId is replaced, and the reply
        /// reflects the image as stored after the update.
        /// </summary>
        public async Task Consume(ConsumeContext<IUpdateSceneImageRequest> context)
        {
            var sceneImage = context.Message.SceneImage;
            _logger.LogDebug("Scene image update request: {0}", sceneImage.Id);

            // Compared with add, the command also carries the payload's ConcurrencyToken. It
            // receives SceneId, not the Id that is logged above.
            var result = await _mediator.Send(new UpdateSceneImageCommand(
                                                  sceneImage.SceneId,
                                                  sceneImage.FileName,
                                                  sceneImage.FileType,
                                                  sceneImage.FileData,
                                                  sceneImage.ConcurrencyToken,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Updated scene image: {0}", result.AffectedEntityId);
                // The lookup uses AffectedEntityId from the result, not any id from the request
                // payload.
                var cmdResult = await _mediator.Send(new GetSceneImageByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                var model = _mapper.Map<MessageBroker.Contracts.Payloads.SceneImageInfo>(cmdResult.Result);

                var response = new SceneImageModifiedResponse()
                {
                    Entity = model
                };

                await context.RespondAsync(response).ConfigureAwait(false);

                return;
            }

            _logger.LogWarning("Scene image update request failed. Error message: {0}", result.Message);

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// The RespondAsync task is returned without awaiting. The payload is not read and no
        /// command is sent, so every delete request receives the same error message.
        /// </summary>
        public Task Consume(ConsumeContext<IDeleteSceneImageRequest> context)
        {
            _logger.LogInformation("Scene image deletion is not supported");

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = "Scene image deletion is not supported"
            };
            return context.RespondAsync<IErrorResponse>(errorResponse);
        }

        /// <summary>
        /// Private implementations of the contract interfaces, filled through object initializers
        /// in the Consume methods.
        /// </summary>
        private class SceneImageModifiedResponse: ISceneImageModifiedResponse
        {
            public MessageBroker.Contracts.Payloads.SceneImageInfo Entity { get; set; }
        }

        private class ErrorResponse: IErrorResponse
        {
            public string ErrorMessage { get; set; }
            public int ErrorCode { get; set; }
        }
    }
}
