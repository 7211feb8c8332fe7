/*
 * Publishes an ISceneAddedFact when a SceneAddedDomainEvent is handled, mapping the API SceneInfo
 * built by the base handler to the broker's SceneInfo payload.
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
    internal class NotifyClientOnSceneAdded : NotifyClientOnMapChanges<SceneAddedDomainEvent>
    {
        public NotifyClientOnSceneAdded(ILogger<SceneAddedDomainEvent> logger, IPublishEndpoint client, IMapper mapper) : base(logger, client, mapper)
        {
        }

        // ReSharper disable once ClassNeverInstantiated.Local
        private class SceneAddedFact : ISceneAddedFact
        {
            /// <summary>
            /// Broker payload type, distinct from the API SceneInfo that GetEntity produces.
            /// </summary>
            public Ixdalin.MessageBroker.Contracts.Payloads.SceneInfo Entity { get; set; }
            public IDictionary<string, string> Context { get; set; }
        }

        protected override Task SendChangeEventAsync(object entity, IDictionary<string, string> context)
        {
            // The as cast gives null if the base handler passed some other model; a null context
            // is replaced by an empty dictionary.
            var fact = new SceneAddedFact
            {
                Entity = Mapper.Map<Ixdalin.MessageBroker.Contracts.Payloads.SceneInfo>(entity as SceneInfo),
                Context = context ?? new Dictionary<string, string>()
            };
            // The base Handle awaits this task and logs any failure instead of rethrowing it.
            return Client.Publish(fact);
        }
    }
}
