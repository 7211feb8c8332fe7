using System.Collections.Generic;
using Ixdalin.Map.Domain.Events;

namespace Ixdalin.Map.Domain.Common
{
    /// <summary>
    /// Base of the stored entities: an id, a row version that the unit of work renews on each save,
    /// and the domain events raised since the last save.
    /// </summary>
    public abstract class Entity
    {
        private readonly List<MapDomainEvent> _domainEvents = new List<MapDomainEvent>();

        public int Id { get; private set; }

        public byte[] RowVersion { get; set; }

        public IReadOnlyCollection<MapDomainEvent> DomainEvents => _domainEvents;

        protected void AddDomainEvent(MapDomainEvent domainEvent) => _domainEvents.Add(domainEvent);

        public void ClearDomainEvents() => _domainEvents.Clear();
    }
}
