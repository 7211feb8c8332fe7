/*
 * EF Core context for scenes, nodes, images and request ids, and the unit of work behind the scene
 * repository. SaveEntitiesAsync stamps fresh row versions on added and modified entities, takes
 * their pending domain events, saves, turns a concurrency failure into a Conflict result, and
 * publishes the events through MediatR only after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using Ixdalin.Map.Domain.Common;
using Ixdalin.Map.Domain.Events;
using Ixdalin.Map.Infrastructure.Idempotency;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.Map.Infrastructure
{
    /// <summary>
    /// The EF Core context of the map database and its unit of work.
    /// </summary>
    public class MapContext : DbContext, IUnitOfWork
    {
        private readonly IMediator _mediator;

        public MapContext(DbContextOptions<MapContext> options, IMediator mediator) : base(options)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public DbSet<Scene> Scenes { get; set; }

        public DbSet<ClientRequest> Requests { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keeps the event types out of the model, since entities expose them through
            // DomainEvents.
            modelBuilder.Ignore<MapDomainEvent>();
            modelBuilder.Entity<Scene>(scene =>
            {
                // EF Core adds the original RowVersion to the WHERE of updates and deletes; when
                // no row matches it throws DbUpdateConcurrencyException.
                scene.Property(x => x.RowVersion).IsConcurrencyToken();
                scene.HasOne(x => x.Parent).WithMany(x => x.Scenes).HasForeignKey(x => x.ParentId);
                scene.HasMany(x => x.SceneNodes).WithOne(x => x.Scene).HasForeignKey(x => x.SceneId);
                // One-to-one, with the foreign key on SceneImage.SceneId.
                scene.HasOne(x => x.SceneImage).WithOne().HasForeignKey<SceneImage>(x => x.SceneId);
            });
            modelBuilder.Entity<SceneNode>(sceneNode =>
            {
                sceneNode.ToTable("SceneNodes");
                sceneNode.Property(x => x.RowVersion).IsConcurrencyToken();
                // Properties is stored as one JSON text column and read back as a
                // Dictionary<string, string>.
                sceneNode.Property(x => x.Properties).HasConversion(
                    properties => JsonSerializer.Serialize(properties, (JsonSerializerOptions)null),
                    json => JsonSerializer.Deserialize<Dictionary<string, string>>(json, (JsonSerializerOptions)null));
            });
            modelBuilder.Entity<SceneImage>(sceneImage =>
            {
                sceneImage.ToTable("SceneImages");
                sceneImage.Property(x => x.RowVersion).IsConcurrencyToken();
            });
        }

        public async Task<OperationResult> SaveEntitiesAsync(CancellationToken cancellationToken = default)
        {
            // Listed once, so the row versions and the event list come from the same set of
            // entries.
            var entries = ChangeTracker.Entries<Entity>().ToList();
            foreach (var entry in entries.Where(x => x.State == EntityState.Added || x.State == EntityState.Modified))
            {
                // The original value stays as loaded or as UpdateAsync set it, so the save
                // succeeds only if the stored row still has that token.
                entry.Entity.RowVersion = Guid.NewGuid().ToByteArray();
            }
            var domainEvents = entries.SelectMany(x => x.Entity.DomainEvents).ToList();
            // Cleared before saving, so on a conflict these events are dropped and not published.
            entries.ForEach(x => x.Entity.ClearDomainEvents());

            try
            {
                await SaveChangesAsync(cancellationToken);
            }
            catch (DbUpdateConcurrencyException)
            {
                return OperationResult.FailureResult(HttpStatusCode.Conflict,
                    "The data was changed by someone else; it was using an old concurrency token.");
            }

            // Published after the save, so the events carry the stored ids and row versions.
            foreach (var domainEvent in domainEvents)
            {
                // Published one by one in the order collected; a handler's exception surfaces
                // after the data is already saved.
                await _mediator.Publish(domainEvent, cancellationToken);
            }
            return new OperationResult();
        }
    }
}
