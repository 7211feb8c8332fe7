/*
 * Scene repository over MapContext: GetAll builds a query with optional includes, GetAsync loads a
 * scene with its parent and its whole subtree, and UpdateAsync and DeleteAsync set the caller's
 * row version as the original value that the save checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Infrastructure.Repositories
{
    public class SceneRepository : ISceneRepository
    {
        private readonly MapContext _context;

        public SceneRepository(MapContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// The same context, so SaveEntitiesAsync saves what this repository tracked.
        /// </summary>
        public IUnitOfWork UnitOfWork => _context;

        /// <summary>
        /// No scene state marks publication, so onlyPublished filters nothing.
        /// </summary>
        public IQueryable<Scene> GetAll(bool onlyPublished = false, bool modulesRequired = false, bool imageDataRequired = false)
        {
            IQueryable<Scene> query = _context.Scenes;
            if (modulesRequired)
            {
                query = query.Include(x => x.SceneNodes);
            }
            if (imageDataRequired)
            {
                query = query.Include(x => x.SceneImage);
            }
            return query;
        }

        public async Task<Scene> GetAsync(int sceneId, bool includeSceneNodes = false, bool includeSceneImage = false)
        {
            var scene = await GetAll(false, includeSceneNodes, includeSceneImage).Include(x => x.Parent)
                .SingleOrDefaultAsync(x => x.Id == sceneId);

            // The child scenes are loaded level by level; tracking links them into Scenes.
            var level = scene == null ? new List<Scene>() : new List<Scene> { scene };
            // Each round fetches the children of the previous round: root 1 with children 2 and 3
            // and grandchild 4 goes [1] → [2, 3] → [4] → [], and the empty level ends the loop.
            while (level.Any())
            {
                // Cast to int? so Contains can compare with the nullable ParentId.
                var parentIds = level.Select(x => (int?)x.Id).ToList();
                // Child scenes get their images when asked but never their nodes.
                level = await GetAll(false, false, includeSceneImage).Where(x => parentIds.Contains(x.ParentId)).ToListAsync();
            }
            return scene;
        }

        public async Task AddAsync(Scene scene) => await _context.Scenes.AddAsync(scene);

        public Task UpdateAsync(Scene scene, byte[] rowVersion)
        {
            // Only the original value changes; the current RowVersion is set anew by
            // SaveEntitiesAsync.
            _context.Entry(scene).Property(x => x.RowVersion).OriginalValue = rowVersion;
            return Task.CompletedTask;
        }

        public async Task DeleteAsync(int sceneId, byte[] rowVersion)
        {
            var scene = await _context.Scenes.FindAsync(sceneId);
            await UpdateAsync(scene, rowVersion);
            _context.Scenes.Remove(scene);
        }
    }
}
