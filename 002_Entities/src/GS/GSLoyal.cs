using Assemblies.Common.Enums;
using Entities.Components;
using UnityEngine;

namespace GS
{
    /// <summary>
    /// Ownership in the turn-based prototype: the player this object belongs to. The object is
    /// listed among that player's loyals while it exists, and relations are asked of the player.
    /// </summary>
    public class GSLoyal : MonoBehaviour, ILoyal
    {
        [SerializeField] private GSPlayer _player;

        public GSPlayer Player => _player;

        public Colored Colored => GetComponent<Colored>();

        public void Awake()
        {
            if (_player != null)
            {
                _player.AddLoyal(this);
            }
        }

        public void OnDestroy()
        {
            if (_player != null)
            {
                _player.RemoveLoyal(this);
            }
        }

        /// <summary>
        /// Moves this object from its current player's loyals to the new player's.
        /// </summary>
        public void SetPlayer(GSPlayer player)
        {
            if (_player != null)
            {
                _player.RemoveLoyal(this);
            }

            _player = player;
            if (_player != null)
            {
                _player.AddLoyal(this);
            }
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public IPlayer GetPlayer()
        {
            return _player;
        }

        /// <summary>
        /// Magenta marks that no player colour is available.
        /// </summary>
        public Color GetArmyColor()
        {
            return _player == null || !_player.HasColor() ? Color.magenta : _player.GetArmyColor();
        }

        public Relation Evaluate(ILoyal loyal)
        {
            return _player == null ? Relation.Neutral : _player.EvaluateRelationship(loyal);
        }

        public bool IsOwned(ILoyal loyal)
        {
            return loyal != null && _player != null && loyal.GetPlayer() == (IPlayer) _player;
        }

        public bool IsOwnedOrAlly(ILoyal loyal)
        {
            return loyal != null && _player != null && _player.IsOwnedOrAlly(loyal.GetPlayer());
        }

        public bool IsHostile(ILoyal loyal)
        {
            return loyal != null && IsHostile(loyal.GetPlayer());
        }

        public bool IsHostile(IPlayer player)
        {
            return _player != null && player != null && _player.IsHostile(player);
        }
    }
}
