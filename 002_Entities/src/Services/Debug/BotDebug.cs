/*
 * Shows a debug panel for one bot-controlled player. On enable it collects every player that has a
 * Bot component, labels one toggle per bot and selects the first. SetBot builds one BotAgentDebug
 * row for each agent of the chosen bot, and the toggles call OnSelectedBotChanged to switch bots.
 * At most about three times a second, Update writes the player's gold, wood, available population
 * and request count. It then resizes the queue rows to match the bot's requests and refreshes each
 * agent row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot;
using AI.Bot.Agents;
using AI.Bot.Packets;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
namespace Services.Debug { 
    public class BotDebug : MonoBehaviour
    {
        [SerializeField]
        private GameObject _botChoicesContainer;

        [SerializeField]
        private Text _botStats;

        [SerializeField]
        private GameObject _queueContainer;
        [SerializeField]
        private AgentQueueItemDebug _queueContainerItemPrefab;

        [SerializeField]
        private GameObject _agentsContainer;
        [SerializeField]
        private BotAgentDebug _agentDebugPrefab;

        [SerializeField]
        private List<Sprite> _requestSprites;

        /// <summary>
        /// Rows built by SetBot for the current bot; Update refreshes each of them.
        /// </summary>
        private readonly List<BotAgentDebug> _agents = new List<BotAgentDebug>();

        private Bot _bot;
        private Player _player;

        /// <summary>
        /// One third of a second between refreshes, so the stats and queue redraw about three times
        /// per second.
        /// </summary>
        private const float RefreshInterval = 1f / 3f;
        private float _nextRefreshTimestamp;

        private void OnEnable()
        {
            var playerBots = PlayerManager.Default.GetAllPlayers().Select(p => p.GetComponent<Bot>()).Where(b => b != null);
            var bots = playerBots.ToList();
            // With no bots, FirstOrDefault gives null and SetBot only clears the panel.
            SetBot(bots.FirstOrDefault());

            var botChoices = _botChoicesContainer.GetComponentsInChildren<Toggle>();
            // Toggles and bots are matched by index, and toggles beyond the bot count are hidden.
            for (var i = 0; i < botChoices.Length; i++)
            {
                if (i < bots.Count)
                {
                    botChoices[i].GetComponentInChildren<Text>().text = bots[i].gameObject.name;
                    botChoices[i].isOn = bots[i] == _bot;
                }
                else
                {
                    botChoices[i].gameObject.SetActive(false);
                }
            }

            // Zero makes the next Update refresh at once instead of waiting an interval.
            _nextRefreshTimestamp = 0;
        }

        private void SetBot(Bot bot)
        {
            _bot = bot;
            _player = (bot != null ? bot.GetPlayer() : null);

            _botStats.text = string.Empty;

            // Old rows are destroyed before new ones are built, so switching bots leaves no rows
            // from the previous one.
            _agents.Clear();
            var agents = _agentsContainer.GetComponentsInChildren<BotAgentDebug>();
            foreach (var agent in agents)
            {
                Destroy(agent.gameObject);
            }

            if (bot == null) return;

            foreach (var agent in bot.Agents)
            {
                var agentItem = Instantiate(_agentDebugPrefab);
                agentItem.transform.SetParent(_agentsContainer.transform);
                // Reset after reparenting so the row keeps its prefab size under the container.
                agentItem.transform.localScale = Vector3.one;
                agentItem.SetAgent(bot, agent, _requestSprites);
                _agents.Add(agentItem);
            }
        }

        // Called from matrix console option's on-value-changed events
        [UsedImplicitly]
        public void OnSelectedBotChanged()
        {
            var playerBots = PlayerManager.Default.GetAllPlayers().Select(p => p.GetComponent<Bot>()).Where(b => b != null);
            var bots = playerBots.ToList();
            var botChoices = _botChoicesContainer.GetComponentsInChildren<Toggle>();
            // Every toggle that is on calls SetBot, so if several are on, the one with the highest
            // index wins.
            for (var i = 0; i < botChoices.Length; i++)
            {
                if (botChoices[i].isOn && i < bots.Count)
                {
                    SetBot(bots[i]);
                }
            }
        }

        private void Update()
        {
            // Skips until the timestamp passes; with no bot or player selected, nothing is drawn.
            if (Time.time < _nextRefreshTimestamp || _bot == null || _player == null) return;
            _nextRefreshTimestamp = Time.time + RefreshInterval;

            var playerResources = _player.GetResources();
            var requests = _bot.GetRequests().ToList();

            _botStats.text = $"Gold:{playerResources.Gold}, Wood:{playerResources.Wood}, Food:{_player.GetAvailablePopulation()}, Queue:{requests.Count}";

            var queueItems = _queueContainer.GetComponentsInChildren<AgentQueueItemDebug>().ToList();
            // Surplus rows are destroyed from the end and removed from the list at once, because
            // Destroy only takes effect later; with 5 rows and 3 requests, rows 4 and 3 go.
            for (var i = queueItems.Count - 1; i >= requests.Count; i--)
            {
                Destroy(queueItems[i].gameObject);
                queueItems.RemoveAt(i);
            }

            // Missing rows are created until there is one row per request.
            while (queueItems.Count < requests.Count)
            {
                var item = Instantiate(_queueContainerItemPrefab);
                item.gameObject.transform.SetParent(_queueContainer.transform);
                item.gameObject.transform.localScale = Vector3.one;
                queueItems.Add(item);
            }

            for (var i = 0; i < queueItems.Count; i++)
            {
                // After the two loops the row count equals the request count, so each index is
                // valid in both lists.
                queueItems[i].SetReqest(requests[i], GetRequestSprite(requests[i]), false);
            }

            foreach (var agent in _agents)
            {
                agent.Refresh();
            }

        }


        /// <summary>
        /// Production requests show their product's icon for the neutral race, or null when the
        /// product or its icon config is missing. Other requests pick from _requestSprites by their
        /// icon index, and an index past the end gives null.
        /// </summary>
        private Sprite GetRequestSprite(Request request)
        {
            if (request is ProductionRequest)
            {
                var product = (request as ProductionRequest).GetProduct();
                return product != null && product.IconConfig != null ? product.IconConfig.GetSprite(Race.Neutral) : null;
            }

            var index = request.GetIconIndex();
            return index < _requestSprites.Count ? _requestSprites[index] : null;
        }
    }
}
