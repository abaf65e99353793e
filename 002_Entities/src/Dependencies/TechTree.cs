/*
 * Answers whether a product can be offered or built for a player, using tech nodes built from one
 * or more tree configs. TechNode copies a config's product, dependencies, tags and flags, and
 * TechTree looks nodes up by product ID. TechTree combines three checks: the node's own Available
 * flag, whether its dependencies have been produced, and the product's own production limits.
 * IsAvailable checks availability through the whole dependency chain, while EvaluateNode and the
 * tag queries check what can be produced right now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Entities;
using JetBrains.Annotations;
using UnityEngine;

namespace Dependencies
{
	public class TechNode
	{
		public readonly Product Product;
		public readonly Product Production;
		public readonly List<TechNodeDependency> Dependencies;
		public readonly List<DependencyTag> Tags;
		public readonly bool Available;

		private int _complexity;

		public TechNode(TechNodeConfig techNodeConfig)
		{
			Product = techNodeConfig.Product;
			Production = techNodeConfig.Production;
			// The lists are copied, so later changes to the config's list membership do not change
			// a built node.
			Dependencies = new List<TechNodeDependency>(techNodeConfig.Dependencies);
			Tags = new List<DependencyTag>(techNodeConfig.Tag);
			Available = techNodeConfig.Available;
			_complexity = techNodeConfig.Complexity;
		}

		public int Complexity { get { return _complexity; } }

		public bool IsProduced(Player player)
		{
			return Product.IsProduced(player);
		}

		public bool IsProduced(Entity entity)
		{
			return Product.IsProduced(entity);
		}
	}

	public class TechTree
	{
		private readonly List<TechNode> _nodes;
		private readonly List<TechNode> _unmetNodes = new List<TechNode>();

		public TechTree(params TechTreeConfig[] configs)
		{
			_nodes = new List<TechNode>();
			if (configs != null)
			{
				foreach (var config in configs)
				{
					if (config == null)
					{
						continue;
					}
					// Null configs are skipped. Nodes from all configs go into one list, and
					// GetNode returns the first match for a product ID.
					_nodes.AddRange(config.Nodes.Select(techNodeConfig => new TechNode(techNodeConfig)));
				}
			}
		}

		public bool IsAvailable(Product product, Player player, Entity entity = null)
		{
			var node = GetNode(product);

			if (node == null)
			{
				return false;
			}

			// An already produced product that cannot be produced again is unavailable; this is
			// checked against the given entity first, then the player.
			if (entity != null && node.IsProduced(entity) && !node.Product.CanProduceMore())
			{
				return false;
			}

			if (node.IsProduced(player) && !node.Product.CanProduceMore())
			{
				return false;
			}

			return IsAvailableIncludingParents(node);
		}

		public bool EvaluateNode(Product product, Player player, Entity entity = null)
		{
			return EvaluateNode(GetNode(product), player, entity);
		}

		public bool EvaluateNode(TechNode node, Player player, Entity entity = null)
		{
			if (node == null)
			{
				return false;
			}

			return IsAvailableForProduction(node, player, entity);
		}

		public List<TechNode> GetRequiredUnmetNodes(Player player, Product product)
		{
			// The returned list is reused and cleared on every call, so callers must copy it
			// before calling again.
			_unmetNodes.Clear();
			var node = GetNode(product);

			if (node == null)
			{
				return _unmetNodes;
			}

			foreach (var techNodeDependency in node.Dependencies)
			{
				var dependencyNode = GetNode(techNodeDependency.Product);
				if (!GetNode(techNodeDependency.Product).IsProduced(player))
				{
					_unmetNodes.Add(dependencyNode);
				}
			}

			return _unmetNodes;
		}

		public IEnumerable<TechNode> GetMetTechNodes(Player player, DependencyTag tag)
		{
			return _nodes.Where(node => node.Tags.Contains(tag) && IsAvailableForProduction(node, player, null));
		}

		public TechNode GetNode(Product product)
		{
			foreach (var techNode in _nodes)
			{
				//prevent unityErrors by null references
				if (techNode.Product != null && techNode.Product.ID == product.ID)
				{
					return techNode;
				}
			}

			return null;
		}

		public List<TechNode> GetNodes<T>()
		{
			return _nodes.Where(node => node.Product is T && node.Available).ToList();
		}

		public List<TechNode> GetNodes(DependencyTag tag)
		{
			return _nodes.Where(node => node.Tags.Contains(tag) && node.Available).ToList();
		}

		private bool TraverseDependencies(TechNode node, Player player, Entity entity)
		{
			foreach (var techNodeDependency in node.Dependencies)
			{
				// Local dependencies must have been produced by the given entity, Global ones by
				// the player; other dependency types add no requirement.
				if (techNodeDependency.DependencyType == DependencyType.Local && !GetNode(techNodeDependency.Product).IsProduced(entity))
				{
					return false;
				}
				else if (techNodeDependency.DependencyType == DependencyType.Global && !GetNode(techNodeDependency.Product).IsProduced(player))
				{
					return false;
				}
			}

			return true;
		}

		public bool IsAvailableForProduction(TechNode node, Player player, [CanBeNull] Entity entity)
		{
			// Buildings skip the check for an existing production source; every other product
			// needs at least one production listed for it by the player.
			return node.Available && (node.Product is BuildingProduct || player.GetProductionsForProduct(node.Product).Count > 0) && TraverseDependencies(node, player, entity) && node.Product.CanProduce(player, entity);
		}

		public bool IsAvailableIncludingParents(TechNode techNode)
		{
			// Walks the dependency chain recursively, counting dependencies without a node as met;
			// the graph must be acyclic for the walk to end.
			return techNode.Available && techNode.Dependencies.Select(dependency => GetNode(dependency.Product)).All(node => node == null || IsAvailableIncludingParents(node));
		}
	}
}
