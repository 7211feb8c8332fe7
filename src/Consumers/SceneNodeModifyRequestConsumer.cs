/*
 * Handles add, update and delete requests for scene nodes. Each request payload becomes a MediatR
 * command that also carries a UserService built from the request's user context and the request's
 * Context. A successful add or update is followed by a GetSceneNodeByIdCommand on the returned id
 * and an AutoMapper mapping to SceneNodeInfo for the reply. A successful delete replies with the
 * payload as received. A failed command is answered with an ErrorResponse holding the command's
 * message, so each request gets one reply.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes;
using MassTransit;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
    internal class SceneNodeModifyRequestConsumer :
        IConsumer<IAddSceneNodeRequest>,
        IConsumer<IUpdateSceneNodeRequest>,
        IConsumer<IDeleteSceneNodeRequest>
    {
        private readonly ILogger<SceneNodeModifyRequestConsumer> _logger;
        private readonly IMapper _mapper;
        private readonly IMediator _mediator;

        public SceneNodeModifyRequestConsumer(
            ILogger<SceneNodeModifyRequestConsumer> logger,
            IMapper mapper,
            IMediator mediator)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// A new node is tied to a scene through SceneId. The stored node is reloaded for the
        /// reply.
        /// </summary>
        public async Task Consume(ConsumeContext<IAddSceneNodeRequest> context)
        {
            var sceneNode = context.Message.SceneNode;
            _logger.LogDebug("Scene node create request: {0}", sceneNode.Name);

            // ModuleNodeId and ModuleId are passed through unchanged alongside the node's own
            // fields, and Properties goes to the command as received.
            var result = await _mediator.Send(new AddSceneNodeCommand(
                                                  sceneNode.SceneId,
                                                  sceneNode.ModuleNodeId,
                                                  sceneNode.ModuleId,
                                                  sceneNode.Name,
                                                  sceneNode.Description,
                                                  sceneNode.Properties,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            // result.Success decides which reply is sent. AffectedEntityId is read only on this
            // branch, where it identifies the created node.
            if (result.Success)
            {
                _logger.LogInformation("Created scene node: {0}", result.AffectedEntityId);

                var cmdResult = await _mediator.Send(new GetSceneNodeByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                // The broker SceneNodeInfo is also the incoming payload type, which is why delete
                // can put sceneNode into Entity without mapping.
                var model = _mapper.Map<SceneNodeInfo>(cmdResult.Result);

                var response = new SceneNodeModifiedResponse()
                {
                    Entity = model
                };

                await context.RespondAsync(response).ConfigureAwait(false);
                // This return keeps a successful add from also sending the error reply.
                return;
            }

            _logger.LogWarning("Scene node add request failed. Error message: {0}", result.Message);

            // ErrorCode is not set, so it goes out as the int default 0; only ErrorMessage carries
            // the failure.
            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Compared with add, the command also receives the node Id and the ConcurrencyToken. The
        /// reply is built from a fresh load, not from the request values.
        /// </summary>
        public async Task Consume(ConsumeContext<IUpdateSceneNodeRequest> context)
        {
            var sceneNode = context.Message.SceneNode;
            _logger.LogDebug("Scene node update request: {0}", sceneNode.Id);

            // The node is looked up inside the given SceneId, so a node cannot be moved to another
            // scene this way.
            var result = await _mediator.Send(new UpdateSceneNodeCommand(
                                                  sceneNode.Id,
                                                  sceneNode.SceneId,
                                                  sceneNode.ModuleNodeId,
                                                  sceneNode.ModuleId,
                                                  sceneNode.Name,
                                                  sceneNode.Description,
                                                  sceneNode.ConcurrencyToken,
                                                  sceneNode.Properties,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Updated scene node: {0}", result.AffectedEntityId);
                // Loading by AffectedEntityId after the update means the reply reflects what the
                // handler stored, not what the request sent.
                var cmdResult = await _mediator.Send(new GetSceneNodeByIdCommand(result.AffectedEntityId)).ConfigureAwait(false);
                var model = _mapper.Map<SceneNodeInfo>(cmdResult.Result);

                var response = new SceneNodeModifiedResponse()
                {
                    Entity = model
                };

                await context.RespondAsync(response).ConfigureAwait(false);

                return;
            }

            _logger.LogWarning("Scene node update request failed. Error message: {0}", result.Message);

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Here result.AffectedEntityId is only logged; the node is not fetched again after
        /// removal.
        /// </summary>
        public async Task Consume(ConsumeContext<IDeleteSceneNodeRequest> context)
        {
            var sceneNode = context.Message.SceneNode;
            _logger.LogDebug("Scene node delete request: {0}", sceneNode.Id);

            // Only the Id and the ConcurrencyToken from the payload are used. The other payload
            // fields reach the reply but are not checked against the stored node.
            var result = await _mediator.Send(new RemoveSceneNodeCommand(
                                                  sceneNode.Id,
                                                  sceneNode.ConcurrencyToken,
                                                  new UserService(context.Message.UserContext),
                                                  context.Message.Context)).ConfigureAwait(false);

            if (result.Success)
            {
                _logger.LogInformation("Deleted scene node: {0}", result.AffectedEntityId);

                var response = new SceneNodeModifiedResponse()
                {
                    Entity = sceneNode
                };

                await context.RespondAsync(response).ConfigureAwait(false);
                // Returning after the reply keeps the failure branch from also responding.
                return;
            }

            _logger.LogWarning("Scene node delete request failed. Error message: {0}", result.Message);

            var errorResponse = new ErrorResponse()
            {
                ErrorMessage = result.Message
            };

            // Sent as IErrorResponse, the same error contract the add and update handlers use.
            await context.RespondAsync<IErrorResponse>(errorResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Private implementations of the contract interfaces, filled through object initializers.
        /// The settable Entity accepts both a mapped model and a received payload.
        /// </summary>
        private class SceneNodeModifiedResponse: ISceneNodeModifiedResponse
        {
            public SceneNodeInfo Entity { get; set; }
        }

        private class ErrorResponse: IErrorResponse
        {
            public string ErrorMessage { get; set; }
            public int ErrorCode { get; set; }
        }
    }
}
