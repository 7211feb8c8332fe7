/*
 * Publishes an ISceneNodeAddedFact when a SceneNodeAddedDomainEvent is handled, mapping the API
 * SceneNodeInfo built by the base handler to the broker's SceneNodeInfo payload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.MessageBroker.Contracts.Facts.Maps;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.Events;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Application.DomainEventHandlers
{
    internal class NotifyClientOnSceneNodeAdded : NotifyClientOnMapChanges<SceneNodeAddedDomainEvent>
    {
        public NotifyClientOnSceneNodeAdded(ILogger<SceneNodeAddedDomainEvent> logger, IPublishEndpoint client, IMapper mapper) : base(logger, client, mapper)
        {
        }

        // ReSharper disable once ClassNeverInstantiated.Local
        private class SceneNodeAddedFact : ISceneNodeAddedFact
        {
            public Ixdalin.MessageBroker.Contracts.Payloads.SceneNodeInfo Entity { get; set; }
            /// <summary>
            /// Empty by default; SendChangeEventAsync sets it from the event's context.
            /// </summary>
            public IDictionary<string, string> Context { get; set; } = new Dictionary<string, string>();
        }

        protected override Task SendChangeEventAsync(object entity, IDictionary<string, string> context)
        {
            // The as cast gives null for a model that is not a SceneNodeInfo; a null context is
            // replaced by an empty dictionary.
            var fact = new SceneNodeAddedFact
            {
                Entity = Mapper.Map<Ixdalin.MessageBroker.Contracts.Payloads.SceneNodeInfo>(entity as SceneNodeInfo),
                Context = context ?? new Dictionary<string, string>()
            };
            // The base Handle awaits this task and logs any failure.
            return Client.Publish(fact);
        }
    }
}
