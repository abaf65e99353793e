/*
 * Unity asset listing skirmish maps, where each serialized entry exposes its name, player count,
 * title and preview read-only and only the active flag can change at runtime.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration
{
    [CreateAssetMenu(menuName = "AI/Skirmish/Maps")]
    public class SkirmishMapsConfig : ScriptableObject
    {
        public List<SkirmishMapConfig> Maps;
    }
    
    [System.Serializable]
    public class SkirmishMapConfig
    {
        [SerializeField, UsedImplicitly] private string _name;
        [SerializeField, UsedImplicitly] private int _players;
        [SerializeField, UsedImplicitly] private string _title;
        [SerializeField] public Sprite Preview;
        /// <summary>
        /// New entries start active; SetActive writes this serialized field directly.
        /// </summary>
        [SerializeField, UsedImplicitly] private bool _active = true;

        public string Name => _name;
        public int Players => _players;
        public string Title => _title;
        public bool IsActive => _active;

        public void SetActive(bool newActive)
        {
            _active = newActive;
        }
    }
}
