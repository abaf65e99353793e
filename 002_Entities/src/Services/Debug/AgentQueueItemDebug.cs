/*
 * Shows one bot request in a debug queue as its priority text and icon, drawn half transparent
 * while the request is pending.
 */
using AI.Bot.Packets;
using UnityEngine;
using UnityEngine.UI;

namespace Services.Debug
{
    public class AgentQueueItemDebug : MonoBehaviour
    {
        [SerializeField] private Text _priorityLabel;
        [SerializeField] private Image _image;

        public void SetReqest(Request request, Sprite sprite, bool pending)
        {
            _priorityLabel.text = string.Empty + request.GetPriority();
            _image.sprite = sprite;
            _image.color = new Color(1f, 1f, 1f, pending ? 0.5f : 1f);
        }
    }
}
