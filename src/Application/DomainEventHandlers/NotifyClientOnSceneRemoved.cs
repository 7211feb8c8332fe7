/*
 * Publishes an ISceneDeletedFact when a SceneRemovedDomainEvent is handled, converting the API
 * SceneInfo from the base handler into the broker's SceneInfo payload.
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
    internal class NotifyClientOnSceneRemoved : NotifyClientOnMapChanges<SceneRemovedDomainEvent>
    {
        public NotifyClientOnSceneRemoved(ILogger<SceneRemovedDomainEvent> logger, IPublishEndpoint client, IMapper mapper) : base(logger, client, mapper)
        {
        }

        // ReSharper disable once ClassNeverInstantiated.Local
        private class SceneDeletedFact : ISceneDeletedFact
        {
            public Ixdalin.MessageBroker.Contracts.Payloads.SceneInfo Entity { get; set; }
            /// <summary>
            /// Defaults to empty and is reassigned when the fact is built.
            /// </summary>
            public IDictionary<string, string> Context { get; set; } = new Dictionary<string, string>();
        }

        protected override Task SendChangeEventAsync(object entity, IDictionary<string, string> context)
        {
            // A null context is swapped for an empty dictionary; any model that is not a SceneInfo
            // becomes null through the as cast.
            var fact = new SceneDeletedFact
            {
                Entity = Mapper.Map<Ixdalin.MessageBroker.Contracts.Payloads.SceneInfo>(entity as SceneInfo),
                Context = context ?? new Dictionary<string, string>()
            };
            // The base Handle awaits the publish and logs rather than throws on failure.
            return Client.Publish(fact);
        }
    }
}
