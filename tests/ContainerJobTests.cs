/*
 * Drives the service's application layer directly through the fixture's Autofac container instead
 * of the bus: commands go through SendAsync, and services, queries and repositories are resolved
 * from Fixture.Container. The checks cover duplicate suppression by command id, the tree shaking
 * that hides scenes outside the grant, and the read-side queries against rows stored by the Add
 * helpers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Map.Api.Application.Commands;
using Ixdalin.Map.Api.Application.Queries;
using Ixdalin.Map.Api.Application.Services;
using Ixdalin.Map.Api.Models;
using Ixdalin.Map.Domain.Common;
using Xunit;

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// The jobs that other code runs through the program's container.
    /// </summary>
    public class ContainerJobTests : ServiceTest
    {
        public ContainerJobTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task IdentifiedCommandRunsItsCommandOncePerId()
        {
            var id = Guid.NewGuid();
            // Each call builds a new command object, but with the same id, so the second send is a
            // duplicate.
            IdentifiedCommand<AddSceneCommand, OperationResult> Identified() => new IdentifiedCommand<AddSceneCommand, OperationResult>(
                new AddSceneCommand("Hall", null, null, false, "D1", Users("D1"), Context), id);

            var first = await SendAsync(Identified());
            var second = await SendAsync(Identified());

            Assert.True(first.Success);
            // The duplicate is answered with null rather than a failed result, and only one scene
            // is stored.
            Assert.Null(second);
            Assert.Single(await ResolveAsync<ISceneQueries, System.Collections.Generic.IEnumerable<SceneInfo>>(x => x.GetScenesAsync()));
        }

        [Fact]
        public void ShakeTreeKeepsTheGrantedBranchesAndMarksHiddenChildren()
        {
            var scenes = new[]
            {
                new SceneInfo { Id = 1, DivisionId = "D1" },
                new SceneInfo { Id = 2, ParentSceneId = 1, DivisionId = "D2" },
                new SceneInfo { Id = 3, ParentSceneId = 2, DivisionId = "d1" },
                new SceneInfo { Id = 4, ParentSceneId = 1, DivisionId = "D2" }
            };

            // Only D1 is granted. Scene 3, in lower-case d1, is kept, so the test expects the
            // division match to ignore case; scene 2 in D2 stays as the ancestor of 3, and scene 4
            // in D2, with nothing granted below it, drops out.
            var shaken = Fixture.Container.Resolve<ISceneTreeShakingService>().ShakeTree(new[] { "D1" }, scenes).ToList();

            Assert.Equal(new[] { 1, 2, 3 }, shaken.Select(x => x.Id).OrderBy(x => x));
            // Scene 1 loses child 4 and is marked as having hidden children; scene 2 keeps its
            // only child 3 and is not.
            Assert.True(shaken.Single(x => x.Id == 1).HasInvisibleChilds);
            Assert.False(shaken.Single(x => x.Id == 2).HasInvisibleChilds);
        }

        [Fact]
        public async Task ReadSideQueriesReturnTheStoredRows()
        {
            await AddSceneAsync("Yard", "D1");
            var home = await AddSceneAsync("Hall", "D1", isHome: true);
            var node = await AddNodeAsync(home.Id, "D1");

            using var scope = Fixture.Container.BeginLifetimeScope();
            var scenes = scope.Resolve<ISceneQueries>();
            var nodes = scope.Resolve<ISceneNodeQueries>();

            Assert.Equal(home.Id, await scenes.GetHomeSceneAsync());
            // The query returns the stored RowVersion as ConcurrencyToken, the same token the bus
            // answers carry.
            Assert.Equal(home.RowVersion, (await scenes.GetSceneAsync(home.Id)).ConcurrencyToken);
            Assert.Equal(2, (await scenes.GetScenesAsync()).Count());
            var stored = await nodes.GetSceneNode(node.Id);
            Assert.Equal(home.Id, stored.SceneId);
            // JsonProperties holds the node's properties as raw JSON text, so the stored value red
            // appears inside it.
            Assert.Contains("red", stored.JsonProperties);
            Assert.Equal(node.Id, Assert.Single(await nodes.GetSceneNodes(home.Id)).Id);
            Assert.Single(await nodes.GetAll());
        }
    }
}
