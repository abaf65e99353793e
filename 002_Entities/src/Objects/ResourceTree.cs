/*
 * Makes a harvestable tree placeable. On Start it registers itself in the map's forest spatial
 * grid, keyed by instance ID, with its position. Extracted removes that entry. The sprite helpers
 * choose and report which of an EnvironmentConfig's tree sprites is shown.
 */
using Configuration.Tiles;
using Maps;
using Placeables;
using Placeables.Components;
using Pathfinding;
using UnityEngine;

namespace Objects
{
	public class ResourceTree : Placeable
	{
		protected override void Start()
		{
			base.Start();
			SpatialGrid spatialGrid = Map.Default.GetComponent<SpatialGrid>();
			spatialGrid.ForestSpatialGrid.Set(GetInstanceID(), new GridResourceTree
			                                                   {
				                                                   Position = transform.position,
				                                                   Tree = this
			                                                   });
		}

		/// <summary>
		/// Removes only the grid entry keyed by this instance ID. The GameObject itself is left
		/// untouched.
		/// </summary>
		public void Extracted()
		{
			SpatialGrid spatialGrid = Map.Default.GetComponent<SpatialGrid>();
			spatialGrid.ForestSpatialGrid.Remove(GetInstanceID());
		}
		
		public void RandomizeAppearance(EnvironmentConfig config)
		{
			SetSprite(config.TreeSprites[Random.Range(0, config.TreeSprites.Count)]);
		}

		public void SetSprite(Sprite newSprite)
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			if (spriteRenderer != null) {
				spriteRenderer.sprite = newSprite;
			}
		}
		
		/// <summary>
		/// Reports the sprite's position in config.TreeSprites. IndexOf gives -1 when the current
		/// sprite is not in the list. The result is 0 when there is no SpriteRenderer.
		/// </summary>
		public short GetSpriteIndex(EnvironmentConfig config)
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			return spriteRenderer == null ? (short) 0 : (short) config.TreeSprites.IndexOf(spriteRenderer.sprite);
		}
	}
}
