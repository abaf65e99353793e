/*
 * ALoyal answers ownership and relation questions by delegating to its player, returning Neutral
 * or false when there is none, and tints the Colored component with the army color. Loyal supplies
 * the serialized Player, registers with it in Start and unregisters on death or destruction.
 * SetPlayer moves ownership by leaving the old player, joining the new one and recoloring. It also
 * sends DeregisterPlayer and RegisterPlayer messages to the other components on the object.
 */
using UnityEngine;

namespace Entities.Components
{
    public abstract class ALoyal : MonoBehaviour, ILoyal
    {
        [SerializeField] private Colored _colored;

        public abstract IPlayer GetPlayer();

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public Colored Colored
        {
            get
            {
                return _colored;
            }
            protected set
            {
                _colored = value;
            }
        }

        public Assemblies.Common.Enums.Relation Evaluate(ILoyal loyal)
        {
            // Without a player, the relation to any other loyal is Neutral.
            return GetPlayer() != null ? GetPlayer().EvaluateRelationship(loyal) : Assemblies.Common.Enums.Relation.Neutral;
        }

        public bool IsOwned(ILoyal loyal)
        {
            return GetPlayer() != null && GetPlayer().IsOwned(loyal);
        }

        public bool IsOwnedOrAlly(ILoyal loyal)
        {
            return GetPlayer() != null && GetPlayer().IsOwnedOrAlly(loyal);
        }


        public bool IsHostile(ILoyal loyal)
        {
            return GetPlayer() != null && GetPlayer().IsHostile(loyal);
        }
        
        public bool IsHostile(IPlayer player)
        {
            return GetPlayer() != null && GetPlayer().IsHostile(player);
        }
        
        public void ColorChanged()
        {
            SetupColor();
        }

        /// <summary>
        /// Reads Colored from the GameObject rather than from the _colored field. Without a player
        /// color, the tint is reset.
        /// </summary>
        protected void SetupColor()
        {
            if (!HasColor())
            {
                GetComponent<Colored>().ResetColor();
            }
            else
            {
                GetComponent<Colored>().SetColorShift(GetArmyColor());
            }

        }

        public bool HasColor()
        {
            return GetPlayer() != null && GetPlayer().HasColor();
        }

        public Color GetArmyColor()
        {
            // Magenta marks an object that has no player color.
            return !HasColor() ? Color.magenta : GetPlayer().GetArmyColor();
        }

        public Color GetMinimapColor()
        {
            return !HasColor() ? Color.magenta : GetPlayer().GetMinimapColor();
        }
    }

    public class Loyal : ALoyal, IEntityComponent
    {
        [SerializeField] private Player _player;
        [SerializeField] private Entity _entity;

        public Player Player
        {
            get
            {
                return _player;
            }
        }

        public override IPlayer GetPlayer()
        {
            return Player;
        }

        /// <summary>
        /// The entity is looked up on first use and then cached.
        /// </summary>
        public Entity GetEntity()
        {
            if (_entity == null)
                _entity = GetComponent<Entity>();

            return _entity;
        }

        public void Start()
        {
            // Registration with the player happens only here, so a player assigned by
            // SetPlayerBeforeStart joins at Start.
            if (Player != null)
            {
                SendMessage("RegisterPlayer", _player, SendMessageOptions.DontRequireReceiver);
                _player.AddLoyal(this);

                SetupColor();
            }
        }

        public static Loyal AddTo(Entity entity, Material coloredMaterial)
        {
            Loyal loyal = entity.gameObject.AddComponent<Loyal>();

            // The tint starts as magenta until a player color is applied.
            loyal.Colored = Colored.AddTo(entity.gameObject, Color.magenta, coloredMaterial);

            return loyal;
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void Died()
        {
            // Both Died and OnDestroy remove this object from its player's list.
            if (_player != null)
                _player.RemoveLoyal(this);
        }

        public void OnDestroy()
        {
            if (_player != null)
                _player.RemoveLoyal(this);
        }

        public void SetPlayer(Player newPlayer)
        {
            // Reassigning the same player does nothing. Passing null is allowed: it leaves the old
            // player and resets the color.
            if (_player == newPlayer)
                return;

            if (_player != null)
            {
                _player.RemoveLoyal(this);
                SendMessage("DeregisterPlayer", _player, SendMessageOptions.DontRequireReceiver);
            }

            _player = newPlayer;

            if (_player != null)
            {
                SendMessage("RegisterPlayer", newPlayer, SendMessageOptions.DontRequireReceiver);
                _player.AddLoyal(this);
            }

            SetupColor();
        }

        /// <summary>
        /// Only assigns the player; registration and coloring wait for Start.
        /// </summary>
        public void SetPlayerBeforeStart(Player newPlayer)
        {
            _player = newPlayer;
        }

        /// <summary>
        /// Can be used for switching players in the editor
        /// </summary>
        public void SetPlayerFromEditor(Player newPlayer)
        {
            // Recolors through OnValidate without registering with either the old or the new
            // player.
            _player = newPlayer;
            OnValidate();
        }

        private void OnValidate()
        {
            // SetupColor needs a Colored component, so it is skipped when there is none.
            if (GetComponent<Colored>() == null)
                return;
            
            SetupColor();
        }
    }
}
