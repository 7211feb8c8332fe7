/*
 * Defines the domain events the scene aggregate records: a base that holds the context, three
 * abstract bases by the kind of entity concerned, and nine concrete events for added, modified and
 * removed. They are MediatR notifications, which MapContext publishes after a successful save.
 */
using System.Collections.Generic;
using Ixdalin.Map.Domain.AggregatesModel.SceneAggregate;
using MediatR;

namespace Ixdalin.Map.Domain.Events
{
    /// <summary>
    /// Base of the map domain events; Context tells who or which service made the change.
    /// </summary>
    public abstract class MapDomainEvent : INotification
    {
        /// <summary>
        /// The dictionary object is stored as passed, so it is the caller's own instance.
        /// </summary>
        protected MapDomainEvent(IDictionary<string, string> context) => Context = context;

        public IDictionary<string, string> Context { get; }
    }

    public abstract class SceneDomainEvent : MapDomainEvent
    {
        /// <summary>
        /// Holds the entity itself, so handlers read its values at publish time, including the id
        /// assigned by the save.
        /// </summary>
        protected SceneDomainEvent(Scene scene, IDictionary<string, string> context) : base(context) => Scene = scene;

        public Scene Scene { get; }
    }

    public abstract class SceneNodeDomainEvent : MapDomainEvent
    {
        protected SceneNodeDomainEvent(SceneNode sceneNode, IDictionary<string, string> context) : base(context) => SceneNode = sceneNode;

        public SceneNode SceneNode { get; }
    }

    public abstract class SceneImageDomainEvent : MapDomainEvent
    {
        protected SceneImageDomainEvent(SceneImage sceneImage, IDictionary<string, string> context) : base(context) => SceneImage = sceneImage;

        public SceneImage SceneImage { get; }
    }

    /// <summary>
    /// Recorded by Scene.NewScene, also for each child added with AddChildScene.
    /// </summary>
    public class SceneAddedDomainEvent : SceneDomainEvent
    {
        public SceneAddedDomainEvent(Scene scene, IDictionary<string, string> context) : base(scene, context) { }
    }

    /// <summary>
    /// Recorded by Scene.UpdateScene.
    /// </summary>
    public class SceneModifiedDomainEvent : SceneDomainEvent
    {
        public SceneModifiedDomainEvent(Scene scene, IDictionary<string, string> context) : base(scene, context) { }
    }

    /// <summary>
    /// Recorded by Scene.RemoveScene.
    /// </summary>
    public class SceneRemovedDomainEvent : SceneDomainEvent
    {
        public SceneRemovedDomainEvent(Scene scene, IDictionary<string, string> context) : base(scene, context) { }
    }

    /// <summary>
    /// Recorded by Scene.AddSceneNode.
    /// </summary>
    public class SceneNodeAddedDomainEvent : SceneNodeDomainEvent
    {
        public SceneNodeAddedDomainEvent(SceneNode sceneNode, IDictionary<string, string> context) : base(sceneNode, context) { }
    }

    /// <summary>
    /// Recorded by Scene.UpdateSceneNode.
    /// </summary>
    public class SceneNodeModifiedDomainEvent : SceneNodeDomainEvent
    {
        public SceneNodeModifiedDomainEvent(SceneNode sceneNode, IDictionary<string, string> context) : base(sceneNode, context) { }
    }

    /// <summary>
    /// Recorded by Scene.RemoveSceneNode after the node leaves SceneNodes.
    /// </summary>
    public class SceneNodeRemovedDomainEvent : SceneNodeDomainEvent
    {
        public SceneNodeRemovedDomainEvent(SceneNode sceneNode, IDictionary<string, string> context) : base(sceneNode, context) { }
    }

    /// <summary>
    /// Recorded by Scene.AddSceneImage.
    /// </summary>
    public class SceneImageAddedDomainEvent : SceneImageDomainEvent
    {
        public SceneImageAddedDomainEvent(SceneImage sceneImage, IDictionary<string, string> context) : base(sceneImage, context) { }
    }

    /// <summary>
    /// Recorded by Scene.UpdateSceneImage.
    /// </summary>
    public class SceneImageModifiedDomainEvent : SceneImageDomainEvent
    {
        public SceneImageModifiedDomainEvent(SceneImage sceneImage, IDictionary<string, string> context) : base(sceneImage, context) { }
    }

    /// <summary>
    /// Recorded by Scene.RemoveScene when the scene has an image.
    /// </summary>
    public class SceneImageRemovedDomainEvent : SceneImageDomainEvent
    {
        public SceneImageRemovedDomainEvent(SceneImage sceneImage, IDictionary<string, string> context) : base(sceneImage, context) { }
    }
}
