/*
 * Runs the turn order. A queue holds the players still to act this round, with the active player
 * first. StartNextPlayerTurn dequeues the next player, posts PlayerTurnStart and calls NewTurn on
 * every entity that player holds as loyal. When the queue runs empty, a new round begins: Turn
 * goes up, TurnStart is posted and the queue is refilled. Update ends the current turn when the
 * player manager reports a different active player, and Backspace passes the turn while it is the
 * active player's.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Services;
using UnityEngine;

namespace GS
{
    public class GSTurnManager : MonoBehaviour
    {
        [SerializeField] private GSPlayer _activePlayer;
        public GSPlayer                    ActivePlayer => _activePlayer;
        public int                       Turn         = 1;
        public Queue<GSPlayer>             Players      = new Queue<GSPlayer>();

        public const   string             TurnStart       = "TurnManager.TurnStartNotification";
        public const   string             PlayerTurnStart = "TurnManager.PlayerTurnStartNotification";

        private static GSTurnManager _default;
        public static GSTurnManager Default {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<GSTurnManager>();
                }
                return _default;
            }
        }

        public void Start()
        {
            Populate();
            StartNextPlayerTurn();
        }

        public void Update()
        {
            // object.Equals tolerates null on either side, so this comparison holds before any
            // player is active.
            if (!object.Equals(GSPlayerManager.Default.GetActive(), ActivePlayer))
            {
                EndPlayerTurn(ActivePlayer);
            }
            
            if (Input.GetKeyDown(KeyCode.Backspace) && IsActivePlayersTurn())
            {
                StartNextPlayerTurn();
            }
        }

        private void Populate()
        {
            // The active player is enqueued first and skipped in the loop, so it leads each round.
            Players.Enqueue(GSPlayerManager.Default.GetActive());

            foreach (var player in GSPlayerManager.Default.GetAllPlayers())
            {
                if (player.Active)
                {
                    continue;
                }

                Players.Enqueue(player);
            }
        }

        public bool IsActivePlayersTurn()
        {
            return GSPlayerManager.Default.GetActive().Equals(_activePlayer);
        }

        public bool CanStartTurn()
        {
            return Players.Count == 0;
        }

        public void StartTurn()
        {
            // Turn rises only when the queue is empty. With two players, Start dequeues the first
            // and Turn stays 1; after the second is dequeued, the next call finds the queue empty
            // and Turn becomes 2.
            if (CanStartTurn())
            {
                Turn++;
            }

            NotificationCenter.Default.PostNotification(TurnStart, this, Turn);
            Populate();
        }

        public bool CanEndPlayer(GSPlayer requestingPlayer)
        {
            // Only the player whose turn it is can end it; requests from anyone else are ignored.
            return _activePlayer.Equals(requestingPlayer);
        }
        
        public void EndActivePlayerTurn()
        {
            EndPlayerTurn(GSPlayerManager.Default.GetActive());
        }

        public void EndPlayerTurn(GSPlayer requestingPlayer)
        {
            if (CanEndPlayer(requestingPlayer))
            {
                StartNextPlayerTurn();
            }
        }
        
        public void StartNextPlayerTurn()
        {
            // The queue is refilled before Dequeue, which would throw on an empty queue.
            if (CanStartTurn())
            {
                StartTurn();
            }

            _activePlayer = Players.Dequeue();

            NotificationCenter.Default.PostNotification(PlayerTurnStart, this, _activePlayer);
            ResetPlayerTurns();
        }

        public void ResetPlayerTurns()
        {
            foreach (var entity in _activePlayer.GetLoyals<GSEntity>())
            {
                entity.NewTurn();
            }
        }
    }

   
}
