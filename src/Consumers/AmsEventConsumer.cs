/*
 * Reacts to event-created facts from the message broker by moving scenes from one division to a
 * fixed division when a particular kind of AmsEvent arrives. Consume drops null messages and
 * events that are not AmsEvent. ProcessEventAsync checks the domain, the type id and the division
 * property. ReassociateScenesAsync then updates every scene in the repository whose DivisionId
 * matches and commits them all with one save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.MessageBroker.Contracts.Facts.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Map.Api.Consumers
{
    internal class AmsEventConsumer: IConsumer<IEventCreatedFact>
    {
        private readonly ILogger<AmsEventConsumer> _logger;
        private readonly ISceneRepository _sceneRepository;

        public AmsEventConsumer(
            ILogger<AmsEventConsumer> logger,
            ISceneRepository sceneRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sceneRepository = sceneRepository ?? throw new ArgumentNullException(nameof(sceneRepository));
        }

        /// <summary>
        /// A null context or message, or an Event that is not an AmsEvent, yields a completed task
        /// without logging; only AmsEvent instances go further.
        /// </summary>
        public Task Consume(ConsumeContext<IEventCreatedFact> context)
        {
            if (context?.Message == null)
            {
                return Task.CompletedTask;
            }

            if (context.Message.Event is AmsEvent ev)
            {
                return ProcessEventAsync(ev);
            }

            return Task.CompletedTask;
        }

        private Task ProcessEventAsync(AmsEvent ev)
        {
            _logger.LogInformation("Processing event: {0} (DomainId: {1}, EventTypeId: {2}, Text: {3})", ev.EventGuid, ev.DomainId, ev.EventTypeId, ev.Text);

            // The && chain short-circuits left to right. DomainId must equal "ACE" exactly
            // (case-sensitive), EventTypeId must parse as an int equal to the fixed type id, and
            // "clients.clientid" must be present and non-empty. For example, EventTypeId "abc"
            // fails TryParse, so Properties is never read.
            if (ev.DomainId == "ACE" && int.TryParse(ev.EventTypeId, out var eventTypeId) && eventTypeId == 201326872 && ev.Properties.TryGetValue("clients.clientid", out var divisionId) && !string.IsNullOrEmpty(divisionId))
            {
                return ReassociateScenesAsync(divisionId);
            }

            return Task.CompletedTask;
        }

        private async Task ReassociateScenesAsync(string divisionId)
        {
            _logger.LogDebug("Received request to migrate scenes from {0}->{1} division", divisionId, "FF0000D300000002");

            // Filtering compares DivisionId with ordinal string equality. An empty result returns
            // before the try block, so no update or save is attempted.
            var scenes = _sceneRepository.GetAll(true, false, false).Where(x => x.DivisionId == divisionId).ToList();
            if (scenes.Count == 0)
            {
                return;
            }

            try
            {
                foreach (var scene in scenes)
                {
                    // The new id is assigned before UpdateAsync, so the update carries it, and the
                    // log line reads the reassigned value back from the scene.
                    scene.DivisionId = "FF0000D300000002";
                    _logger.LogDebug("Migrating scene: {0} from {1}->{2} division", scene.Id, divisionId, scene.DivisionId);
                    await _sceneRepository.UpdateAsync(scene, scene.RowVersion);
                }

                // One save commits all the reassignments together. If it throws, the error is logged
                // and the event faults, so it is kept in the endpoint's error queue.
                await _sceneRepository.UnitOfWork.SaveEntitiesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to migrate scene");
                // throw; keeps the original stack trace. The catch covers the per-scene updates
                // and the save, but not the GetAll query above it.
                throw;
            }
        }
    }
}
