/*
 * Saves a tree's position, sprite name and remaining wood. On load it instantiates the map's tree
 * prefab, restores the wood, picks the environment's tree sprite with the saved name and places
 * the tree. If the sprite list exists but no entry matches the saved name, or no name was saved,
 * the appearance is randomized instead.
 */
using System.Linq;
using Maps;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class TreeSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Position;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string SpriteName;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public int Wood;

        public TreeSave() { }

        public TreeSave(Objects.ResourceTree tree)
        {
            Position = tree.transform.position;
            SpriteRenderer spriteRenderer = tree.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                // SpriteName stays null when the tree has no SpriteRenderer, which later leads to
                // the random appearance.
                SpriteName = spriteRenderer.sprite.name;
            }

            Supplies.Extractive extractive = tree.GetComponent<Supplies.Extractive>();
            if (extractive != null)
            {
                // Wood stays 0 when the tree has no Extractive component.
                Wood = extractive.Capacity;
            }
        }

        public void OnAwakePlaceTree(Map map)
        {
            Objects.ResourceTree tree = Object.Instantiate(map.TreePrefab);

            tree.gameObject.name = map.TreePrefab.gameObject.name;
            // The prefab's Extractive component is used without a null check, so the tree prefab
            // needs one.
            tree.GetComponent<Supplies.Extractive>().SetCapacity(Wood);
            
            SpriteRenderer spriteRenderer = tree.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                Configuration.Tiles.EnvironmentConfig environmentConfig = map.GroundMutableMap.EnvironmentConfig;
                // Without a sprite list the prefab's own sprite is kept, and randomization happens
                // only if that sprite is null.
                if (environmentConfig.TreeSprites != null)
                {
                    spriteRenderer.sprite =
                        environmentConfig.TreeSprites.FirstOrDefault(ts => ts != null && ts.name == SpriteName);
                }

                // FirstOrDefault returns null when no sprite name matches, which sends the tree to
                // RandomizeAppearance.
                if (spriteRenderer.sprite == null)
                {
                    tree.RandomizeAppearance(environmentConfig);
                }
            }

            map.Place(tree, Position, false);
        }

        public void OnDeserialized() { }
    }
}
