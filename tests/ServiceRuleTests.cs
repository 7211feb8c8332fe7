/*
 * Tests the rules that sit around the commands: how UserService reads division claims, how
 * EntityMasker blanks scene content, how validation failures stop a command, and how
 * AmsEventConsumer reacts to events. Validation and the consumer run through the program's real
 * container. The consumer receives its message through a DispatchProxy that stands in for
 * MassTransit's consume context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using FluentValidation;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Consumers;
using Ixdalin.Map.Domain.Exceptions;
using Ixdalin.MessageBroker.Contracts.Facts.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using SceneInfo = Ixdalin.Map.Api.Models.SceneInfo;
using SceneImageInfo = Ixdalin.Map.Api.Models.SceneImageInfo;
using SceneNodeInfo = Ixdalin.Map.Api.Models.SceneNodeInfo;
using MassTransit;
using Xunit;

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// The rules beside the commands: claims, masking, validation and the division removal event.
    /// </summary>
    public class ServiceRuleTests : ServiceTest
    {
        public ServiceRuleTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void UserServiceTakesTheDivisionBeforeTheCommaOfEachGrantedDivisionClaim()
        {
            // The first claim value is "D1,Division D1" and the second is a bare "D2" of the same
            // type, so the expected result shows that a value without a comma is taken whole.
            var user = User("D1");
            user.Claims.Add(new UserClaim { Type = user.Claims[0].Type, Value = "D2" });
            // A claim of another type is ignored even though its value has the same
            // "division,name" shape.
            user.Claims.Add(new UserClaim { Type = "role", Value = "D3,Admin" });

            Assert.Equal(new[] { "D1", "D2" }, new UserService(user).GrantedDivisions);
            Assert.Empty(new UserService(new UserContext()).GrantedDivisions);
        }

        [Fact]
        public void EntityMaskerHidesTheContentOfScenesOutsideTheGrantedDivisions()
        {
            // Fills every field the masker may blank, so each assertion can see whether that field
            // was changed.
            SceneInfo Scene(string division) => new SceneInfo
            {
                DivisionId = division, Description = "About", SceneImage = new SceneImageInfo(),
                SceneNodes = new List<SceneNodeInfo> { new SceneNodeInfo() }
            };
            var masker = new EntityMasker();

            var masked = masker.MaskContent(new[] { "D1" }, Scene("D2"));
            // "d1" is kept for the granted "D1", so this test requires the division comparison to
            // ignore case.
            var kept = masker.MaskContent(new[] { "D1" }, Scene("d1"));

            Assert.Null(masked.Description);
            Assert.Null(masked.SceneImage);
            Assert.Empty(masked.SceneNodes);
            Assert.Equal("About", kept.Description);
            Assert.Single(kept.SceneNodes);
        }

        [Fact]
        public async Task ValidationFailuresOfAllRulesStopTheCommand()
        {
            var exception = await Assert.ThrowsAsync<MapDomainException>(() =>
                SendAsync(new AddSceneCommand("", null, null, false, null, Users("D1"), Context)));

            var failures = Assert.IsType<ValidationException>(exception.InnerException).Errors.Select(x => x.ErrorMessage);
            // Both messages appear in this order, so validation reports every failing rule instead
            // of stopping at the first.
            Assert.Equal(new[] { "Scene name cannot be empty", "Division id cannot be empty" }, failures);
            // Proves the rejected command stored nothing.
            Assert.Empty(await ResolveAsync<Application.Queries.ISceneQueries, IEnumerable<SceneInfo>>(x => x.GetScenesAsync()));
        }

        [Fact]
        public async Task OnlyTheAmsDivisionRemovalEventMovesScenes()
        {
            var scene = await AddSceneAsync("Hall", "D9");
            AmsEvent Event(string domainId, string eventTypeId, string divisionId) => new AmsEvent
            {
                DomainId = domainId, EventTypeId = eventTypeId,
                Properties = divisionId == null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["clients.clientid"] = divisionId }
            };
            // Each of these differs from the moving event in exactly one way: the domain, the type
            // id, the division missing or empty, or an event that is not an AmsEvent.
            var ignored = new Event[]
            {
                Event("XYZ", "201326872", "D9"), Event("ACE", "201326873", "D9"), Event("ACE", "removed", "D9"),
                Event("ACE", "201326872", null), Event("ACE", "201326872", ""), new OtherEvent()
            };

            foreach (var ev in ignored)
            {
                await ConsumeAsync(ev);
            }
            // After all the ignored events, the scene must still be in its original division.
            Assert.Equal("D9", (await LoadAsync(scene.Id)).DivisionId);
            await ConsumeAsync(Event("ACE", "201326872", "D9"));
            Assert.Equal("FF0000D300000002", (await LoadAsync(scene.Id)).DivisionId);
        }

        private async Task ConsumeAsync(Event ev)
        {
            using var scope = Fixture.Container.BeginLifetimeScope();
            // Creates an object that implements ConsumeContext, where every member call goes to
            // MessageContext.Invoke; the cast through object gives access to the proxy's Message
            // setter.
            var context = DispatchProxy.Create<ConsumeContext<IEventCreatedFact>, MessageContext>();
            ((MessageContext)(object)context).Message = new EventCreatedFact { Event = ev };
            // The consumer is resolved from the container in a fresh scope, so it receives its
            // real dependencies.
            await scope.Resolve<AmsEventConsumer>().Consume(context);
        }

        /// <summary>
        /// An Event that is not an AmsEvent, used to check that the consumer ignores other event
        /// types.
        /// </summary>
        private class OtherEvent : Event
        {
        }

        private class EventCreatedFact : IEventCreatedFact
        {
            public Event Event { get; set; }
        }

        /// <summary>
        /// A consume context that only carries its message.
        /// </summary>
        public class MessageContext : DispatchProxy
        {
            public IEventCreatedFact Message { get; set; }

            /// <summary>
            /// Only the Message getter is answered, so if the consumer uses any other member of the
            /// context, the test fails with that member's name.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_Message" ? Message : throw new NotSupportedException(targetMethod.Name);
        }
    }
}
