/*
 * Looks up named player colours, where each PlayerColor pairs a name with an army colour and a
 * minimap colour.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration
{
	public class ColorConfig : ScriptableObject
	{

		[SerializeField]
		public List<PlayerColor> PlayerColors;
		
		/// <summary>
		/// Takes the first entry whose name matches exactly; an unknown name gives magenta. If
		/// PlayerColors is null, FirstOrDefault throws ArgumentNullException.
		/// </summary>
		public Color GetArmyColorNamed(string colorName)
		{
			var color = PlayerColors.FirstOrDefault(c => c.Name == colorName);
			return color != null ? color.ArmyColor : Color.magenta;
		}
		public Color GetMiniMapColorNamed(string colorName)
		{
			var color = PlayerColors.FirstOrDefault(c => c.Name == colorName);
			return color != null ? color.MiniMapColor : Color.magenta;
		}
	}

	[System.Serializable]
	public class PlayerColor
	{
		[SerializeField, HideInInspector]
		public string Name;

		[SerializeField]
		[UsedImplicitly]
		public Color ArmyColor;

		[SerializeField]
		[UsedImplicitly]
		public Color MiniMapColor;
	}
}
