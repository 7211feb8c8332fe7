/*
 * Reads scenes from the map.scenes table with Dapper over MySqlConnector, opening a new connection
 * per call from the configured connection string. GetScenesAsync lists the scene ids and then
 * loads each scene through GetSceneAsync at the same time, so each scene uses its own connection
 * and query.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Map.Api.Configuration;
using Ixdalin.Map.Api.Models;
using Dapper;

namespace Ixdalin.Map.Api.Application.Queries
{
    internal class SceneQueries : ISceneQueries
    {
        private readonly MapApiOptions _options;

        public SceneQueries(MapApiOptions options)
        {
            // Options are required because every query reads the connection string from them.
            _options = options ?? throw new ArgumentNullException(nameof(options)); 
        }

        public async Task<SceneInfo> GetSceneAsync(int sceneId)
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();
            var parameters = new DynamicParameters();
            parameters.Add("@SceneId", sceneId);
            // Aliases ParentId to ParentSceneId and RowVersion to ConcurrencyToken so Dapper can
            // fill the SceneInfo properties by name.
            var query = @"SELECT o.[Id],
                         o.[ParentId] as [ParentSceneId],
                         o.[Name],
                         o.[Description],
                         o.[IsHome],
                         o.[RowVersion] as [ConcurrencyToken]
                  FROM [map].[scenes] o
                  WHERE o.[Id]=@SceneId";
            // Returns null when no scene has the id.
            var result = await connection.QuerySingleOrDefaultAsync<SceneInfo>(query, parameters);
            return result;
        }

        public async Task<IEnumerable<SceneInfo>> GetScenesAsync()
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();
            var query = @"SELECT o.[Id] as [Id] FROM [map].[scenes] o";    

            var queryResponse = await connection.QueryAsync(query);
            // The cast is needed because non-generic QueryAsync returns dynamic rows.
            var tasks = queryResponse.Select(x => GetSceneAsync((int)x.Id)).ToArray();
            await Task.WhenAll(tasks);
            // All tasks have completed by now, so GetResult returns without blocking; results keep
            // the order in which the ids were read.
            return tasks.Select(x => x.GetAwaiter().GetResult());
        }

        public async Task<int?> GetHomeSceneAsync()
        {
            using var connection = new MySqlConnection(_options.ConnectionString);
            await connection.OpenAsync();
            var parameters = new DynamicParameters();
            parameters.Add("@Value", true);
            var query = @"SELECT o.[Id] FROM [map].[scenes] o WHERE o.[IsHome]=@Value";
            // Null when no scene is marked as home; Dapper throws if more than one row matches.
            var result = await connection.QuerySingleOrDefaultAsync<int?>(query, parameters);
            return result;
        }
    }
}
