/*
 * Holds an amount of wood and of gold, with arithmetic, comparison and type-indexed access; each
 * operator returns a new instance and leaves its operands unchanged.
 */
using System;
using Entities;
using Entities.Components;
using JetBrains.Annotations;
using Supplies;
using UnityEngine;

namespace Economy
{
	[System.Serializable]
	public class InGameResources : IComparable<InGameResources>
	{
		public int Wood;
		public int Gold;

		public InGameResources(
			int gold,
			int wood
		)
		{
			Gold = gold;
			Wood = wood;
		}

		public InGameResources()
		{
		}

		public InGameResources(EResourceType type, int amount)
		{
		}

		public void Clear()
		{
			Wood = 0;
			Gold = 0;
		}

		public int GetRelativeValue()
		{
			// Gold counts double, so 10 gold and 5 wood give 25. CompareTo ranks instances by this
			// value and puts any instance above null.
			return Wood + (2 * Gold);
		}

		/// <summary>
		///     Indexer for Resources dependent on type!
		/// </summary>
		/// <value>The resource.</value>
		public int this[EResourceType type]
		{
			get
			{
				// Types other than Wood and Gold read as 0, and writes to them are ignored.
				switch (type)
				{
					case EResourceType.Wood:
						return Wood;
					case EResourceType.Gold:
						return Gold;
					default:
						return 0;
				}
			}
			set
			{
				switch (type)
				{
					case EResourceType.Wood:
						Wood = value;
						break;
					case EResourceType.Gold:
						Gold = value;
						break;
				}
			}
		}

		public static InGameResources operator +(
			InGameResources a,
			InGameResources b
		)
		{
			return new InGameResources(a.Gold + b.Gold, a.Wood + b.Wood);
		}

		public static InGameResources operator *(
			InGameResources a,
			int b
		)
		{
			return new InGameResources(a.Gold * b, a.Wood * b);
		}

		public static InGameResources operator -(
			InGameResources a,
			InGameResources b
		)
		{
			return new InGameResources(a.Gold - b.Gold, a.Wood - b.Wood);
		}

		public static bool operator <=(
			InGameResources a,
			InGameResources b
		)
		{
			// Comparison is per resource, so both <= and >= can be false: 5 gold and 1 wood
			// against 1 gold and 5 wood.
			return a.Wood <= b.Wood && a.Gold <= b.Gold;
		}

		public static bool operator >=(
			InGameResources a,
			InGameResources b
		)
		{
			return a.Wood >= b.Wood && a.Gold >= b.Gold;
		}

		public int CompareTo([CanBeNull] InGameResources other)
		{
			if (other == null)
			{
				return 1;
			}

			return GetRelativeValue().CompareTo(other.GetRelativeValue());
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is InGameResources))
				return false;

			var other = obj as InGameResources;
			// Equality compares both amounts, while CompareTo compares only the weighted totals,
			// so instances can rank equal without being equal.
			return this.Wood == other.Wood && this.Gold == other.Gold;
		}

		public override string ToString()
		{
			return $"GOLD: {Gold}, WOOD: {Wood}";
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
