/*
 * Immutable message record read by MessagesPanel: icon, icon tint, author, text, optional global
 * sound id, and display time.
 */
using Configuration;
using UnityEngine;

namespace UI.BottomPanel.MessagesPanel
{
	public class UIMessage
	{
		private readonly Icon _icon;

		private readonly Color _spriteColor;

		private readonly string _text;

		private readonly string _author;

		private readonly GlobalAudioSfxId? _globalAudioSfxId;

		private readonly float _delay;

		/// <summary>
		/// Text-only message with a grey tint and an empty author. It has no icon, so the panel
		/// falls back to its default icon, and no sound id, so the panel plays its local clip.
		/// </summary>
		public UIMessage(string text)
		{
			_author = string.Empty;
			_icon = null;
			_spriteColor = Color.grey;
			_text = text;
			_delay = 2;
		}

		public UIMessage(
			Icon sprite,
			Color spriteColor,
			string author,
			string text,
			GlobalAudioSfxId? globalAudioSfxId = null)
		{
			_author = author;
			_icon = sprite;
			_spriteColor = spriteColor;
			_text = text;
			_globalAudioSfxId = globalAudioSfxId;
			// Both constructors fix the display time at 2 seconds.
			_delay = 2;
		}

		public Icon Icon
		{
			get
			{
				return _icon;
			}
		}

		public Color SriteColor
		{
			get
			{
				return _spriteColor;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
		}

		public string Author
		{
			get
			{
				return _author;
			}
		}

		public GlobalAudioSfxId? GlobalAudioSfxId
		{
			get
			{
				return _globalAudioSfxId;
			}
		}

		public float Delay
		{
			get
			{
				return _delay;
			}
		}
	}
}
