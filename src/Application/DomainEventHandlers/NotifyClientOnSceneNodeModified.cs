/*
 * Publishes an ISceneNodeUpdatedFact when a SceneNodeModifiedDomainEvent is handled, converting
 * the API SceneNodeInfo supplied by the base handler into the broker's SceneNodeInfo payload.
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
    internal class NotifyClientOnSceneNodeModified : NotifyClientOnMapChanges<SceneNodeModifiedDomainEvent>
    {
        public NotifyClientOnSceneNodeModified(ILogger<SceneNodeModifiedDomainEvent> logger, IPublishEndpoint client, IMapper mapper) : base(logger, client, mapper)
        {
        }

        // ReSharper disable once ClassNeverInstantiated.Local
        private class SceneNodeUpdatedFact : ISceneNodeUpdatedFact
        {
            public Ixdalin.MessageBroker.Contracts.Payloads.SceneNodeInfo Entity { get; set; }
            /// <summary>
            /// Starts empty and is overwritten when the fact is created.
            /// </summary>
            public IDictionary<string, string> Context { get; set; } = new Dictionary<string, string>();
        }

        protected override Task SendChangeEventAsync(object entity, IDictionary<string, string> context)
        {
            // A missing context becomes an empty dictionary; the as cast yields null for any model
            // other than SceneNodeInfo.
            var fact = new SceneNodeUpdatedFact
            {
                Entity = Mapper.Map<Ixdalin.MessageBroker.Contracts.Payloads.SceneNodeInfo>(entity as SceneNodeInfo),
                Context = context ?? new Dictionary<string, string>()
            };
            // Awaited by the base Handle, which logs instead of rethrowing a failed publish.
            return Client.Publish(fact);
        }
    }
}
