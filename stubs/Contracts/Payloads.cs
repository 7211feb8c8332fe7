// Stand-in for the bus contracts library (Ixdalin.MessageBroker.Contracts), which no registry
// serves: the payloads, with only the members that the map service calls.
using System;
using System.Collections.Generic;

namespace Ixdalin.MessageBroker.Contracts.Payloads
{
    public class SceneInfo
    {
        public int Id { get; set; }
        public int? ParentSceneId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsHome { get; set; }
        public string DivisionId { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    public class SceneNodeInfo
    {
        public int Id { get; set; }
        public int SceneId { get; set; }
        public string ModuleNodeId { get; set; }
        public string ModuleId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    public class SceneImageInfo
    {
        public int Id { get; set; }
        public int SceneId { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public byte[] FileData { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    public class UserClaim
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class UserContext
    {
        public IList<UserClaim> Claims { get; set; }

        /// <summary>
        /// Keyed by division id.
        /// </summary>
        public IDictionary<string, string> GrantedDivisions { get; set; }
    }

    /// <summary>
    /// Base of the events carried by an event-created fact; the concrete type travels with it.
    /// </summary>
    public abstract class Event
    {
    }

    public class AmsEvent : Event
    {
        public Guid EventGuid { get; set; }
        public string DomainId { get; set; }
        public string EventTypeId { get; set; }
        public string Text { get; set; }
        public IDictionary<string, string> Properties { get; set; }
    }
}
