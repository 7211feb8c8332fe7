/*
 * Reads scene nodes from MySQL through Dapper, opening a new connection from the configured
 * connection string on every call. The two list methods first query only node ids. They then load
 * each node in full by calling GetSceneNode once per id. Those lookups run concurrently, each on
 * its own connection, and the results come back in the order of the id query.
 */
using Ixdalin.Map.Api.Configuration;
using Ixdalin.Map.Api.Models;
using Dapper;
using System;
using System.Collections.Generic;
using MySqlConnector;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Map.Api.Application.Queries
{
    class SceneNodeQueries : ISceneNodeQueries
    {
        /// <summary>
        /// A null options object fails here, at construction, instead of at the first query.
        /// </summary>
        public SceneNodeQueries(MapApiOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task<IEnumerable<SceneNodeInfo>> GetAll()
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();

            // The untyped query yields dynamic rows, and only their Id column is read.
            var queryResponse = await connection.QueryAsync("SELECT o.[Id] FROM [map].[SceneNodes] o");
            // Passing the dynamic x.Id makes the call dynamic, so the cast restores a
            // Task<SceneNodeInfo>. ToArray starts every lookup at once.
            var tasks = queryResponse.Select(x => (Task<SceneNodeInfo>)GetSceneNode(x.Id)).ToArray();
            await Task.WhenAll(tasks);
            // After WhenAll every task has finished, so GetResult returns without blocking. An id
            // whose row has vanished meanwhile yields a null entry.
            return tasks.Select(x => x.GetAwaiter().GetResult());
        }

        public async Task<SceneNodeInfo> GetSceneNode(int sceneNodeId)
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();

            var queryParameters = new DynamicParameters();
            queryParameters.Add("@SceneNodeId", sceneNodeId);

            // The aliases let Dapper map Properties to JsonProperties and RowVersion to
            // ConcurrencyToken by name. The method returns null when no row joins and throws if
            // more than one does.
            var result = await connection.QuerySingleOrDefaultAsync<SceneNodeInfo>(
                @"SELECT o.[Id], s.[Id] as [SceneId], o.[ModuleNodeId], o.[ModuleId], o.[Name],
                         o.[Description], o.[Properties] as [JsonProperties], o.[RowVersion] as [ConcurrencyToken]
                  FROM [map].[sceneNodes] o, [map].[scenes] s
                  WHERE o.[Id]=@SceneNodeId AND o.[SceneId]=s.[Id]", queryParameters);

            return result;
        }

        public async Task<IEnumerable<SceneNodeInfo>> GetSceneNodes(int sceneId)
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();

            var queryParameters = new DynamicParameters();
            queryParameters.Add("@SceneId", sceneId);

            var queryResponse = await connection.QueryAsync(
                @"SELECT o.[Id]
                  FROM [map].[SceneNodes] o, [map].[Scenes] s
                  WHERE s.[Id]=@SceneId AND s.[Id]=o.[SceneId]", queryParameters);

            // An unknown scene or one without nodes gives an empty id list, so the method returns
            // an empty sequence.
            var tasks = queryResponse.Select(x => (Task<SceneNodeInfo>)GetSceneNode(x.Id)).ToArray();
            await Task.WhenAll(tasks);
            return tasks.Select(x => x.GetAwaiter().GetResult());
        }

        readonly MapApiOptions _options;
    }
}
