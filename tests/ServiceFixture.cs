/*
 * Gives the tests the program's own container with its message bus running, plus a second client
 * bus on the same RabbitMQ host that records every published fact into a shared queue. Test
 * parallelization is switched off, and every test joins the "service" collection, so one fixture
 * is shared by tests that run one after another. InitializeAsync must finish before any test, and
 * DisposeAsync reverses it. The ServiceTest constructor resets the database and empties the fact
 * queue before each test. Its helpers then send requests over the client bus, poll the queue for
 * facts, and run mediator commands or services inside fresh container scopes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using Ixdalin.Map.Infrastructure;
using Ixdalin.MessageBroker.Contracts.Facts.Maps;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;
using MediatR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// xUnit creates ServiceFixture once for this collection and hands that same instance to the
    /// constructor of every test class marked [Collection("service")].
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// The program's own container with its bus started, and a client bus on the same RabbitMQ that
    /// keeps the facts it receives.
    /// </summary>
    public sealed class ServiceFixture : IAsyncLifetime
    {
        /// <summary>
        /// Stays null until InitializeAsync has run; it is built from the same configuration the
        /// client bus reads its broker settings from.
        /// </summary>
        internal IContainer Container { get; private set; }

        public IBusControl Client { get; private set; }

        /// <summary>
        /// Handlers on the client bus fill this queue while tests poll it from their own threads,
        /// so it has to be a concurrent collection.
        /// </summary>
        public ConcurrentQueue<object> Facts { get; } = new ConcurrentQueue<object>();

        public async Task InitializeAsync()
        {
            var configuration = Program.LoadConfiguration();
            Container = Program.BuildContainer(configuration);
            await Container.Resolve<IBusControl>().StartAsync();
            Client = Bus.Factory.CreateUsingRabbitMq(config =>
            {
                config.Host(configuration["MessageBroker:Host"], "/", host =>
                {
                    host.Username(configuration["MessageBroker:Username"]);
                    host.Password(configuration["MessageBroker:Password"]);
                });
                // An endpoint without a name, which MassTransit makes a temporary queue for this
                // client; each handler below subscribes it to one fact type.
                config.ReceiveEndpoint(endpoint =>
                {
                    Collect<ISceneAddedFact>(endpoint);
                    Collect<ISceneUpdatedFact>(endpoint);
                    Collect<ISceneDeletedFact>(endpoint);
                    Collect<ISceneNodeAddedFact>(endpoint);
                    Collect<ISceneNodeUpdatedFact>(endpoint);
                    Collect<ISceneNodeDeletedFact>(endpoint);
                    Collect<ISceneImageAddedFact>(endpoint);
                    Collect<ISceneImageUpdatedFact>(endpoint);
                    Collect<ISceneImageDeletedFact>(endpoint);
                    Collect<IVersionFact>(endpoint);
                });
            });
            await Client.StartAsync();
        }

        /// <summary>
        /// Enqueues the message and returns at once, so the handler never fails or delays delivery;
        /// the stored object is the received message, which OfType&lt;T&gt; in FactAsync matches.
        /// </summary>
        private void Collect<T>(IReceiveEndpointConfigurator endpoint) where T : class =>
            endpoint.Handler<T>(context =>
            {
                Facts.Enqueue(context.Message);
                return Task.CompletedTask;
            });

        /// <summary>
        /// Stops the client first so it stops collecting, then the program's bus, and only then
        /// disposes the container that owns it.
        /// </summary>
        public async Task DisposeAsync()
        {
            await Client.StopAsync();
            await Container.Resolve<IBusControl>().StopAsync();
            Container.Dispose();
        }
    }

    /// <summary>
    /// Base of the tests: each starts on an empty database "map".
    /// </summary>
    [Collection("service")]
    public abstract class ServiceTest
    {
        /// <summary>
        /// A single dictionary shared by every command of every test, so a test that changes it
        /// changes it for all later ones.
        /// </summary>
        protected static readonly IDictionary<string, string> Context = new Dictionary<string, string> { ["user"] = "tester" };

        /// <summary>
        /// Reads UserService's private claim type by reflection so the claims built by User carry
        /// exactly the type UserService checks; if the field is gone, GetField returns null and
        /// initializing this class fails.
        /// </summary>
        private static readonly string GrantedDivisionClaim = (string)typeof(UserService)
            .GetField("GrantedDivisionClaim", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// xUnit creates a new test instance for each test, so this reset runs before every test,
        /// not once per class.
        /// </summary>
        protected ServiceTest(ServiceFixture fixture)
        {
            Fixture = fixture;
            using var scope = fixture.Container.BeginLifetimeScope();
            var database = scope.Resolve<MapContext>().Database;
            database.EnsureDeleted();
            database.EnsureCreated();
            // Discards facts left from earlier tests so FactAsync cannot match them; TryDequeue
            // returns false once the queue is empty.
            while (fixture.Facts.TryDequeue(out _))
            {
            }
        }

        protected ServiceFixture Fixture { get; }

        /// <summary>
        /// A user granted the divisions, both as claims (commands) and as granted divisions (queries).
        /// </summary>
        protected static UserContext User(params string[] divisions) => new UserContext
        {
            Claims = divisions.Select(x => new UserClaim { Type = GrantedDivisionClaim, Value = x + ",Division " + x }).ToList(),
            GrantedDivisions = divisions.ToDictionary(x => x, x => "Division " + x)
        };

        /// <summary>
        /// For example, Users("D1") carries the claim value "D1,Division D1" and GrantedDivisions
        /// {D1: "Division D1"}; a repeated division makes ToDictionary throw.
        /// </summary>
        internal static UserService Users(params string[] divisions) => new UserService(User(divisions));

        /// <summary>
        /// Builds a new request client on every call; if no response arrives within 30 seconds,
        /// MassTransit fails the task with a request timeout.
        /// </summary>
        protected Task<Response<TResponse>> RequestAsync<TRequest, TResponse>(object values)
            where TRequest : class where TResponse : class =>
            Fixture.Client.CreateRequestClient<TRequest>(TimeSpan.FromSeconds(30)).GetResponse<TResponse>(values);

        /// <summary>
        /// The response can be either of two types, so the caller can check whether an error
        /// message came back instead.
        /// </summary>
        protected Task<Response<TResponse, TError>> RequestAsync<TRequest, TResponse, TError>(object values)
            where TRequest : class where TResponse : class where TError : class =>
            Fixture.Client.CreateRequestClient<TRequest>(TimeSpan.FromSeconds(30)).GetResponse<TResponse, TError>(values);

        /// <summary>
        /// Polls up to 150 times with 100 ms pauses, about 15 seconds in total; it only reads the
        /// queue, so a fact returned once can be returned again later in the same test.
        /// </summary>
        protected async Task<T> FactAsync<T>(Func<T, bool> match)
        {
            for (var i = 0; i < 150; i++)
            {
                var fact = Fixture.Facts.OfType<T>().FirstOrDefault(match);
                if (fact != null)
                {
                    return fact;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException("No " + typeof(T).Name);
        }

        internal async Task<TResponse> SendAsync<TResponse>(IRequest<TResponse> command)
        {
            // Each command gets its own lifetime scope, which is disposed after the awaited Send
            // finishes, so scoped services are not shared between commands.
            using var scope = Fixture.Container.BeginLifetimeScope();
            return await scope.Resolve<IMediator>().Send(command);
        }

        internal async Task<TResult> ResolveAsync<TService, TResult>(Func<TService, Task<TResult>> use)
        {
            // Awaiting inside the using keeps the scope and the resolved service alive until the
            // delegate's task has completed.
            using var scope = Fixture.Container.BeginLifetimeScope();
            return await use(scope.Resolve<TService>());
        }

        /// <summary>
        /// Loads the scene in a scope separate from the ones that ran the commands.
        /// </summary>
        internal Task<Scene> LoadAsync(int sceneId) =>
            ResolveAsync<ISceneRepository, Scene>(x => x.GetAsync(sceneId, true, true));

        internal async Task<Scene> AddSceneAsync(string name, string divisionId, int? parentId = null, bool isHome = false)
        {
            // The user is granted only the scene's own division, so permission checks pass for
            // that division alone.
            var result = await SendAsync(new AddSceneCommand(name, "About " + name, parentId, isHome, divisionId, Users(divisionId), Context));
            Assert.True(result.Success, result.Message);
            // The scene is taken as the last entity of the result; the cast throws if that entity
            // is of another type.
            return (Scene)result.Entities.Last();
        }

        internal async Task<SceneNode> AddNodeAsync(int sceneId, string divisionId)
        {
            // The node gets fixed values and one "color" property, since these tests need only
            // some node in the scene.
            var result = await SendAsync(new AddSceneNodeCommand(sceneId, "N1", "M1", "Door", null,
                new Dictionary<string, string> { ["color"] = "red" }, Users(divisionId), Context));
            Assert.True(result.Success, result.Message);
            return (SceneNode)result.Entities.Last();
        }

        internal async Task<SceneImage> AddImageAsync(int sceneId, string divisionId)
        {
            // A three-byte PNG payload is enough content for the image command.
            var result = await SendAsync(new AddSceneImageCommand(sceneId, "plan.png", "image/png", new byte[] { 1, 2, 3 }, Users(divisionId), Context));
            Assert.True(result.Success, result.Message);
            return (SceneImage)result.Entities.Last();
        }
    }
}
