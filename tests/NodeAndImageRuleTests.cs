/*
 * Sends node and image commands straight to the application layer and checks the HTTP status each
 * refusal carries, which also fixes the order of the checks. Node commands look the node up within
 * the given scene and compare the token before the division; image commands keep one image per
 * scene and check the division before that rule. Every test ends by showing the stored data
 * untouched.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Application.Commands;
using Xunit;

namespace Ixdalin.Map.Api.Tests
{
    /// <summary>
    /// The rules of the node and image commands: the scene, its division, the entity and its token.
    /// </summary>
    public class NodeAndImageRuleTests : ServiceTest
    {
        /// <summary>
        /// Shared empty properties for every node command; no test adds to it.
        /// </summary>
        private static readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        public NodeAndImageRuleTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public async Task SceneNodeCommandsCheckTheSceneItsDivisionTheNodeAndItsToken()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var other = await AddSceneAsync("Yard", "D1");
            // The node lives in other, not in scene, so an update naming scene must not find it.
            var node = await AddNodeAsync(other.Id, "D1");
            AddSceneNodeCommand Add(int sceneId, string division) =>
                new AddSceneNodeCommand(sceneId, "N1", "M1", "Door", null, Properties, Users(division), Context);
            UpdateSceneNodeCommand Update(int sceneId, byte[] token) =>
                new UpdateSceneNodeCommand(node.Id, sceneId, "N1", "M1", "Gate", null, token, Properties, Users("D1"), Context);

            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(Add(999, "D1"))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(Add(scene.Id, "D2"))).StatusCode);
            // A valid token with the wrong scene gives NotFound: the node is looked up within the
            // given scene.
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(Update(scene.Id, node.RowVersion))).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(Update(other.Id, new byte[] { 1 }))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(new RemoveSceneNodeCommand(999, node.RowVersion, Users("D1"), Context))).StatusCode);
            // A wrong token sent by a D2 user gives Conflict, not Forbidden, so the token is
            // checked before the division; with the right token the same user gets Forbidden on
            // the next line.
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(new RemoveSceneNodeCommand(node.Id, new byte[] { 1 }, Users("D2"), Context))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(new RemoveSceneNodeCommand(node.Id, node.RowVersion, Users("D2"), Context))).StatusCode);
            // After all the refused commands the node is still there.
            Assert.Single((await LoadAsync(other.Id)).SceneNodes);
        }

        [Fact]
        public async Task SceneImageCommandsKeepOneImageAndCheckItsToken()
        {
            var scene = await AddSceneAsync("Hall", "D1");
            var image = new byte[] { 5 };
            UpdateSceneImageCommand Update(byte[] token, string division) =>
                new UpdateSceneImageCommand(scene.Id, "b.png", "image/png", image, token, Users(division), Context);

            // Updating before any image exists is a BadRequest, not NotFound: an image update
            // needs the stored image.
            Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(Update(new byte[] { 1 }, "D1"))).StatusCode);
            var stored = await AddImageAsync(scene.Id, "D1");
            // A second image for the same scene is a BadRequest: a scene holds one image.
            Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(new AddSceneImageCommand(scene.Id, "c.png", "image/png", image, Users("D1"), Context))).StatusCode);
            // A D2 user gets Forbidden here even though an image already exists, so the division
            // is checked before the one-image rule.
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(new AddSceneImageCommand(scene.Id, "c.png", "image/png", image, Users("D2"), Context))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(Update(stored.RowVersion, "D2"))).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(Update(new byte[] { 1 }, "D1"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(new AddSceneImageCommand(999, "c.png", "image/png", image, Users("D1"), Context))).StatusCode);
            // The stored image survives every refused command with the file name that the test
            // expects AddImageAsync to have given it.
            Assert.Equal("plan.png", (await LoadAsync(scene.Id)).SceneImage.FileName);
        }
    }
}
