/*
 * Abstract base for game attributes that keeps a serialized list of modifiers and computes their
 * summed effect for a given base value, caching one result per base value. Subclasses hold the
 * base value and decide how ApplyModifierPermanently folds a modifier into it. Adding, removing or
 * clearing modifiers drops the cache, so later lookups recompute from the current list.
 */
namespace Entities.Attributes
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using UnityEngine;

    [Serializable]
    public abstract class Attribute
    {
        [SerializeField, UsedImplicitly]
        private List<AbsoluteRelativeFloat> _modifiers = new List<AbsoluteRelativeFloat>();
        /// <summary>
        /// Maps a base value to its summed modification; built on first use through
        /// ModifiedValueCache.
        /// </summary>
        private Dictionary<float, float> _modifiedValueCacheLazy;

        protected Attribute()
        {
        }

        public abstract void ApplyModifierPermanently(AbsoluteRelativeFloat modifier);
        public bool AddModifier(AbsoluteRelativeFloat modifier)
        {
            if (modifier == null)
            {
                // A null modifier throws instead of being added; RemoveModifiers clears the whole
                // list.
                throw new Exception(string.Format("Attribute „{0}“ will not accept a new null value, use reset!", base.GetType().Name));
            }
            this._modifiers.Add(modifier);
            this.ClearCache();
            return true;
        }

        protected void ClearCache()
        {
            this.ModifiedValueCache.Clear();
        }

        public virtual string GetDescription()
        {
            return "Description";
        }

        public virtual string GetLabel()
        {
            return "Label";
        }

        public float GetModificationForValue(float value)
        {
            if (this.ModifiedValueCache.ContainsKey(value))
            {
                return this.ModifiedValueCache[value];
            }
            int index = 0;
            float absolute = 0f;
            while (index < this._modifiers.Count)
            {
                // Each modifier adds Absolute plus Relative times the base. For value 10 with (2,
                // 0.5) and (1, 0), the result is 2 + 5 + 1 = 8, which is a delta, not the final
                // value.
                absolute += this._modifiers[index].Absolute + (this._modifiers[index].Relative * value);
                index++;
            }
            this.ModifiedValueCache[value] = absolute;
            return absolute;
        }

        public bool RemoveModifier(AbsoluteRelativeFloat modifier)
        {
            // AbsoluteRelativeFloat does not override Equals, so matching is by reference. Only
            // the first occurrence is removed, so a modifier added twice needs two removals.
            if (!this._modifiers.Contains(modifier))
            {
                return false;
            }
            this._modifiers.Remove(modifier);
            this.ClearCache();
            return true;
        }

        public bool RemoveModifiers()
        {
            this._modifiers.Clear();
            this.ClearCache();
            return true;
        }

        public abstract void Reset();


        private Dictionary<float, float> ModifiedValueCache
        {
            get
            {
                return this._modifiedValueCacheLazy ?? (this._modifiedValueCacheLazy = new Dictionary<float, float>());
            }
        }
    }
}
