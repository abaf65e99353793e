/*
 * Holds sprites tagged by race and environment and picks the one that suits the current map.
 * IconConfig looks for an exact race and environment match, then falls back to a match on race
 * alone and then to its first icon. IconConfigCollection walks several IconConfigs and returns the
 * first icon whose race really matches. Icon can also copy its sprite's pixels into a separate
 * texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Maps;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration
{
    [Serializable]
    public class Icon
    {
        public Race Race;
        public Assemblies.Common.Enums.Environment Environment;
        public Sprite Sprite;

        /// <summary>
        /// Builds a new Texture2D on every access; the result is not cached.
        /// </summary>
        public Texture2D SpriteAsTexture => GetTextureFromSprite(Sprite);
        
        private static Texture2D GetTextureFromSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                return null;
            }
            
            // Copies the sprite's region out of its source texture, sized by the sprite rect;
            // GetPixels needs that texture to be readable.
            var croppedTexture = new Texture2D( (int)sprite.rect.width, (int)sprite.rect.height );
            var pixels = sprite.texture.GetPixels( (int)sprite.textureRect.x,
                (int)sprite.textureRect.y,
                (int)sprite.textureRect.width,
                (int)sprite.textureRect.height );
            croppedTexture.SetPixels( pixels );
            croppedTexture.Apply();
            return croppedTexture;
        }
    }
    
    [CreateAssetMenu(menuName = "Icon Config")]
    public class IconConfig : ScriptableObject
    {
        public List<Icon> Icons = new List<Icon>();

        public void AddIcon(Icon icon)
        {
            Icons.Add(icon);
        }

        [CanBeNull]
        public Sprite GetSprite(Race race = Race.Neutral)
        {
            return GetIcon(race).Sprite;
        }

        [CanBeNull]
        public Icon GetIcon(Race race = Race.Neutral)
        {
            // With no default map loaded the environment is None, which here matches only icons
            // tagged None.
            Assemblies.Common.Enums.Environment environment = Map.Default != null ? Map.Default.GroundMutableMap.EnvironmentConfig.Environment : Assemblies.Common.Enums.Environment.None;

            // First throws on an empty list; otherwise the first icon is the fallback when no race
            // matches.
            Icon icon = Icons.First();

            // An exact race and environment match returns at once; otherwise the last match on
            // race alone wins. With icons (R, A) and (R, B), asking for R returns the first on an
            // A map and the second on any other map.
            foreach (Icon i in Icons)
            {
                if (i.Environment == environment && i.Race == race)
                {
                    return i;
                }

                if (i.Race == race)
                {
                    icon = i;
                }
            }

            return icon;
        }
        
        [NotNull]
        public List<Sprite> GetSprites(Race race, Assemblies.Common.Enums.Environment environment)
        {
            // Here None acts as a wildcard for environment, unlike in GetIcon.
            return Icons.Where(i => (environment == Assemblies.Common.Enums.Environment.None || i.Environment == environment) && i.Race == race).Select(x => x.Sprite).ToList();
        }
    }

    [CreateAssetMenu(menuName = "Icon Config Collection")]
    public class IconConfigCollection : ScriptableObject
    {
        [SerializeField]
        private List<IconConfig> _collection = new List<IconConfig>();

        [CanBeNull]
        public Sprite GetSprite(Race race = Race.Neutral)
        {
            return GetIcon(race)?.Sprite;
        }

        /// <summary>
        /// Returns null when no config holds an icon of the requested race.
        /// </summary>
        [CanBeNull]
        public Icon GetIcon(Race race = Race.Neutral)
        {
            foreach (IconConfig iconCollectionConfig in _collection)
            {
                Icon icon = iconCollectionConfig.GetIcon(race);

                // The race check is needed because IconConfig.GetIcon falls back to its first
                // icon, which may belong to another race.
                if(icon != null && icon.Race == race)
                {
                    return icon;
                }
            }

            return null;
        }
    }
}
