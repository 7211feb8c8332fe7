/*
 * Base MediatR notification handler that turns a map domain event into a message published on the
 * bus. Handle first maps the event's scene, scene node or scene image to its API model through
 * GetEntity. The subclass's SendChangeEventAsync then maps that model to a broker payload and
 * publishes it with the event's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.Events;
using MassTransit;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Application.DomainEventHandlers
{
    internal abstract class NotifyClientOnMapChanges<TDomainEvent> : INotificationHandler<TDomainEvent> where TDomainEvent : MapDomainEvent
    {
        private readonly ILogger<TDomainEvent> _logger;

        /// <summary>
        /// Receives the non-null API model from GetEntity and the event's context, which may still
        /// be null.
        /// </summary>
        protected abstract Task SendChangeEventAsync(object entity, System.Collections.Generic.IDictionary<string, string> domainEventContext);

        protected NotifyClientOnMapChanges(ILogger<TDomainEvent> logger, IPublishEndpoint client, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        protected IMapper Mapper { get; }

        protected IPublishEndpoint Client { get; }

        public async Task Handle(TDomainEvent domainEvent, CancellationToken cancellationToken)
        {
            if (domainEvent == null) return;
            var domainEventName = domainEvent.GetType().Name;
            _logger.LogInformation("Received domain event: {0}", domainEventName);
            var entity = GetEntity(domainEvent);
            // Events of none of the three recognised kinds map to null, and nothing is published
            // for them.
            if (entity == null) return;
            try
            {
                // Publish failures are logged and swallowed, so a broker error does not fail the
                // domain event's MediatR publish; exceptions from GetEntity above are not caught.
                await SendChangeEventAsync(entity, domainEvent.Context).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to publish map element changed notification");
            }
        }

        /// <summary>
        /// Tests the scene, scene node and scene image event types in that order and maps the first
        /// match with AutoMapper.
        /// </summary>
        private object GetEntity(MediatR.INotification notification)
        {
            if (notification is SceneDomainEvent sceneDomainEvent)
            {
                return Mapper.Map<SceneInfo>(sceneDomainEvent.Scene);
            }

            if (notification is SceneNodeDomainEvent sceneNodeDomainEvent)
            {
                return Mapper.Map<SceneNodeInfo>(sceneNodeDomainEvent.SceneNode);
            }

            if (notification is SceneImageDomainEvent sceneImageDomainEvent)
            {
                return Mapper.Map<SceneImageInfo>(sceneImageDomainEvent.SceneImage);
            }

            return null;
        }
    }
}
