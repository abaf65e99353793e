/*
 * A Decoration subtype that adds no members or behavior of its own.
 */
using Maps;
using Placeables;
using Placeables.Components;
using UnityEngine;

namespace Objects
{
	public class Shelf : Decoration
	{

	}
}
