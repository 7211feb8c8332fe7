/*
 * Turns a flat list of items, linked by id and parent-id selectors, into an in-memory tree that
 * can be printed or pruned. BuildTree locates the root and hands child construction to
 * BuildSubTree. BuildSubTree creates children lazily, so child sequences are re-filtered from the
 * source collection each time they are enumerated. ShakeTree walks the built tree depth-first. It
 * keeps nodes that pass a predicate or have a kept descendant, and reports dropped ones through a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Map.Api.Application.Services
{
    public sealed class Tree<T>
    {
        Tree(TreeItem<T> rootNode)
        {
            _root = rootNode ?? throw new ArgumentNullException(nameof(rootNode));
        }

        /// <summary>
        /// Returns items whose parent id matches no item's id, comparing every pair. Example: ids 1
        /// and 2 with parents 0 and 1 give only item 1.
        /// </summary>
        public static IEnumerable<T> GetRootItems<K>(IEnumerable<T> collection, Func<T, K> nodeId,
            Func<T, K> parentNodeId)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return collection.Where(x => !collection.Any(y => parentNodeId(x).Equals(nodeId(y))));
        }

        public static Tree<T> BuildTree<K>(IEnumerable<T> collection, Func<T, K> getNodeId, Func<T, K> getParentNodeId, K rootNodeId)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (getNodeId == null)
            {
                throw new ArgumentNullException(nameof(getNodeId));
            }

            if (getParentNodeId == null)
            {
                throw new ArgumentNullException(nameof(getParentNodeId));
            }

            // SingleOrDefault throws if two items share the root id.
            var rootNode = collection.SingleOrDefault(x => getNodeId(x).Equals(rootNodeId));
            if (rootNode == null)
            {
                throw new ArgumentException($"The specified item with id: {rootNodeId} does not exist!");
            }

            // Builds every sibling of the root, starting from the root's parent id, so the root
            // arrives as a fully built node; the Single below then picks it out.
            var builtTree = BuildSubTree(collection, getNodeId, getParentNodeId, getParentNodeId(rootNode));
            // Any is what first enumerates the lazy sequence.
            if (builtTree == null || !builtTree.Any())
            {
                throw new ArgumentException($"No valid trees was provided");
            }

            // This enumerates BuildSubTree again, so the returned root wraps newly created
            // TreeItem objects.
            var treeRoot = builtTree.Single(x => getNodeId(x.Item).Equals(rootNodeId));
            return new Tree<T>(treeRoot);
        }

        public void Dump(Func<T, string> getName, Action<string> output, int indent = 0)
        {
            // Each line gets one space after the indent. With indent 0 the root prints as " Root"
            // and its child as "   Child".
            output(new string(' ', indent) + " " + getName(_root.Item));
            if (_root.Childs.Any())
            {
                Dump(_root.Childs, getName, output, indent + 2);
            }
        }

        public IEnumerable<T> ShakeTree(Predicate<T> isValid, Action<T> itemExcluded = null)
        {
            itemExcluded ??= n => { };
            return ShakeTreeItems(isValid, itemExcluded).Select(x => x.Item);
        }

        /// <summary>
        /// The root goes in last, after the kept descendants that NodeValid appended.
        /// </summary>
        IEnumerable<TreeItem<T>> ShakeTreeItems(Predicate<T> isValid, Action<T> itemExcluded)
        {
            var keptItems = new List<TreeItem<T>>();
            if (NodeValid(keptItems, _root, isValid, itemExcluded))
            {
                keptItems.Add(_root);
            }
            else
            {
                itemExcluded?.Invoke(_root.Item);
            }

            return keptItems;
        }

        /// <summary>
        /// A node is kept if any child is kept or if it passes isValid. Example: parent P fails and
        /// has children A (fails) and B (passes). A is reported excluded, B is added, and P returns
        /// true because B was kept.
        /// </summary>
        static bool NodeValid(List<TreeItem<T>> result, TreeItem<T> node, Predicate<T> isValid, Action<T> itemExcluded)
        {
            var collection = new List<TreeItem<T>>();

            if (node.Childs.Any())
            {
                foreach (var child in node.Childs)
                {
                    if (!NodeValid(result, child, isValid, itemExcluded))
                    {
                        // A failing child's own descendants all failed too and were reported
                        // deeper, so a dropped subtree is reported bottom-up, node by node.
                        itemExcluded?.Invoke(child.Item);
                        continue;
                    }

                    collection.Add(child);
                }

                // Kept children are appended only after their own descendants, so the list runs
                // from the deepest nodes to the shallowest.
                result.AddRange(collection);
            }

            if (!collection.Any() && !isValid(node.Item))
            {
                return false;
            }

            return true;
        }

        static void Dump(IEnumerable<TreeItem<T>> collection, Func<T, string> getName, Action<string> output, int indent)
        {
            foreach (var item in collection)
            {
                output(new string(' ', indent) + " " + getName(item.Item));
                Dump(item.Childs, getName, output, indent + 2);
            }
        }

        static IEnumerable<TreeItem<T>> BuildSubTree<K>(IEnumerable<T> collection, Func<T, K> getNodeId, Func<T, K> getParentNodeId, K rootNodeId)
        {
            // Yields the items whose parent id equals the given id. Childs stays an unevaluated
            // iterator until it is read.
            foreach (var item in collection.Where(x => getParentNodeId(x).Equals(rootNodeId)))
            {
                yield return new TreeItem<T>
                {
                    Item = item,
                    Childs = BuildSubTree(collection, getNodeId,
                        getParentNodeId, getNodeId(item))
                };
            }
        }

        readonly TreeItem<T> _root;
    }

    /// <summary>
    /// Pairs one source item with the sequence of its child nodes.
    /// </summary>
    class TreeItem<T>
    {
        public T Item { get; set; }

        public IEnumerable<TreeItem<T>> Childs { get; set; }
    }
}
