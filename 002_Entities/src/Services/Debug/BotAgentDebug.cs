/*
 * A debug panel for one bot agent. SetAgent stores the bot, agent and icon list, and each Refresh
 * rebuilds the title and a row of request items from them. The title shows the agent's type name
 * with the processing and pending counts. The item row is resized to the total, with processing
 * requests first at full opacity and pending ones after them, faded.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Agents;
using AI.Bot.Packets;
using UnityEngine;
using UnityEngine.UI;
using Bot = AI.Bot.Bot;

namespace Services.Debug
{
    public class BotAgentDebug : MonoBehaviour
    {
        [SerializeField] private Text _titleLabel;
        [SerializeField] private GameObject _queueContainer;
        [SerializeField] private AgentQueueItemDebug _queueContainerItemPrefab;

        private Player _player;
        private Bot _bot;
        private Agent _agent;
        private List<Sprite> _requestSprites;

        public void SetAgent(Bot bot, Agent agent, List<Sprite> requestSprites)
        {
            _bot = bot;
            _agent = agent;
            _player = _bot != null ? _bot.GetPlayer() : null;
            _requestSprites = requestSprites;
        }

        public void Refresh()
        {
            // Refresh does nothing until SetAgent has supplied an agent and a bot that returned a
            // player.
            if (_player == null || _bot == null || _agent == null)
            {
                return;
            }
            var processingRequests = _agent.GetRequests(RequestStatus.Processing).ToList();
            var pendingRequests = _agent.GetRequests(RequestStatus.Pending).ToList();
            _titleLabel.text = string.Format("{0} [{1}|{2}]",
                _agent.GetType().Name,
                processingRequests.Count,
                pendingRequests.Count);

            var existingDisplays = _queueContainer.GetComponentsInChildren<AgentQueueItemDebug>().ToList();
            // Extra items are destroyed from the end so the remaining indices stay valid; with 5
            // items and 2 processing plus 1 pending request, items 4 and 3 go.
            for (var i = existingDisplays.Count - 1; i >= processingRequests.Count + pendingRequests.Count; i--)
            {
                Object.Destroy(existingDisplays[i].gameObject);
                existingDisplays.RemoveAt(i);
            }
            // New items are parented to the container and then set to unit scale, since SetParent
            // keeps world scale by default.
            while (existingDisplays.Count < (processingRequests.Count + pendingRequests.Count))
            {
                var display = Object.Instantiate(_queueContainerItemPrefab);
                display.gameObject.transform.SetParent(_queueContainer.transform);
                display.gameObject.transform.localScale = Vector3.one;
                existingDisplays.Add(display);
            }

            for (var i = 0; i < processingRequests.Count; i++)
            {
                existingDisplays[i].SetReqest(processingRequests[i], GetRequestSprite(processingRequests[i]), false);
            }
            for (var i = 0; i < pendingRequests.Count; i++)
            {
                // Pending items follow directly after the processing ones.
                existingDisplays[i + processingRequests.Count].SetReqest(pendingRequests[i], GetRequestSprite(pendingRequests[i]), true);
            }
        }

        private Sprite GetRequestSprite(Request request)
        {
            // Production requests show their product's neutral-race icon; other requests index
            // into the sprite list, and an index past its end gives null.
            var productionRequest = request as ProductionRequest;
            if (productionRequest != null)
            {
                var product = productionRequest.GetProduct();
                return product != null && product.IconConfig != null
                    ? product.IconConfig.GetSprite(Assemblies.Common.Enums.Race.Neutral)
                    : null;
            }

            var iconIndex = request.GetIconIndex();
            return iconIndex < _requestSprites.Count ? _requestSprites[iconIndex] : null;
        }
    }
}
