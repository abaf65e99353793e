/*
 * Keeps a reusable stock of Flag instances so flags can be shown and hidden without instantiating
 * each time. Awake fills the queue with ten prefab copies. GetFlag hands one out, configured from
 * the matching FlagDefinition and a color, and ReturnFlag parks it back under the pool in an
 * inactive state.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Services
{
    public class FlagPool : MonoBehaviour
    {
        [SerializeField] private Flag _flagPrefab;
        [SerializeField] private List<FlagDefinition> _flagDefinitions = new List<FlagDefinition>();

        private const int PoolSize = 10;

        /// <summary>
        /// Holds only returned, inactive flags. It has no upper bound, so returning more flags than
        /// were prewarmed simply grows it.
        /// </summary>
        private readonly Queue<Flag> _flags = new Queue<Flag>(PoolSize);

        /// <summary>
        /// Cached instance for Default. Awake sets it and OnDestroy clears it; otherwise it is
        /// found by a scene search on first access.
        /// </summary>
        private static FlagPool _default;
        public static FlagPool Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<FlagPool>();
                }

                return _default;
            }
        }

        public void Awake()
        {
            _default = this;

            for (var i = 0; i < PoolSize; i++)
            {
                // Prewarming through ReturnFlag gives each new flag the same parenting, cleared
                // BaseObject and inactive state as a recycled one.
                ReturnFlag(CreateFlag());
            }
        }

        private void OnDestroy()
        {
            _default = null;
        }

        private Flag CreateFlag()
        {
            var flag = Instantiate(_flagPrefab);
            // The suffix is the queue size at creation time. Prewarming gives Flag0 to Flag9, but
            // every flag created later, when the queue is empty, is named Flag0.
            flag.gameObject.name = $"Flag{_flags.Count}";
            return flag;
        }

        public Flag GetFlag(FlagType flagType, Color color)
        {
            var flag = _flags.Count == 0 ? CreateFlag() : _flags.Dequeue();

            // First throws if _flagDefinitions has no entry with this type, so every requested
            // FlagType needs a definition.
            flag.Init(_flagDefinitions.First(fd => fd.Type == flagType), color);
            flag.gameObject.SetActive(true);

            return flag;
        }

        public void ReturnFlag(Flag flag)
        {
            flag.transform.SetParent(transform);
            flag.BaseObject = null;
            flag.gameObject.SetActive(false);

            _flags.Enqueue(flag);
        }
    }

    [System.Serializable]
    public class FlagDefinition
    {
        [SerializeField, UsedImplicitly] private FlagType _type;
        public FlagType Type => _type;

        [SerializeField, UsedImplicitly] private UnityEngine.Sprite _icon;
        public UnityEngine.Sprite Icon => _icon;

        [SerializeField, UsedImplicitly] private UnityEngine.Sprite _minimapIcon;
        public UnityEngine.Sprite MinimapIcon => _minimapIcon;
    }
}
