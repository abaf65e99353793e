/*
 * Abstract Unity component holding a player's serialized name, race, active flag and color config,
 * exposed through IPlayer. How this player relates to another player is left to subclasses. The
 * ILoyal overloads look up the loyal's owning player and forward to those abstract checks, while
 * IsOwned compares that owner to this instance by reference. Army and minimap colors are looked up
 * in the assigned ColorConfig by the Color name string.
 */
using Assemblies.Common.Enums;
using Configuration;
using Entities.Components;
using UnityEngine;
using UnityEngine.Serialization;

	public abstract class APlayer : MonoBehaviour, IPlayer
	{
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name, so existing scenes and
        /// prefabs still load into these private fields.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("PlayerName")]
        private string _playerName;

        [SerializeField] [FormerlySerializedAs("Race")]
        private Race _race = Race.Order;

        [SerializeField] [FormerlySerializedAs("Active")]
        private bool _active;

        public string Color;

        [SerializeField]
        private ColorConfig _colorConfig;

        public ColorConfig ColorConfig
        {
            get { return _colorConfig; }
            set { _colorConfig = value; }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set { _playerName = value; }
        }

        public Race Race
        {
            get { return _race; }
            set { _race = value; }
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

		public abstract Relation EvaluateRelationship (ILoyal loyal);
		public abstract bool IsOwnedOrAlly (IPlayer player);
		public abstract bool IsAlly (IPlayer player);
		public abstract bool IsHostile (IPlayer player);

		/// <summary>
		/// Unlike IsOwned, the overloads that take an ILoyal call GetPlayer on it without checking
		/// it for null first.
		/// </summary>
		public bool IsOwnedOrAlly (ILoyal loyal) {
			return IsOwnedOrAlly (loyal.GetPlayer ());
		}

		public bool IsOwned (ILoyal loyal) {
			return loyal != null && loyal.GetPlayer () == this;
		}

		public bool IsHostile (ILoyal loyal) {
			return IsHostile (loyal.GetPlayer ());
		}

		public bool HasColor () {
			return !string.IsNullOrEmpty (Color);
		}

		/// <summary>
		/// Needs _colorConfig to be assigned. HasColor tells callers whether Color holds a name to
		/// look up at all.
		/// </summary>
		public Color GetArmyColor () {
			return _colorConfig.GetArmyColorNamed (Color);
		}

		public Color GetMinimapColor () {
			return _colorConfig.GetMiniMapColorNamed (Color);
		}
	}
