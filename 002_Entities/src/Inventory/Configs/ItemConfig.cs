/*
 * Abstract base for item assets that also act as abilities of the entity carrying them. One config
 * asset is shared by every copy of an item. The per-copy state, charges and cooldown, lives in the
 * Item objects that GetItem finds in the owner's Backpacker, and the cooldown methods here forward
 * to that Item. Activate validates through that Item and then calls the subclass's Process.
 * Subclasses supply the item type, the Process behaviour, Perform, and what happens on attach and
 * detach.
 */
using System.Linq;
using Abilities;
using Entities.Components;
using UnityEngine;
using UnityEngine.Serialization;

namespace Inventory.Configs
{
    public abstract class ItemConfig : LabeledScriptableObject, IAbility {
        public bool CanDrop => _canDrop;
        public AudioClip PickupAudioClip;
        /// <summary>
        /// FormerlySerializedAs keeps the clip stored under the old field name in existing assets.
        /// </summary>
        [FormerlySerializedAs("AudioClip")]
        public AudioClip UseAudioClip;
        [SerializeField]
        public GameObject ItemPrefab;

        [SerializeField]
        private bool _canDrop = true;
        
        [SerializeField] 
        public float CooldownTime;
        
        [SerializeField]
        public int Charges;
        
        /// <summary>
        /// The identifier is the asset's name, so two item assets with the same name share an
        /// identifier.
        /// </summary>
        public string Identifier => name;
        public Category Category => Category.None;
        public bool Default => false;
        public bool ActionSetup => false;

        public VoiceResponse VoiceResponse => VoiceResponse.Command;
        public AbilityGroupable AbilityGroupable => AbilityGroupable.Single;

        public bool RequiresInput => false;

        public bool ResetToDefault => true;
        public virtual bool IsClickable => true;
        /// <summary>
        /// Returns null when meta is null, or when the owner carries no item made from this config.
        /// If several items share this config, the first one in the list is returned. The owner
        /// must have a Backpacker.
        /// </summary>
        public Item GetItem(AbilityMeta meta) {
            if (meta == null) return null;
            return meta.Owner.GetComponent<Backpacker>().Items
                .FirstOrDefault(item => item.ItemConfig == this);
        }

        /// <summary>
        /// Process runs only when the validation converts to true, for example when the item is not
        /// on cooldown.
        /// </summary>
        public AI.AbilityValidation Activate(AbilityMeta meta) {
            var validation = ValidateActivation(meta);
            if(validation) Process(meta);
            return validation;
        }

        /// <summary>
        /// The error comes from the item itself: Cooldown while more than 0.1 seconds remain,
        /// otherwise None. This needs GetItem to find an item.
        /// </summary>
        protected AI.AbilityValidation ValidateActivation(AbilityMeta meta, bool multiple = false) {
            return new AI.AbilityValidation {
                Owner = meta.Owner, 
                Ability = this, 
                Perform = AbilityPerform.Single,
                Error = GetItem(meta).ValidateActivation()
            };
        }

        public bool IsCooledDown(AbilityMeta meta) {
            return GetItem(meta).IsCooledDown();
        }

        public float GetCooldownPercentage(AbilityMeta meta) {
            return GetItem(meta).GetCooldownPercentage();
        }

        public void SetCooldownPercentage(AbilityMeta meta, float percentage) {
            GetItem(meta).SetCooldownPercentage(percentage);
        }

        public bool CanShow(AbilityMeta meta) {
            return true;
        }

        public virtual bool CanUse(AbilityMeta meta) {
            return true;
        }

        public bool HasRequisites(AbilityMeta meta) {
            return true;
        }

        public void CollectData(AbilityMeta meta, AbilityGroupData data) {
        }

        public int GetWeight(AbilityMeta meta) {
            return 0;
        }

        public void VisualResponse(AbilityCollector owner, AI.ParameterBag bag) {
            return;
        }

        public void PopulateParameterBag(AI.ParameterBag parameterBag) {
        }

        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount) {
        }

        public void Interrupted() {
        }

        public void Failed() {
        }

        public void Finished() {
        }

        /// <summary>
        /// Does the actual effect of a use and runs only after validation succeeds in Activate.
        /// </summary>
        protected abstract void Process(AbilityMeta meta);

        public abstract Item CreateItem();
        public abstract AI.AbilityValidation Perform(AbilityMeta meta);
        public abstract AI.AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount);

        public abstract void OnAttached(AbilityCollector owner, AbilityMeta meta);

        public abstract void OnDetached(AbilityCollector owner, AbilityMeta meta);
    }
}
