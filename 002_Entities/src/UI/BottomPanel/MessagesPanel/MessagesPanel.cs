/*
 * Displays on-screen messages one at a time, each for its Delay in seconds, with a sound when it
 * appears. Messages arrive as notifications whose UserInfo is a UIMessage, and the handler queues
 * them and wakes the panel. Update then times the current message, pulls the next one from the
 * queue, and deactivates the panel once nothing is left.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MessagesPanel
{
	public class MessagesPanel : MonoBehaviour
	{
		public const string ShowMessageNotification = "MessageContainer.ShowMessageNotification";

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Text _text;

		[SerializeField]
		private Text _author;

		[SerializeField]
		private AudioSource _audioSource;

		[SerializeField]
		private IconConfig _defaultSprite;

		private float _currentDelay;

		private UIMessage _currentMessage;

		private readonly Queue<UIMessage> _messages = new Queue<UIMessage>();

		public void Awake()
		{
			// Paired with the removal in OnDestroy. The handler must stay registered while the
			// panel is hidden, because it is what switches the panel back on.
			NotificationCenter.Default.AddObserver(OnShowMessageNotification, ShowMessageNotification);
			_icon.material = new Material(_icon.material);
			SetMessage(null);
		}

		private void OnDestroy()
		{
			NotificationCenter.Default.RemoveObserver(OnShowMessageNotification, ShowMessageNotification);
		}

		private void OnShowMessageNotification(Notification notification)
		{
			var message = notification.UserInfo as UIMessage;
			var existing = new List<UIMessage>();
			if (_currentMessage != null)
			{
				existing.Add(_currentMessage);
			}
			existing.AddRange(_messages);

			// A message whose author, text and icon all match the one on screen or any queued one
			// is dropped. A UserInfo that is not a UIMessage is ignored but still reactivates the
			// panel.
			if (message != null && !existing.Any(
				    x => x.Author == message.Author && x.Text == message.Text && x.Icon == message.Icon))
			{
				_messages.Enqueue(message);
			}

			if (!gameObject.activeInHierarchy)
			{
				// Update does not run on an inactive object, so the panel must be switched on for
				// the queue to be processed.
				gameObject.SetActive(true);
			}
		}

		private void Update()
		{
			if (_currentMessage != null)
			{
				_currentDelay += Time.deltaTime;
				// With a Delay of 2, the message clears on the first frame after more than two
				// seconds have built up.
				if (_currentDelay > _currentMessage.Delay)
				{
					_currentMessage = null;
					_currentDelay = 0;
				}
			}

			if (_messages.Count > 0 && _currentMessage == null)
			{
				_currentMessage = _messages.Dequeue();

				if (_currentMessage.GlobalAudioSfxId != null)
				{
					GlobalAudio.Default.PlayGlobalAudioClip(_currentMessage.GlobalAudioSfxId.Value,
						PlayerManager.Default.GetActive().Race);
				}
				else
				{
					// Messages without a global sound id play the panel's own clip at 1.5 times
					// the impact volume setting.
					_audioSource.volume = SettingsManager.Default.CustomizedSfxImpactVolume * 1.5f;
					_audioSource.Play();
				}

				SetMessage(_currentMessage);
				gameObject.SetActive(true);
			}

			if (_messages.Count == 0 && _currentMessage == null)
			{
				SetMessage(null);
				gameObject.SetActive(false);
			}
		}

		private void SetMessage(UIMessage dequeuedMessage)
		{
			if (dequeuedMessage == null)
			{
				_icon.sprite = null;
				_icon.enabled = false;
				_text.text = string.Empty;
				_author.text = string.Empty;
				return;
			}
			var icon = dequeuedMessage.Icon ?? _defaultSprite.GetIcon();
			_icon.sprite = icon.Sprite;
			_icon.material.SetTexture("_MainTexture", icon.Sprite.texture);
			_icon.material.SetColor("_Color", dequeuedMessage.SriteColor);
			_icon.enabled = true;
			_text.text = dequeuedMessage.Text;
			_author.text = dequeuedMessage.Author;
		}
	}
}
