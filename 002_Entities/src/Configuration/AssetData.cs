/*
 * Bundle of shared game assets built from a string-keyed dictionary. Each public const names the
 * dictionary key that the constructor reads to fill the readonly field of the same name without
 * the Key suffix. Whoever builds the dictionary must therefore use these constants as keys. Once
 * the object is constructed, the field references cannot be reassigned.
 */
using System.Collections.Generic;
using Entities;
using Inventory.Configs;
using UnityEngine;

namespace Configuration
{
	public class AssetData
	{
		/// <summary>
		/// Keys for the dictionary passed to the constructor; renaming a value here changes which
		/// entry its field is read from.
		/// </summary>
		public const string HeroSelectSpriteKey     = "HeroSelectSprite";
		
		public const string HeroLevelUpEffectKey    = "HeroLevelUpEffect";
		
		public const string MinimapBuildingSpriteKey     = "MinimapBuildingSprite";
		public const string MinimapUnitSpriteKey         = "MinimapUnitSprite";
		public const string MinimapHeroSpriteKey         = "MinimapHeroSprite";

		public const string SelectableSpriteKey     = "SelectableSprite";
		public const string SelectableMaterialKey   = "SelectableMaterial";
		
		public const string VeteranIconsKey         = "VeteranIcons";
		public const string VeteranLevelUpEffectKey = "VeteranLevelUpEffect";
		
		public const string ColorShiftMaterialKey   = "ColorShiftMaterial";
		public const string GameItemsKey            = "GameItems";
		public readonly Sprite HeroSelectSprite;
		
		public readonly Effects.EffectConfig HeroLevelUpEffect;

		public readonly Sprite MinimapBuildingSprite;
		public readonly Sprite MinimapUnitSprite;
		public readonly Sprite MinimapHeroSprite;
		
		public readonly Sprite SelectableSprite;
		public readonly Material SelectableMaterial;

		public readonly IconConfig VeteranIcons;
		public readonly Effects.EffectConfig VeteranLevelUpEffect;
		public readonly Material ColorShiftMaterial;
		
		public readonly List<ItemConfig> GameItems;

		public readonly Sprite BarBackgroundSprite;
		public const    string BarBackgroundSpriteKey = "BarBackgroundSprite";

		public const string HealthBarSpritesKey = "HealthBarSprites";
		public const string FocusBarSpritesKey = "FocusBarSprites";
		public const string ManaBarSpritesKey = "ManaBarSprites";
		public const string RageBarSpritesKey = "RageBarSprites";
		public const string TimeBarSpritesKey = "TimeBarSprites";
		
		/// <summary>
		/// The arrays are readonly references, but any holder can still replace their elements.
		/// </summary>
		public readonly Sprite[] HealthBarSprites;
        public readonly Sprite[] FocusBarSprites;
        public readonly Sprite[] ManaBarSprites;
        public readonly Sprite[] RageBarSprites;
        public readonly Sprite[] TimeBarSprites;

		/// <summary>
		/// data[key] throws KeyNotFoundException if a key is absent, so the dictionary must contain
		/// every key read here, even when its value is null. The as casts never throw; a value of
		/// the wrong type silently leaves its field null.
		/// </summary>
		public AssetData(Dictionary<string, object> data)
		{
			HeroSelectSprite             = data[HeroSelectSpriteKey]             as Sprite;
			HeroLevelUpEffect            = data[HeroLevelUpEffectKey]            as Effects.EffectConfig;


			MinimapBuildingSprite        = data[MinimapBuildingSpriteKey]        as Sprite;
			MinimapUnitSprite            = data[MinimapUnitSpriteKey]            as Sprite;
			MinimapHeroSprite            = data[MinimapHeroSpriteKey]            as Sprite;

			SelectableSprite             = data[SelectableSpriteKey]             as Sprite;
			SelectableMaterial           = data[SelectableMaterialKey]           as Material;

			VeteranIcons                 = data[VeteranIconsKey]                 as IconConfig;
			VeteranLevelUpEffect         = data[VeteranLevelUpEffectKey]         as Effects.EffectConfig;
			ColorShiftMaterial           = data[ColorShiftMaterialKey]           as Material;
			
			// The as cast succeeds only for a List<ItemConfig> or a subclass of it. For example,
			// an ItemConfig[] or a List<object> stored under GameItemsKey leaves GameItems null.
			GameItems                    = data[GameItemsKey]                    as List<ItemConfig>;

			BarBackgroundSprite          = data[BarBackgroundSpriteKey]          as Sprite;
			// As with GameItems, a List<Sprite> stored under HealthBarSpritesKey, rather than a
			// Sprite[], would leave HealthBarSprites null.
			HealthBarSprites             = data[HealthBarSpritesKey]             as Sprite[];
			FocusBarSprites              = data[FocusBarSpritesKey]              as Sprite[];
			ManaBarSprites               = data[ManaBarSpritesKey]               as Sprite[];
			RageBarSprites               = data[RageBarSpritesKey]               as Sprite[];
            TimeBarSprites               = data[TimeBarSpritesKey]               as Sprite[];
		}
	}
}
