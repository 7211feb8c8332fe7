/*
 * Holds a scene's fields, its child scenes, its nodes and at most one image, and changes them
 * through methods that each record a domain event on the entity they concern. The events keep
 * references, not copies of values, so handlers see the entity as it is when the unit of work
 * publishes them after saving. RemoveScene only records events; deleting the row is left to the
 * repository.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Map.Domain.Common;
using Ixdalin.Map.Domain.Events;

namespace Ixdalin.Map.Domain.AggregatesModel.SceneAggregate
{
    /// <summary>
    /// Aggregate root: a scene in the scene tree, with its nodes and at most one image. Each change
    /// made through its methods raises the matching domain event with the caller's context.
    /// </summary>
    public class Scene : Entity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsHome { get; set; }

        public string DivisionId { get; set; }

        /// <summary>
        /// Null for a top-level scene; UpdateScene sets this id, not the Parent navigation.
        /// </summary>
        public int? ParentId { get; set; }

        public Scene Parent { get; set; }

        /// <summary>
        /// Child scenes; filled by change tracking when the repository loads the tree level by
        /// level.
        /// </summary>
        public ICollection<Scene> Scenes { get; } = new List<Scene>();

        public ICollection<SceneNode> SceneNodes { get; } = new List<SceneNode>();

        /// <summary>
        /// Only AddSceneImage assigns a new image; the setter is private.
        /// </summary>
        public SceneImage SceneImage { get; private set; }

        public void NewScene(IDictionary<string, string> context) => AddDomainEvent(new SceneAddedDomainEvent(this, context));

        /// <summary>
        /// The added event goes on the child, not on this scene, so it is published only if the
        /// child is tracked when the unit of work saves.
        /// </summary>
        public void AddChildScene(Scene scene, IDictionary<string, string> context)
        {
            Scenes.Add(scene);
            scene.NewScene(context);
        }

        public void UpdateScene(string name, string description, int? parentId, bool isHome, string divisionId,
            IDictionary<string, string> context)
        {
            Name = name;
            Description = description;
            ParentId = parentId;
            IsHome = isHome;
            DivisionId = divisionId;
            AddDomainEvent(new SceneModifiedDomainEvent(this, context));
        }

        public void RemoveScene(IDictionary<string, string> context)
        {
            AddDomainEvent(new SceneRemovedDomainEvent(this, context));
            if (SceneImage != null)
            {
                // The image event is kept in this scene's list, so it is published along with the
                // scene's other events.
                AddDomainEvent(new SceneImageRemovedDomainEvent(SceneImage, context));
            }
        }

        /// <summary>
        /// The new node has Id 0 until saved; it is tied to this scene through the Scene
        /// navigation, and EF Core fills SceneId from it.
        /// </summary>
        public SceneNode AddSceneNode(string moduleNodeId, string moduleId, string name, string description,
            IDictionary<string, string> properties, IDictionary<string, string> context)
        {
            var sceneNode = new SceneNode
            {
                Scene = this,
                ModuleNodeId = moduleNodeId,
                ModuleId = moduleId,
                Name = name,
                Description = description,
                Properties = properties
            };
            SceneNodes.Add(sceneNode);
            AddDomainEvent(new SceneNodeAddedDomainEvent(sceneNode, context));
            return sceneNode;
        }

        public SceneNode UpdateSceneNode(int sceneNodeId, string name, string description,
            IDictionary<string, string> properties, IDictionary<string, string> context)
        {
            // Single needs SceneNodes loaded and throws InvalidOperationException when no loaded
            // node has the id; RemoveSceneNode does the same.
            var sceneNode = SceneNodes.Single(x => x.Id == sceneNodeId);
            sceneNode.Name = name;
            sceneNode.Description = description;
            // The whole properties dictionary is replaced, not merged.
            sceneNode.Properties = properties;
            AddDomainEvent(new SceneNodeModifiedDomainEvent(sceneNode, context));
            return sceneNode;
        }

        public SceneNode RemoveSceneNode(int sceneNodeId, IDictionary<string, string> context)
        {
            var sceneNode = SceneNodes.Single(x => x.Id == sceneNodeId);
            SceneNodes.Remove(sceneNode);
            AddDomainEvent(new SceneNodeRemovedDomainEvent(sceneNode, context));
            return sceneNode;
        }

        public void AddSceneImage(string contentType, byte[] image, string fileName, IDictionary<string, string> context)
        {
            SceneImage = new SceneImage();
            // Runs after the new SceneImage exists, since UpdateImage writes into it.
            UpdateImage(contentType, image, fileName);
            AddDomainEvent(new SceneImageAddedDomainEvent(SceneImage, context));
        }

        public void UpdateSceneImage(string contentType, byte[] image, string fileName, IDictionary<string, string> context)
        {
            // Needs an image already present, such as one loaded with the scene.
            UpdateImage(contentType, image, fileName);
            AddDomainEvent(new SceneImageModifiedDomainEvent(SceneImage, context));
        }

        private void UpdateImage(string contentType, byte[] image, string fileName)
        {
            SceneImage.ContentType = contentType;
            SceneImage.Image = image;
            SceneImage.FileName = fileName;
        }
    }
}
