/*
 * One editable player slot of the skirmish setup, with dropdowns for controller, race, color and
 * team. The owning SkirmishPlayersTable first calls SetProfileName to fill the controller and
 * color options, then calls SetPlayer to show a SkirmishPlayer. Each change is rebuilt into a new
 * SkirmishPlayer and written back through the table's PlayerDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using JetBrains.Annotations;
using UI.GameMenu.Components;
using UnityEngine;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;
using Dropdown = UnityEngine.UI.Dropdown;

namespace UI.GameMenu.Tables
{
	public class SkirmishPlayerCell : TableViewCell
	{
		[SerializeField] private Dropdown _playerDropdown;
		[SerializeField] private Dropdown _raceDropdown;
		[SerializeField] private Dropdown _colorDropdown;
		[SerializeField] private Dropdown _teamDropdown;

		private string _profileName;
		private int _index;
		private List<PlayerColor> _colors;
		private bool _setupPhase;
		private bool _positionLocked;

		private void Awake()
		{
			_playerDropdown.ClearOptions();
			_raceDropdown.ClearOptions();
			// Dropdown index plus one gives the Race value, so index 0 stands for Race 1;
			// SetPlayer and GetSkirmishPlayer both rely on this order.
			_raceDropdown.AddOptions(new List<string>
			{
				Race.Order.ToString(),
				Race.Chaos.ToString()
			});
			_teamDropdown.ClearOptions();
		}

		public void SetProfileName(string profileName, List<PlayerColor> colors)
		{
			_profileName = profileName;
			_colors = colors;

			_playerDropdown.ClearOptions();
			// A named profile marks the human slot: one fixed option in a locked dropdown.
			// Otherwise index 0 is None and the Difficulty values follow, so index 2 means the
			// second Difficulty.
			if (profileName != null)
			{
				_playerDropdown.AddOptions(new List<string>
				{
					profileName
				});
				_playerDropdown.interactable = false;
			}
			else
			{
				_playerDropdown.AddOptions(new List<string>
				{
					"None"
				});
				_playerDropdown.AddOptions(((Difficulty[])Enum.GetValues(typeof(Difficulty))).Select(e => $"A.I. ({e})").ToList());
				_playerDropdown.interactable = true;
			}
			
			_colorDropdown.ClearOptions();
			// The color list from the table already leaves out colors that other slots hold.
			_colorDropdown.AddOptions(colors.Select(c => new Dropdown.OptionData(CreateSprite(c.ArmyColor, 20, 10))).ToList());
		}

		public void SetPlayer(SkirmishPlayer player, int playerCount, int index)
		{
			_setupPhase = true;
			_index = index;

			_teamDropdown.ClearOptions();
			// Teams are zero-based: Team value 0 is shown as Team 1.
			_teamDropdown.AddOptions(Enumerable.Range(1, playerCount).Select(i => "Team " + i).ToList());

			_playerDropdown.value = player.Intelligence == -1 ? 0 : player.Intelligence;
			_raceDropdown.value = (int)player.Race - 1;
			_colorDropdown.value = _colors.FindIndex(c => c.Name == player.ColorName);
			_teamDropdown.value = player.Team;
			_positionLocked = player.PositionLocked;

			// With _setupPhase set, the data is reported without a table reload; a reload calls
			// SetPlayer on every row again, so reloading here would repeat without end.
			OnValueChanged();
			_setupPhase = false;
		}

		[UsedImplicitly]
		public void OnValueChanged()
		{
			SkirmishPlayersTable table = gameObject.transform.GetComponentInParent<SkirmishPlayersTable>();
			if (table != null)
			{
				table.PlayerDataChanged(GetSkirmishPlayer(), _index);
				if (!_setupPhase)
				{
					// After a user edit the table is rebuilt so that the other slots' color lists
					// drop the color just taken.
					table.Reload();
				}
			}
		}

		private SkirmishPlayer GetSkirmishPlayer()
		{
			// The human slot always reports 0; an A.I. slot reports its dropdown index, and None
			// reports -1.
			var skirmishPlayer = new SkirmishPlayer
			{
				Intelligence = _profileName != null ? 0 : _playerDropdown.value == 0 ? -1 : _playerDropdown.value,
				ColorName = _colors[_colorDropdown.value].Name,
				Race = (Race)_raceDropdown.value + 1,
				Team = _teamDropdown.value,
				PositionLocked = _positionLocked
			};

			return skirmishPlayer;
		}

		private Sprite CreateSprite(Color color, int width, int height)
		{
			// A 20 by 10 swatch needs 200 pixels, all of one color; the sprite's pivot is its
			// centre.
			var pix = Enumerable.Repeat(color, width * height).ToArray();
			var tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
			tex.SetPixels(pix);
			tex.Apply();
			return Sprite.Create(tex, new Rect(0f, 0f, width, height), Vector2.one * 0.5f);
		}
	}
}
