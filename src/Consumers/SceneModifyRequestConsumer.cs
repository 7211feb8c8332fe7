/*
 * Handles add, update and delete requests for scenes. Each handler builds a MediatR command from
 * the request's Scene payload, with a UserService made from the request's user context and the
 * request's Context. It answers with one reply: a SceneModifiedResponse when the command succeeds
 * or an ErrorResponse holding the command's message when it does not. Add and update reload the
 * stored scene by the returned id and map it with AutoMapper; delete echoes the payload it was
 * sent.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes;
using MassTransit;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
    internal class SceneModifyRequestConsumer :
        IConsumer<IAddSceneRequest>,
        IConsumer<IUpdateSceneRequest>,
        IConsumer<IDeleteSceneRequest>
    {
        private readonly ILogger<SceneModifyRequestConsumer> _logger;
        private readonly IMapper _mapper;
        private readonly IMediator _mediator;

        public SceneModifyRequestConsumer(
            ILogger<SceneModifyRequestConsumer> logger,
            IMapper mapper,
            IMediator mediator)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Success takes two mediator calls: AddSceneCommand yields only AffectedEntityId, and
        /// GetSceneByIdCommand loads the created scene. The reply therefore carries stored values
        /// rather than the request's.
        /// </summary>
        public async Task Consume(ConsumeContext<IAddSceneRequest> context)
        {
            var scene = context.Message.Scene;
            _logger.LogDebug("Scene create request: {0}", scene.Name);

            // No Id or ConcurrencyToken is passed; the new scene's id comes back in
            // result.AffectedEntityId.
            var result = await _mediator.Send(new AddSceneCommand(
                                                  scene.Name,
                                                  scene.Description,
                                                  scene.ParentSceneId,
                                                  scene.IsHome,
                                                  scene.DivisionId,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Created scene: {0}", result.AffectedEntityId);

                var cmdResult = await _mediator.Send(new GetSceneByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                // The broker SceneInfo is also the incoming payload type, which is why the delete
                // handler can reply with its payload without mapping.
                var model = _mapper.Map<SceneInfo>(cmdResult.Result);

                var response = new SceneModifiedResponse()
                {
                    Entity = model
                };

                await context.RespondAsync(response).ConfigureAwait(false);
                // Returning here stops the error reply below from also being sent.
                return;
            }

            _logger.LogWarning("Scene add request failed. Error message: {0}", result.Message);

            // Only ErrorMessage is filled; ErrorCode keeps the int default of 0.
            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as add, but the command carries the scene Id and ConcurrencyToken, so it names
        /// a specific stored scene.
        /// </summary>
        public async Task Consume(ConsumeContext<IUpdateSceneRequest> context)
        {
            var scene = context.Message.Scene;
            _logger.LogDebug("Scene update request: {0}", scene.Id);

            // Besides the basic fields, an update can also change the DivisionId, the parent and the
            // home flag.
            var result = await _mediator.Send(new UpdateSceneCommand(
                                                  scene.Id,
                                                  scene.Name,
                                                  scene.Description,
                                                  scene.IsHome,
                                                  scene.ConcurrencyToken,
                                                  scene.ParentSceneId,
                                                  scene.DivisionId,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Updated scene: {0}", result.AffectedEntityId);
                // The reload uses AffectedEntityId rather than scene.Id, so the reply follows
                // whatever id the command reports.
                var cmdResult = await _mediator.Send(new GetSceneByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                var model = _mapper.Map<SceneInfo>(cmdResult.Result);

                var response = new SceneModifiedResponse()
                {
                    Entity = model
                };

                await context.RespondAsync(response).ConfigureAwait(false);

                return;
            }

            _logger.LogWarning("Scene update request failed. Error message: {0}", result.Message);

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            // Typed as IErrorResponse, so the reply goes out under the contract interface rather
            // than the private class.
            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete sends only Id and ConcurrencyToken, and on success no reload follows.
        /// </summary>
        public async Task Consume(ConsumeContext<IDeleteSceneRequest> context)
        {
            var scene = context.Message.Scene;
            _logger.LogDebug("Scene delete request: {0}", scene.Id);

            var result = await _mediator.Send(new RemoveSceneCommand(
                                                  scene.Id,
                                                  scene.ConcurrencyToken,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Deleted scene: {0}", result.AffectedEntityId);

                // Entity is the incoming scene object, not a stored copy, so its fields are
                // exactly what the requester sent.
                var response = new SceneModifiedResponse()
                {
                    Entity = scene
                };

                await context.RespondAsync(response).ConfigureAwait(false);
                return;
            }

            _logger.LogWarning("Scene delete request failed. Error message: {0}", result.Message);

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Private implementations of the contract interfaces, filled through object initializers
        /// in the handlers.
        /// </summary>
        private class SceneModifiedResponse: ISceneModifiedResponse
        {
            public SceneInfo Entity { get; set; }
        }

        private class ErrorResponse: IErrorResponse
        {
            public string ErrorMessage { get; set; }
            public int ErrorCode { get; set; }
        }
    }
}
