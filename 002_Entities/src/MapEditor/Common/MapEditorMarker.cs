/*
 * A map editor marker whose sprite follows its kind: SetType records the kind and tint and picks
 * the matching sprite through GetSpriteForType, which maps each of the five kinds to its own
 * serialized sprite. OnValidate reruns SetType with the renderer's current colour, so changing the
 * kind in the inspector swaps the sprite at once. Connections returns the serialized list itself,
 * so callers edit the marker's links in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.Common
{
    public class MapEditorMarker : MonoBehaviour
    {
        public enum Type
        {
            PlayerMainBuilding,
            PlayerWorkerGroup,
            PlayerSquadRally,
            BotWaypoint,
            CreepCamp
        }
        
        [SerializeField]
        private Type _type;
        [SerializeField]
        private Sprite _playerMainBuilding;
        [SerializeField]
        private Sprite _playerWorkerGroup;
        [SerializeField]
        private Sprite _playerSquadRally;
        [SerializeField]
        private Sprite _botWaypoint;
        [SerializeField]
        private Sprite _creepCamp;
        [SerializeField]
        private SpriteRenderer _spriteRenderer;
        [SerializeField]
        private List<MapEditorMarker> _connections = new List<MapEditorMarker>();

        public Type CurrentType => _type;
        public List<MapEditorMarker> Connections => _connections;
        public Color Color => _spriteRenderer.color;

        public void SetType(Type type, Color color)
        {
            _type = type;
            _spriteRenderer.color = color;
            _spriteRenderer.sprite = GetSpriteForType(type);
        }

        public void SetColor(Color color)
        {
            _spriteRenderer.color = color;
        }

        /// <summary>
        /// Each kind has one sprite field, so adding a kind to the enum also needs a field and a
        /// case here.
        /// </summary>
        public Sprite GetSpriteForType(Type type)
        {
            switch (type)
            {
                case Type.PlayerMainBuilding:
                    return _playerMainBuilding;
                case Type.PlayerWorkerGroup:
                    return _playerWorkerGroup;
                case Type.PlayerSquadRally:
                    return _playerSquadRally;
                case Type.BotWaypoint:
                    return _botWaypoint;
                case Type.CreepCamp:
                    return _creepCamp;
                default:
                    // A value outside the five named kinds, such as an int cast to Type, throws
                    // instead of returning no sprite.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private void OnValidate()
        {
            // Passing the renderer's own colour keeps the tint unchanged and only refreshes the
            // sprite.
            SetType(_type, _spriteRenderer.color);
        }
    }
}
