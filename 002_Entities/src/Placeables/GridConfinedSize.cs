/*
 * Serializable integer width and height of a grid footprint, compared by value. The == and !=
 * operators route through the overridden Equals, which compares both fields.
 */
using System;
using UnityEngine;

namespace Placeables
{
	[Serializable]
	public struct GridConfinedSize
	{
		[SerializeField] private int _width;

		[SerializeField] private int _height;

		/// <summary>
		/// Shared all-zero size.
		/// </summary>
		public static readonly GridConfinedSize Zero = new GridConfinedSize {_width = 0, _height = 0};

		public int Width {
			get { return _width; }
		}

		public int Height {
			get { return _height; }
		}

		public int MaxDimension {
			// For example, a 3×5 footprint gives 5.
			get { return Math.Max(_width, _height); }
		}

		public Vector2 GetSize()
		{
			return new Vector2(_width, _height);
		}

		public override bool Equals(object obj)
		{
			return obj is GridConfinedSize && Equals((GridConfinedSize) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiplication wrap instead of throwing in a checked context.
				// For example, 2×3 hashes to 794 ^ 3 = 793.
				return (_width*397) ^ _height;
			}
		}

		private bool Equals(GridConfinedSize otherGridConfinedSize)
		{
			return otherGridConfinedSize._width.Equals(_width) && otherGridConfinedSize._height.Equals(_height);
		}

		public static bool operator ==(GridConfinedSize item1, GridConfinedSize item2)
		{
			// object.Equals boxes both values and ends in the overridden Equals, so the comparison
			// is field by field.
			return object.Equals(item1, item2);
		}

		public static bool operator !=(GridConfinedSize item1, GridConfinedSize item2)
		{
			return !(item1 == item2);
		}
	}
}
