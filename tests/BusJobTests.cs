/*
 * Runs the map service's bus jobs end to end: each test either sends a request through the
 * fixture's bus client and checks the typed answer, or publishes a fact or command and waits for
 * its effect. Scenes, nodes and images are set up with the inherited Add helpers and read back
 * with LoadAsync or FactAsync. The modify tests share one path: ModifyAsync builds the request,
 * and Entity or Error then asserts which branch of the two-way response came back. Business
 * refusals arrive as IErrorResponse answers, while a failed command validation surfaces as a
 * RequestFaultException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Application.Queries;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.Facts.Events;
using Ixdalin.MessageBroker.Contracts.Facts.Maps;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneImages;
using Ixdalin.MessageBroker.Contracts.RequestResponse.SceneNodes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Scenes;
using MassTransit;
using Xunit;

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// The jobs as a client runs them: messages on RabbitMQ to the running service.
    /// </summary>
    public class BusJobTests : ServiceTest
    {
        public BusJobTests(ServiceFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Serves all nine add, update and delete requests. key names the entity property of the
        /// request interface (Scene, SceneNode or SceneImage), and divisions become the grant in
        /// the user context; the tests expect a division outside this list to be refused. The
        /// answer is either TResponse or IErrorResponse.
        /// </summary>
        private Task<Response<TResponse, IErrorResponse>> ModifyAsync<TRequest, TResponse>(string key, object entity, params string[] divisions)
            where TRequest : class where TResponse : class
        {
            // Context is the shared one from the base class; the fact test expects every map fact
            // to echo it back with user = tester.
            var values = new Dictionary<string, object> { [key] = entity, ["UserContext"] = User(divisions), ["Context"] = Context };
            return RequestAsync<TRequest, TResponse, IErrorResponse>(values);
        }

        /// <summary>
        /// Requires the success branch. On failure the assertion message carries the service's
        /// ErrorMessage, so a failing test shows why the service refused instead of a bare false;
        /// the return is never reached in that case because Assert.True throws.
        /// </summary>
        private static T Entity<T>(Response<T, IErrorResponse> response) where T : class
        {
            Assert.True(response.Is(out Response<T> success), response.Is(out Response<IErrorResponse> error) ? error.Message.ErrorMessage : "");
            return success.Message;
        }

        /// <summary>
        /// The mirror of Entity: requires the error branch and returns its text for Contains and
        /// Equal checks.
        /// </summary>
        private static string Error<T>(Response<T, IErrorResponse> response) where T : class
        {
            Assert.True(response.Is(out Response<IErrorResponse> error));
            return error.Message.ErrorMessage;
        }

        [Fact]
        public async Task ScenesRequestListsTheScenesOfTheGrantedDivisions()
        {
            var first = await AddSceneAsync("First", "D1");
            await AddSceneAsync("Second", "D1");
            await AddSceneAsync("Other", "D2");
            var site = await AddSceneAsync("Site", "D2");
            await AddSceneAsync("Hall", "D1", site.Id);
            await AddSceneAsync("Yard", "D2", site.Id);

            // A null SceneId asks for every visible scene, while an id narrows the answer to that
            // one scene, as the Single check on one confirms.
            var all = await RequestAsync<IScenesRequest, IScenesResponse>(new { UserContext = User("D1"), SceneId = (int?)null });
            var one = await RequestAsync<IScenesRequest, IScenesResponse>(new { UserContext = User("D1"), SceneId = (int?)first.Id });

            // Site is in D2 but is listed because its child Hall is in D1: an ungranted ancestor
            // of a granted scene stays in the tree. Other and Yard, D2 scenes with no D1 scene
            // below them, drop out. The kept ancestor is expected to carry a null Description.
            Assert.Equal(new[] { "First", "Hall", "Second", "Site" }, all.Message.Scenes.Select(x => x.Name).OrderBy(x => x));
            Assert.Null(all.Message.Scenes.Single(x => x.Name == "Site").Description);
            Assert.Equal("D1", Assert.Single(one.Message.Scenes).DivisionId);
        }

        [Fact]
        public async Task SceneNodesRequestListsTheNodesOfAScene()
        {
            var scene = await AddSceneAsync("Floor", "D1");
            var node = await AddNodeAsync(scene.Id, "D1");
            // The node in a second scene, Roof, must not appear, so the single result proves the
            // SceneId filter.
            await AddNodeAsync((await AddSceneAsync("Roof", "D1")).Id, "D1");

            var response = await RequestAsync<ISceneNodesRequest, ISceneNodesResponse>(
                new { UserContext = User("D1"), SceneId = (int?)scene.Id, ModuleNodeId = "N1" });

            var found = Assert.Single(response.Message.SceneNodes);
            Assert.Equal(node.Id, found.Id);
            // Properties come back as a dictionary; red under color is the value the test expects
            // AddNodeAsync to have stored, also seen as raw JSON in ContainerJobTests.
            Assert.Equal("red", found.Properties["color"]);
        }

        [Fact]
        public async Task SceneImagesRequestListsTheImageOfAScene()
        {
            var scene = await AddSceneAsync("Floor", "D1");
            await AddImageAsync(scene.Id, "D1");

            var response = await RequestAsync<ISceneImagesRequest, ISceneImagesResponse>(new { UserContext = User("D1"), SceneId = (int?)scene.Id });

            var image = Assert.Single(response.Message.SceneImages);
            // FileData must round-trip byte for byte through the bus and the store.
            Assert.Equal(new byte[] { 1, 2, 3 }, image.FileData);
            Assert.Equal("image/png", image.FileType);
        }

        [Fact]
        public async Task AddSceneRequestAnswersTheStoredScene()
        {
            var response = await ModifyAsync<IAddSceneRequest, ISceneModifiedResponse>("Scene", new SceneInfo { Name = "Hall", DivisionId = "D1" }, "D1");

            // The store assigns the Id, and the answer carries a non-empty concurrency token, the
            // value a later update or delete must send back.
            var scene = Entity(response).Entity;
            Assert.True(scene.Id > 0);
            Assert.Equal("D1", scene.DivisionId);
            Assert.NotEmpty(scene.ConcurrencyToken);
        }

        [Fact]
        public async Task AddSceneRequestInAnUngrantedDivisionAnswersAnError()
        {
            // Only D1 is granted, so a scene in D2 is answered with an IErrorResponse containing
            // "not allowed" rather than a fault.
            var response = await ModifyAsync<IAddSceneRequest, ISceneModifiedResponse>("Scene", new SceneInfo { Name = "Hall", DivisionId = "D2" }, "D1");

            Assert.Contains("not allowed", Error(response));
        }

        [Fact]
        public async Task AddSceneRequestWithAnEmptyNameFaults()
        {
            // An empty name is not answered with an error; the consumer faults, and the request
            // client throws RequestFaultException. The message names AddSceneCommand, so
            // validation runs on the command built from the request.
            var fault = await Assert.ThrowsAsync<RequestFaultException>(() =>
                ModifyAsync<IAddSceneRequest, ISceneModifiedResponse>("Scene", new SceneInfo { Name = "", DivisionId = "D1" }, "D1"));

            Assert.Contains("Command Validation Errors for type AddSceneCommand", fault.Message);
        }

        [Fact]
        public async Task UpdateSceneRequestChangesTheSceneOnceForAToken()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            // The token is the RowVersion from setup; the same update object is sent twice.
            var update = new SceneInfo { Id = scene.Id, Name = "Great hall", DivisionId = "D1", ConcurrencyToken = scene.RowVersion };

            var updated = Entity(await ModifyAsync<IUpdateSceneRequest, ISceneModifiedResponse>("Scene", update, "D1")).Entity;
            // The second send still carries the token the first update has already replaced, so it
            // must be refused.
            var stale = await ModifyAsync<IUpdateSceneRequest, ISceneModifiedResponse>("Scene", update, "D1");

            Assert.Equal("Great hall", updated.Name);
            // Every save gives the scene a new token, which is why the stale send fails with "old
            // concurrency token".
            Assert.NotEqual(scene.RowVersion, updated.ConcurrencyToken);
            Assert.Contains("old concurrency token", Error(stale));
        }

        [Fact]
        public async Task DeleteSceneRequestRemovesTheScene()
        {
            var scene = await AddSceneAsync("Hall", "D1");

            // The first delete carries a made-up token and must be refused without removing the
            // scene, so the second, with the stored RowVersion, still finds it.
            var stale = await ModifyAsync<IDeleteSceneRequest, ISceneModifiedResponse>("Scene",
                new SceneInfo { Id = scene.Id, ConcurrencyToken = new byte[16] }, "D1");
            var response = await ModifyAsync<IDeleteSceneRequest, ISceneModifiedResponse>("Scene",
                new SceneInfo { Id = scene.Id, ConcurrencyToken = scene.RowVersion }, "D1");

            Assert.Contains("old concurrency token", Error(stale));
            Assert.Equal(scene.Id, Entity(response).Entity.Id);
            // LoadAsync gives null once the scene is gone.
            Assert.Null(await LoadAsync(scene.Id));
        }

        [Fact]
        public async Task AddSceneNodeRequestAnswersTheStoredNode()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var node = new SceneNodeInfo { SceneId = scene.Id, ModuleNodeId = "N7", ModuleId = "M1", Name = "Door", Properties = new Dictionary<string, string> { ["x"] = "1" } };

            var added = Entity(await ModifyAsync<IAddSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode", node, "D1")).Entity;

            Assert.True(added.Id > 0);
            Assert.Equal(scene.Id, added.SceneId);
            // The properties dictionary round-trips through the request and the store, and the
            // answer again holds a token for later changes.
            Assert.Equal("1", added.Properties["x"]);
            Assert.NotEmpty(added.ConcurrencyToken);
        }

        [Fact]
        public async Task UpdateSceneNodeRequestChangesTheNode()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var node = await AddNodeAsync(scene.Id, "D1");
            var update = new SceneNodeInfo
            {
                Id = node.Id, SceneId = scene.Id, ModuleNodeId = "N1", ModuleId = "M1", Name = "Gate",
                Properties = new Dictionary<string, string> { ["color"] = "blue" }, ConcurrencyToken = node.RowVersion
            };

            var updated = Entity(await ModifyAsync<IUpdateSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode", update, "D1")).Entity;

            Assert.Equal("Gate", updated.Name);
            Assert.Equal("blue", updated.Properties["color"]);
        }

        [Fact]
        public async Task DeleteSceneNodeRequestRemovesTheNode()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var node = await AddNodeAsync(scene.Id, "D1");

            var response = await ModifyAsync<IDeleteSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode",
                new SceneNodeInfo { Id = node.Id, ConcurrencyToken = node.RowVersion }, "D1");

            Assert.Equal(node.Id, Entity(response).Entity.Id);
            // Deleting a node leaves its scene in place, only without nodes.
            Assert.Empty((await LoadAsync(scene.Id)).SceneNodes);
        }

        [Fact]
        public async Task AddSceneImageRequestAnswersTheStoredImage()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var image = new SceneImageInfo { SceneId = scene.Id, FileName = "a.jpg", FileType = "image/jpeg", FileData = new byte[] { 9, 8 } };

            var added = Entity(await ModifyAsync<IAddSceneImageRequest, ISceneImageModifiedResponse>("SceneImage", image, "D1")).Entity;

            Assert.True(added.Id > 0);
            Assert.Equal(new byte[] { 9, 8 }, added.FileData);
            Assert.Equal("image/jpeg", added.FileType);
        }

        [Fact]
        public async Task UpdateSceneImageRequestReplacesTheImage()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var image = await AddImageAsync(scene.Id, "D1");
            // No Id is sent: the image is found through SceneId, since a scene holds at most one
            // image (see NodeAndImageRuleTests), and the answer keeps the stored Id.
            var update = new SceneImageInfo { SceneId = scene.Id, FileName = "b.gif", FileType = "image/gif", FileData = new byte[] { 7 }, ConcurrencyToken = image.RowVersion };

            var updated = Entity(await ModifyAsync<IUpdateSceneImageRequest, ISceneImageModifiedResponse>("SceneImage", update, "D1")).Entity;

            Assert.Equal(image.Id, updated.Id);
            Assert.Equal("b.gif", updated.FileName);
            Assert.Equal(new byte[] { 7 }, updated.FileData);
        }

        [Fact]
        public async Task DeleteSceneImageRequestIsRefused()
        {
            // No stored image is needed: a bare Id 1 is enough to get this exact refusal text.
            var response = await ModifyAsync<IDeleteSceneImageRequest, ISceneImageModifiedResponse>("SceneImage", new SceneImageInfo { Id = 1 }, "D1");

            Assert.Equal("Scene image deletion is not supported", Error(response));
        }

        [Fact]
        public async Task EachChangePublishesItsFactWithTheStoredEntityAndTheContext()
        {
            // Each step feeds on the entity answered by the one before, so every update and delete
            // carries the current token; the scene's token from the update is still accepted at
            // the end, so node and image changes leave it as it was.
            var scene = Entity(await ModifyAsync<IAddSceneRequest, ISceneModifiedResponse>("Scene", new SceneInfo { Name = "Hall", DivisionId = "D1" }, "D1")).Entity;
            scene = Entity(await ModifyAsync<IUpdateSceneRequest, ISceneModifiedResponse>("Scene",
                new SceneInfo { Id = scene.Id, Name = "Great hall", DivisionId = "D1", ConcurrencyToken = scene.ConcurrencyToken }, "D1")).Entity;
            var node = Entity(await ModifyAsync<IAddSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode",
                new SceneNodeInfo { SceneId = scene.Id, ModuleNodeId = "N1", ModuleId = "M1", Name = "Door", Properties = new Dictionary<string, string>() }, "D1")).Entity;
            node = Entity(await ModifyAsync<IUpdateSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode",
                new SceneNodeInfo { Id = node.Id, SceneId = scene.Id, ModuleNodeId = "N1", ModuleId = "M1", Name = "Gate", Properties = new Dictionary<string, string>(), ConcurrencyToken = node.ConcurrencyToken }, "D1")).Entity;
            // The node answered by the update is sent back whole, and its token is the latest one.
            Entity(await ModifyAsync<IDeleteSceneNodeRequest, ISceneNodeModifiedResponse>("SceneNode", node, "D1"));
            var image = Entity(await ModifyAsync<IAddSceneImageRequest, ISceneImageModifiedResponse>("SceneImage",
                new SceneImageInfo { SceneId = scene.Id, FileType = "image/png", FileData = new byte[] { 1 } }, "D1")).Entity;
            Entity(await ModifyAsync<IUpdateSceneImageRequest, ISceneImageModifiedResponse>("SceneImage",
                new SceneImageInfo { SceneId = scene.Id, FileType = "image/png", FileData = new byte[] { 2 }, ConcurrencyToken = image.ConcurrencyToken }, "D1"));
            // No image delete is sent, because that request is refused; the ISceneImageDeletedFact
            // awaited below is expected to come from removing the scene together with its image.
            Entity(await ModifyAsync<IDeleteSceneRequest, ISceneModifiedResponse>("Scene", scene, "D1"));

            // FactAsync picks each fact by entity id, so facts of other entities don't match; the
            // names and bytes show each fact carries the entity as stored at that step.
            Assert.Equal("Hall", (await FactAsync<ISceneAddedFact>(x => x.Entity.Id == scene.Id)).Entity.Name);
            Assert.Equal("Great hall", (await FactAsync<ISceneUpdatedFact>(x => x.Entity.Id == scene.Id)).Entity.Name);
            Assert.Equal("Door", (await FactAsync<ISceneNodeAddedFact>(x => x.Entity.Id == node.Id)).Entity.Name);
            Assert.Equal("Gate", (await FactAsync<ISceneNodeUpdatedFact>(x => x.Entity.Id == node.Id)).Entity.Name);
            Assert.Equal(new byte[] { 1 }, (await FactAsync<ISceneImageAddedFact>(x => x.Entity.Id == image.Id)).Entity.FileData);
            Assert.Equal(new byte[] { 2 }, (await FactAsync<ISceneImageUpdatedFact>(x => x.Entity.Id == image.Id)).Entity.FileData);
            await FactAsync<ISceneNodeDeletedFact>(x => x.Entity.Id == node.Id);
            await FactAsync<ISceneImageDeletedFact>(x => x.Entity.Id == image.Id);
            await FactAsync<ISceneDeletedFact>(x => x.Entity.Id == scene.Id);
            // IMapFact is covariant in TEntity and all three payloads are classes, so
            // OfType<IMapFact<object>> matches every scene, node and image fact the fixture has
            // collected.
            Assert.All(Fixture.Facts.OfType<IMapFact<object>>(), x => Assert.Equal("tester", x.Context["user"]));
        }

        [Fact]
        public async Task AmsDivisionRemovalMovesTheScenesOfTheDivision()
        {
            var moved = await AddSceneAsync("Hall", "D9");
            var kept = await AddSceneAsync("Yard", "D1");

            // The cast to Event matters: the contract declares the property as Event with
            // TypeNameHandling.Auto, so Newtonsoft writes the runtime type AmsEvent into the JSON
            // and the consumer can rebuild it. The clients.clientid property names the division
            // concerned, here D9.
            await Fixture.Client.Publish<IEventCreatedFact>(new
            {
                Event = (Event)new AmsEvent
                {
                    EventGuid = Guid.NewGuid(), DomainId = "ACE", EventTypeId = "201326872", Text = "Division removed",
                    Properties = new Dictionary<string, string> { ["clients.clientid"] = "D9" }
                }
            });

            // The event is handled asynchronously, so the test polls up to 100 times at 100 ms,
            // about ten seconds, until the scene leaves D9; if it never moves, the loop just ends
            // and the assertion below fails.
            for (var i = 0; i < 100 && (await LoadAsync(moved.Id)).DivisionId == "D9"; i++)
            {
                await Task.Delay(100);
            }
            // The moved scene must land in the division asserted here, and the scene in D1 must
            // stay where it is.
            Assert.Equal("FF0000D300000002", (await LoadAsync(moved.Id)).DivisionId);
            Assert.Equal("D1", (await LoadAsync(kept.Id)).DivisionId);
        }

        [Fact]
        public async Task SendVersionCommandPublishesTheVersionFact()
        {
            // The command has no members, so an empty object is enough to trigger the version
            // fact.
            await Fixture.Client.Publish<ISendVersionCommand>(new { });

            // Any version fact will do; the test expects its Version to match the service's own
            // assembly version and IsApi to be false.
            var fact = await FactAsync<IVersionFact>(x => true);
            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), fact.Version);
            Assert.False(fact.IsApi);
        }
    }
}
