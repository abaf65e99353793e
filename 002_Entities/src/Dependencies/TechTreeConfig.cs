/*
 * Editor asset holding a tech tree's node list, with a pass that rates each node's complexity from
 * its upgrade dependencies; TechTree builds its runtime nodes from these configs.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Configuration.Product.Upgrades;
using JetBrains.Annotations;
using UnityEngine;

namespace Dependencies
{
	public class TechTreeConfig : ScriptableObject
	{
		public List<TechNodeConfig> Nodes = new List<TechNodeConfig>();

		public TechTreeConfig()
		{
		}

		public void UpdateNodeComplexities()
		{
			foreach (var techNodeConfig in Nodes)
			{
				techNodeConfig.Complexity = GetComplexity(techNodeConfig, 0);
			}
		}

		/// <summary>
		/// Complexity is 1 plus the complexity of each dependency that is an UpgradeProduct with a
		/// node in this list, recomputed recursively; other dependencies add nothing. Example: A
		/// with no upgrade dependencies scores 1, B needing A scores 2, and C needing B and A
		/// scores 1 + 2 + 1 = 4.
		/// </summary>
		private int GetComplexity(TechNodeConfig currentNode, int complexity)
		{
			++complexity;
			foreach (var dependency in currentNode.Dependencies)
			{
				if (dependency.Product != null && dependency.Product is UpgradeProduct)
				{
					var techNodeConfig = Nodes.FirstOrDefault(config => config.Product.ID == dependency.Product.ID);

					if (techNodeConfig != null)
					{
						complexity += GetComplexity(techNodeConfig, 0);
					}
				}
			}

			return complexity;
		}
	}

	[System.Serializable]
	public class TechNodeDependency
	{
		public Product Product;
		public DependencyType DependencyType;
	}

	[System.Serializable]
	public class TechNodeConfig
	{
		[SerializeField, HideInInspector]
		public string Name;
		[SerializeField, UsedImplicitly]
		public Product Product;
		[SerializeField, UsedImplicitly]
		public Product Production;
		[SerializeField, UsedImplicitly]
		public List<TechNodeDependency> Dependencies = new List<TechNodeDependency>();
		[SerializeField, UsedImplicitly]
		public List<DependencyTag> Tag = new List<DependencyTag>();
		[SerializeField, UsedImplicitly]
		public bool Available;
		[SerializeField, UsedImplicitly]
		public int Complexity;

		public void AddDependency(TechNodeDependency dependency)
		{
			// Duplicates are detected by reference, since TechNodeDependency does not override
			// Equals.
			if (!Dependencies.Contains(dependency))
			{
				Dependencies.Add(dependency);
			}
		}

		public void RemoveDependency(TechNodeDependency dependency)
		{
			if (Dependencies.Contains(dependency))
			{
				Dependencies.Remove(dependency);
			}
		}
	}
}
