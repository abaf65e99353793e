/*
 * Default lazily creates one shared instance of this class. That instance lazily builds four
 * SerializableAbility objects, each on the first read of its property: cancel, cancel
 * construction, set rally point and select contained entity. Three of them are created with an
 * icon config looked up by name from the game asset provider; the select-contained ability gets
 * none. After creation, reads return the cached object.
 */
using UnityEngine;
using JetBrains.Annotations;
using Assemblies.Common.Enums;
using AI;
using Configuration;
using Entities.Components;


namespace Abilities
{
    public class CommonSerializableAbility
    {
        /// <summary>
        /// Volatile so that a thread taking the lock-free path in Default sees a fully constructed
        /// instance.
        /// </summary>
        private static volatile CommonSerializableAbility _default;
        
        private static readonly object GlobalLock = new object();

        private SerializableAbility _cancelAbility;
        private SerializableAbility _cancelConstructionAbility;
        private SerializableAbility _setRallyPointAbility;
        private SerializableAbility _selectContainedEntityAbility;

        public SerializableAbility CancelAbility
        {
            get
            {
                if (_cancelAbility == null)
                {
                    _cancelAbility = SerializableAbility.Create<CancelAbility>(Services.ZallaraGameAssetProvider.Default.GetIconConfigNamed("CancelIcon"));
                }
                return _cancelAbility;
            }
        }

        public SerializableAbility CancelConstructionAbility
        {
            get
            {
                if (_cancelConstructionAbility == null)
                {
                    // Uses the same icon name as CancelAbility but creates and caches a separate
                    // object.
                    _cancelConstructionAbility = SerializableAbility.Create<CancelConstructionAbility>(Services.ZallaraGameAssetProvider.Default.GetIconConfigNamed("CancelIcon"));
                }
                return _cancelConstructionAbility;
            }
        }

        public SerializableAbility SetRallyPointAbility
        {
            get
            {
                if (_setRallyPointAbility == null)
                {
                    // The IconConfig passed here becomes the ability's Data1, which
                    // SetRallyPointAbility.GetSprite reads back.
                    _setRallyPointAbility = SerializableAbility.Create<SetRallyPointAbility>(Services.ZallaraGameAssetProvider.Default.GetIconConfigNamed("RallyPointIcon"));
                }
                return _setRallyPointAbility;
            }
        }

        public SerializableAbility SelectContainedEntityAbility
        {
            get
            {
                if (_selectContainedEntityAbility == null)
                {
                    _selectContainedEntityAbility = SerializableAbility.Create<SelectContainedEntityAbility>();
                }
                return _selectContainedEntityAbility;
            }
        }

        public static CommonSerializableAbility Default
        {
            get
            {
                if (_default != null)
                {
                    return _default;
                }
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                lock (GlobalLock)
                {
                    if (_default == null)
                    {
                        _default = new CommonSerializableAbility();
                    }
                }
                return _default;
            }
        }
    }
}
