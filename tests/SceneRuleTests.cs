/*
 * Sends scene commands straight to the application layer and checks the status of each refusal,
 * plus what the store holds afterwards. The tests cover the division grant for the scene and its
 * parent, the single home scene, token checks, parent handling on update and removal of whole
 * subtrees. The last test bypasses the commands and clashes two repositories from separate
 * lifetime scopes on the same row to show a save conflict.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Xunit;

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// The rules of the scene commands: divisions, parents, the home scene, tokens and subtrees.
    /// </summary>
    public class SceneRuleTests : ServiceTest
    {
        public SceneRuleTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task AddSceneRefusesAnUngrantedDivisionAndAMissingParent()
        {
            var forbidden = await SendAsync(new AddSceneCommand("Hall", null, null, false, "D2", Users("D1"), Context));
            // Parent 999 does not exist, so the command is answered NotFound with Success false
            // rather than adding a root scene.
            var notFound = await SendAsync(new AddSceneCommand("Hall", null, 999, false, "D1", Users("D1"), Context));

            Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.False(notFound.Success);
        }

        [Fact]
        public async Task ANewHomeSceneTakesTheFlagFromTheCurrentOne()
        {
            var first = await AddSceneAsync("First", "D1", isHome: true);
            // Only one scene holds the home flag: adding a second home clears it on the first.
            var second = await AddSceneAsync("Second", "D1", isHome: true);
            Assert.False((await LoadAsync(first.Id)).IsHome);
            Assert.True((await LoadAsync(second.Id)).IsHome);

            var third = await AddSceneAsync("Third", "D2");
            // Making the D2 scene home is Forbidden to a user granted D2 alone, while D1 plus D2
            // succeeds; taking the flag from the current home scene, which is in D1, needs its
            // division too.
            var forbidden = await SendAsync(new UpdateSceneCommand(third.Id, "Third", null, true, third.RowVersion, null, "D2", Users("D2"), Context));
            var updated = await SendAsync(new UpdateSceneCommand(third.Id, "Third", null, true, third.RowVersion, null, "D2", Users("D1", "D2"), Context));

            Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
            Assert.True(updated.Success, updated.Message);
            Assert.False((await LoadAsync(second.Id)).IsHome);
            Assert.True((await LoadAsync(third.Id)).IsHome);
        }

        [Fact]
        public async Task UpdateSceneChecksTheSceneDivisionsTokenAndNewParent()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var foreignParent = await AddSceneAsync("Site", "D2");
            UpdateSceneCommand Update(int id, byte[] token, int? parentId, string divisionId) =>
                new UpdateSceneCommand(id, "Hall", null, false, token, parentId, divisionId, Users("D1"), Context);

            // One update per refusal: missing scene gives NotFound, moving to an ungranted
            // division Forbidden, a wrong token Conflict, a missing parent NotFound and a parent
            // in D2 Forbidden.
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(Update(999, scene.RowVersion, null, "D1"))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(Update(scene.Id, scene.RowVersion, null, "D2"))).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(Update(scene.Id, new byte[] { 1 }, null, "D1"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(Update(scene.Id, scene.RowVersion, 999, "D1"))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(Update(scene.Id, scene.RowVersion, foreignParent.Id, "D1"))).StatusCode);
            // None of the refused updates attached a parent.
            Assert.Null((await LoadAsync(scene.Id)).ParentId);
        }

        [Fact]
        public async Task UpdateSceneKeepsTheParentWhenNoneIsGiven()
        {
            var parent = await AddSceneAsync("Site", "D1");
            var scene = await AddSceneAsync("Hall", "D1", parent.Id);

            // The parent id passed is null, and the scene stays under its parent: null means keep
            // the parent, not detach.
            var result = await SendAsync(new UpdateSceneCommand(scene.Id, "Great hall", null, false, scene.RowVersion, null, "D1", Users("D1"), Context));

            Assert.True(result.Success, result.Message);
            Assert.Equal(parent.Id, (await LoadAsync(scene.Id)).ParentId);
        }

        [Fact]
        public async Task RemovingASceneRemovesItsWholeSubtree()
        {
            var parent = await AddSceneAsync("Site", "D1");
            var child = await AddSceneAsync("Hall", "D1", parent.Id);
            var grandchild = await AddSceneAsync("Room", "D1", child.Id);
            await AddNodeAsync(grandchild.Id, "D1");
            // A node on the grandchild and an image on the child show that removal reaches
            // everything below the scene.
            await AddImageAsync(child.Id, "D1");

            var result = await SendAsync(new RemoveSceneCommand(parent.Id, parent.RowVersion, Users("D1"), Context));

            Assert.True(result.Success, result.Message);
            foreach (var id in new[] { parent.Id, child.Id, grandchild.Id })
            {
                Assert.Null(await LoadAsync(id));
            }
        }

        [Fact]
        public async Task RemovingASubtreeWithADescendantOutsideTheGrantedDivisionsIsRefused()
        {
            var parent = await AddSceneAsync("Site", "D1");
            var child = await AddSceneAsync("Hall", "D1", parent.Id);
            // A D2 user may add a D2 scene under the D1 child, so adding checks the new scene's
            // own division.
            var grandchild = await SendAsync(new AddSceneCommand("Room", null, child.Id, false, "D2", Users("D2"), Context));

            // A D1 user removing the top scene is refused because one descendant is in D2, and the
            // whole subtree stays, grandchild included.
            var result = await SendAsync(new RemoveSceneCommand(parent.Id, parent.RowVersion, Users("D1"), Context));

            Assert.Equal(HttpStatusCode.Forbidden, result.StatusCode);
            Assert.Single((await LoadAsync(child.Id)).Scenes, x => x.Id == grandchild.AffectedEntityId);
            // A missing scene gives NotFound even with a wrong token, so existence is checked
            // first.
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(new RemoveSceneCommand(999, new byte[] { 1 }, Users("D1"), Context))).StatusCode);
        }

        [Fact]
        public async Task AConcurrentChangeOnSaveAnswersConflict()
        {
            var stored = await AddSceneAsync("Hall", "D1");
            // Two lifetime scopes give two repositories whose units of work each load the same row
            // with the same RowVersion.
            using var first = Fixture.Container.BeginLifetimeScope();
            using var second = Fixture.Container.BeginLifetimeScope();
            var firstRepository = first.Resolve<ISceneRepository>();
            var secondRepository = second.Resolve<ISceneRepository>();
            var firstScene = await firstRepository.GetAsync(stored.Id);
            var secondScene = await secondRepository.GetAsync(stored.Id);

            firstScene.Name = "First";
            await firstRepository.UpdateAsync(firstScene, firstScene.RowVersion);
            var saved = await firstRepository.UnitOfWork.SaveEntitiesAsync();
            secondScene.Name = "Second";
            // The second scene still carries the RowVersion it was loaded with, so this step
            // passes and the clash only shows when saving.
            await secondRepository.UpdateAsync(secondScene, secondScene.RowVersion);
            var clashed = await secondRepository.UnitOfWork.SaveEntitiesAsync();

            Assert.True(saved.Success);
            // The clash is answered as a Conflict result from SaveEntitiesAsync rather than
            // thrown, and the first save's name stays stored.
            Assert.Equal(HttpStatusCode.Conflict, clashed.StatusCode);
            Assert.Equal("First", (await LoadAsync(stored.Id)).Name);
        }
    }
}
