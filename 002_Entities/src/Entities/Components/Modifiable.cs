/*
 * Keeps the modifiers and effectors attached to an entity, times the ones that expire, and passes
 * attack, defense, HP and kill messages to each active modifier. Adding applies a modifier at
 * once, but removal has two phases: QueueRemoval calls the modifier's removal hook and records the
 * entry, and the next Update takes it out of the lists and posts ModifiableChangedNotification.
 * Until then, _toBeRemovedModifiers hides queued entries from queries, counts, message handlers
 * and enumeration. Update also counts down timers and queues entries that run out or report
 * themselves invalid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Abilities;
using Assemblies.Common.Enums;
using Effectors;
using Entities.Components.Attack;
using JetBrains.Annotations;
using Modifiers;
using Services;
using UnityEngine;

namespace Entities.Components
{
    public class Modifiable : EntityComponent, IEnumerable<KeyValuePair<string, float>>
    {
        private readonly List<Effector> _effectors = new List<Effector>();
        /// <summary>
        /// Every attached entry in insertion order, including queued ones until the next Update.
        /// Identifiers can repeat when a modifier that is not Renew is added twice.
        /// </summary>
        private readonly List<ExpiringModifier> _modifiers = new List<ExpiringModifier>();
        /// <summary>
        /// Subset of _modifiers whose timers Update counts down. Entries added with 0.1 seconds or
        /// less are left out and never expire on their own.
        /// </summary>
        private readonly List<ExpiringModifier> _expiringModifiers = new List<ExpiringModifier>();
        /// <summary>
        /// Filled alongside _toBeRemovedEntries. The filters below hide every entry that shares a
        /// queued identifier, not just the queued entry.
        /// </summary>
        private readonly List<string> _toBeRemovedModifiers = new List<string>();
        /// <summary>
        /// Queued entries by reference, so that a different entry can be picked when several share
        /// an identifier.
        /// </summary>
        private readonly List<ExpiringModifier> _toBeRemovedEntries = new List<ExpiringModifier>();
        public const string ModifiableChangedNotification = "Modifiable.ChangedNotification";

        public ReadOnlyCollection<ExpiringModifier> GetExpiringModifiers()
        {
            return _expiringModifiers.AsReadOnly();
        }

        public static Modifiable AddTo(Entity entity)
        {
            var result = entity.gameObject.AddComponent<Modifiable>();
            return result;
        }

        public void AddEffector(Effector effector)
        {
            _effectors.Add(effector);
        }

        /// <summary>
        /// Removes the first effector whose EffectorConfigName matches and returns it, or returns
        /// null when none matches.
        /// </summary>
        public Effector RemoveEffector(string effectorName)
        {
            var effector = _effectors.FirstOrDefault(e => e.EffectorConfigName == effectorName);
            if(effector != null)
            {
                _effectors.Remove(effector);
            }
            return effector;
        }

        private void Update()
        {
            // QueueRemoval does not touch _expiringModifiers, so calling it inside this loop
            // leaves the enumeration intact.
            foreach (var expiringModifier in _expiringModifiers)
            {
                expiringModifier.ExpirationTime -= Time.deltaTime;
                if (expiringModifier.ExpirationTime <= 0f || !expiringModifier.Modifier.IsValid())
                {
                    QueueRemoval(expiringModifier);
                }
            }
            // Only timed-out entries leave the expiring list here. One dropped because IsValid failed
            // keeps its positive time and stays listed until the removals below.
            _expiringModifiers.RemoveAll(x => x.ExpirationTime <= 0f);
            // QueueRemoval fills _toBeRemovedEntries in step with this list, so this count tells
            // whether any removal is pending.
            if (_toBeRemovedModifiers.Count > 0) /* Removals */
            {
                var removed = false;
                foreach (var entry in _toBeRemovedEntries)
                {
                    // Each queued entry is taken out, together with its timer.
                    if (_modifiers.Remove(entry))
                    {
                        removed = true;
                    }
                    _expiringModifiers.Remove(entry);
                }
                // The notification is posted only when an entry actually left _modifiers.
                if (removed)
                {
                    NotificationCenter.Default.PostNotification(ModifiableChangedNotification, this);
                }
                _toBeRemovedModifiers.Clear();
                _toBeRemovedEntries.Clear();
                // Runs after the removals so the remaining overhead effects are spaced again.
                AlignEffects();
            }

            // The queues were emptied above, so this skip only catches entries queued by a
            // modifier's own Update during this loop.
            foreach (var modifier in _modifiers)
            {
                if (_toBeRemovedModifiers.Contains(modifier.Identifier))
                {
                    continue;
                }
                modifier.Modifier.Update();
            }
        }

        /// <summary>
        /// Lines up the overhead effects of entries with StackEffectOverHead in a row centred on
        /// zero, 0.4 units apart, in list order. With three such entries, width is 1.2, spacing 0.4
        /// and the first offset -0.4, giving -0.4, 0 and 0.4. Queued entries still in _modifiers
        /// are included. With none, the loop does not run.
        /// </summary>
        private void AlignEffects()
        {
            var withEffects = _modifiers.Where(x => x.Modifier.Effect != null && x.Modifier.StackEffectOverHead).ToList();
            var width = (withEffects.Count * 0.4f);
            var spacing = width / withEffects.Count;
            var movingFrom = width / -2f + spacing / 2f;
            for (var i = 0; i < withEffects.Count; i++)
            {
                withEffects[i].Modifier.Effect.OffsetBy(new Vector2(movingFrom + i * spacing, 0));
            }
        }

        /// <summary>
        /// Does nothing when the config yields no modifier. Otherwise it uses the config's
        /// Identifier and Expiration.
        /// </summary>
        public void AddModifier(ModifierConfig modifierConfig)
        {
            var modifier = modifierConfig.GetModifier();
            if(modifier != null)
            {
                AddModifier(modifier, modifierConfig.Identifier, modifierConfig.Expiration);
            }
        }

        /// <summary>
        /// Uses the type's full name as identifier, which RemoveModifier&lt;T&gt; and
        /// SetModifierExpiration(Type) look up. The default float.MaxValue is above 0.1, so the
        /// entry is timed but in practice never runs out.
        /// </summary>
        public void AddModifier<T>(float expiration = float.MaxValue) where T : Modifier, new()
        {
            var instance = new T();
            AddModifier(instance, typeof (T).FullName, expiration);
        }

        /// <summary>
        /// A type that does not derive from Modifier gives null from the cast and is ignored.
        /// </summary>
        public void AddModifier(Type type, float expiration = float.MaxValue)
        {
            var instance = Activator.CreateInstance(type) as Modifier;
            if (instance != null)
            {
                AddModifier(instance, type.FullName, expiration);
            }
        }

        public void SetModifierExpiration(ModifierConfig modifierConfig, float expiresInSeconds)
        {
            SetModifierExpiration(modifierConfig.Identifier, expiresInSeconds);
        }

        public void SetModifierExpiration(Type type, float expiresInSeconds)
        {
            SetModifierExpiration(type.FullName, expiresInSeconds);
        }

        /// <summary>
        /// Only timed entries are reached: the first one in _expiringModifiers with this identifier
        /// gets the new time, and untimed entries or unknown identifiers stay as they are.
        /// </summary>
        private void SetModifierExpiration(string identifier, float expiresInSeconds)
        {
            var modifier = _expiringModifiers.FirstOrDefault(em => em.Identifier == identifier);
            if (modifier != null)
            {
                modifier.ExpirationTime = expiresInSeconds;
            }
        }

        /// <summary>
        /// Rejects a modifier only when the entity is a Unit whose NatureType does not match:
        /// Organic needs an organic unit and Anorganic a mechanical one. Entities that are not
        /// units, and any other AffectingType, pass.
        /// </summary>
        private bool ValidateAdding(Modifier addModifier)
        {
            if (addModifier.AffectingType != ModifierAffect.All)
            {
                var unit = GetEntity() as Units.Unit;
                switch (addModifier.AffectingType)
                {
                    case ModifierAffect.Organic:
                        if (unit != null && unit.NatureType != UnitNatureType.Organic)
                        {
                            return false;
                        }
                        break;
                    case ModifierAffect.Anorganic:
                        if (unit != null && unit.NatureType != UnitNatureType.Mechanical)
                        {
                            return false;
                        }
                        break;
                }                
            }
            return true;
        }

        private void AddModifier(Modifier addModifier, string identifier, float expiration)
        {
            if (!ValidateAdding(addModifier))
            {
                return;
            }

            // Whether the entry is timed is decided before halving, so 0.15 for a negative
            // modifier on a Heroic entity becomes 0.075 but is still timed.
            var duration = expiration > 0.1f;
            // Negative modifiers last half as long on entities with a Heroic component, so 10
            // seconds becomes 5.
            expiration = addModifier.AlignmentType == ModifierEffect.Negative && GetComponent<Heroic>() != null ? expiration / 2 : expiration;
            ExpiringModifier modifier = null;
            string toBeRemoved = string.Empty;
            // Finds the last unqueued entry with the same identifier. When adding an enchantment,
            // any existing enchantment met before such a match is marked for replacement. The
            // variable is overwritten, so at most one identifier, the last one marked, is removed.
            foreach (var m in _modifiers)
            {
                if (m.Identifier == identifier && !_toBeRemovedEntries.Contains(m))
                {
                    modifier = m;
                }
                if (addModifier.Type == ModifierType.Enchantment && m.Modifier.Type == ModifierType.Enchantment && modifier == null)
                {
                    toBeRemoved = m.Identifier;
                }
            }
            if (toBeRemoved.Length > 0)
            {
                // This only queues the removal, so the replaced enchantment stays in _modifiers
                // until the next Update.
                RemoveModifier(toBeRemoved);
            }
            // Renewing keeps the existing entry and its Modifier instance: addModifier is neither
            // applied nor stored, and only the timer is reset. An untimed entry becomes timed if
            // the new time exceeds 0.1.
            if (modifier != null && addModifier.Application == ModifierApplication.Renew)
            {
                modifier.ExpirationTime = expiration;
                if (modifier.ExpirationTime > 0.1f && !_expiringModifiers.Contains(modifier))
                {
                    _expiringModifiers.Add(modifier);
                }
            }
            else
            {
                // Every other case adds a new entry, even next to an existing one with the same
                // identifier when Application is not Renew. ApplyModifier runs before the entry
                // joins the lists.
                modifier = new ExpiringModifier(addModifier, identifier, expiration);
                addModifier.ApplyModifier(this);
                if (duration)
                {
                    _expiringModifiers.Add(modifier);
                }
                _modifiers.Add(modifier);
                if (modifier.Modifier.Effect != null)
                {
                    AlignEffects();
                }
            }
            // Posted for every add that passes validation, renewals included.
            NotificationCenter.Default.PostNotification(ModifiableChangedNotification, this);            
        }

        /// <summary>
        /// Finds the entry by reference but removes it by identifier, so when several entries share
        /// that identifier the first unqueued one is queued. Nothing happens when the modifier is
        /// absent or its identifier is already queued.
        /// </summary>
        public void RemoveModifier(Modifier modifier)
        {
            var item = _modifiers.FirstOrDefault(m => m.Modifier == modifier);
            if (item != null && !_toBeRemovedModifiers.Contains(item.Identifier))
            {
                RemoveModifier(item.Identifier);
            }
        }

        public void RemoveModifier(ModifierConfig modifierConfig)
        {
            if (modifierConfig != null)
            {
                RemoveModifier(modifierConfig.Identifier);
            }
        }

        public void RemoveModifier<T>() where T : Modifier, new()
        {
            RemoveModifier(typeof(T).FullName);
        }

        public void RemoveModifier(Type type)
        {
            if (type != null)
            {
                RemoveModifier(type.FullName);
            }
        }

        /// <summary>
        /// Queues the first entry with this identifier that is not already queued. Unknown
        /// identifiers are ignored.
        /// </summary>
        private void RemoveModifier(string identifier)
        {
            var item = _modifiers.FirstOrDefault(x => x.Identifier == identifier && !_toBeRemovedEntries.Contains(x));
            if (item == null)
            {
                return;
            }
            QueueRemoval(item);
        }

        /// <summary>
        /// Skips entries that are already gone or already queued, so RemovedModifier runs once per
        /// entry. The hook runs now, while the entry leaves the lists in the next Update.
        /// </summary>
        private void QueueRemoval(ExpiringModifier item)
        {
            if (!_modifiers.Contains(item) || _toBeRemovedEntries.Contains(item))
            {
                return;
            }
            _toBeRemovedEntries.Add(item);
            _toBeRemovedModifiers.Add(item.Identifier);
            item.Modifier.RemovedModifier(this);
        }

        /// <summary>
        /// Excludes queued identifiers, so a modifier that is being removed no longer counts as
        /// present.
        /// </summary>
        public bool HasModifier(string identifier)
        {
            return _modifiers.Any(m => !_toBeRemovedModifiers.Contains(m.Identifier) && m.Identifier == identifier);
        }

        public bool HasModifier(ModifierConfig modifierConfig)
        {
            return HasModifier(modifierConfig.Identifier);
        }

        /// <summary>
        /// Only UnitModifier entries are checked for Stun.
        /// </summary>
        public bool HasActiveStunModifiers()
        {
            return _modifiers.Where(m => !_toBeRemovedModifiers.Contains(m.Identifier) && m.Modifier is UnitModifier).Any(m => ((UnitModifier)m.Modifier).Stun);
        }

        /// <summary>
        /// With dispellableOnly set, only entries whose Modifier is Dispellable are counted.
        /// </summary>
        public int GetNegativeModifierCount(bool dispellableOnly)
        {
            return _modifiers.Count(x => !_toBeRemovedModifiers.Contains(x.Identifier) && x.Modifier.AlignmentType == ModifierEffect.Negative && (!dispellableOnly || x.Modifier.Dispellable));
        }

        public int GetPositiveModifierCount(bool dispellableOnly)
        {
            return _modifiers.Count(x => !_toBeRemovedModifiers.Contains(x.Identifier) && x.Modifier.AlignmentType == ModifierEffect.Positive && (!dispellableOnly || x.Modifier.Dispellable));
        }

        /// <summary>
        /// Copies the identifiers first and removes one per call, so a repeated identifier queues
        /// each duplicate: ids x and x queue the first x entry, then the second.
        /// </summary>
        public void RemoveAllNegativeModifiers(bool dispellableOnly)
        {
            var negatives =
                _modifiers.Where(
                    x =>
                    !_toBeRemovedModifiers.Contains(x.Identifier) && x.Modifier.AlignmentType == ModifierEffect.Negative &&
                    (!dispellableOnly || x.Modifier.Dispellable)).ToList();
            if (negatives.Count == 0)
            {
                return;
            }
            var ids = negatives.Select(x => x.Identifier).ToList();
            ids.ForEach(RemoveModifier);
        }

        /// <summary>
        /// Works like RemoveAllNegativeModifiers for Positive alignment and queues duplicates the
        /// same way.
        /// </summary>
        public void RemoveAllPositiveModifiers(bool dispellableOnly)
        {
            var negatives =
                _modifiers.Where(
                    x =>
                    !_toBeRemovedModifiers.Contains(x.Identifier) && x.Modifier.AlignmentType == ModifierEffect.Positive &&
                    (!dispellableOnly || x.Modifier.Dispellable)).ToList();
            if (negatives.Count == 0)
            {
                return;
            }
            var ids = negatives.Select(x => x.Identifier).ToList();
            ids.ForEach(RemoveModifier);
        }

        #region Messages

        /// <summary>
        /// Hides the effect object of every entry, queued ones included. OnDidRevealFromFoW shows
        /// them again and calls Resume.
        /// </summary>
        [UsedImplicitly]
        public void OnDidHideInFoW()
        {
            foreach (var modifier in _modifiers)
            {               
                if (modifier.Modifier.Effect != null)
                {
                    modifier.Modifier.Effect.gameObject.SetActive(false);
                }
            }
        }

        [UsedImplicitly]
        public void OnDidRevealFromFoW()
        {
            foreach (var modifier in _modifiers)
            {
                if (modifier.Modifier.Effect != null)
                {
                    modifier.Modifier.Effect.gameObject.SetActive(true);
                    modifier.Modifier.Effect.Resume();
                }
            }
        }

        /// <summary>
        /// Loops over a copy of the active modifiers, so changes that EntityKill callbacks make to
        /// _modifiers do not disturb the loop.
        /// </summary>
        [UsedImplicitly]
        public void EntityKilled(Entity entity)
        {
            var modifiers =
                new List<Modifier>(_modifiers.Where(em => !_toBeRemovedModifiers.Contains(em.Identifier)).Select(em => em.Modifier));
            foreach (var modifier in modifiers)
            {
                modifier.EntityKill(entity);
            }
        }

        /// <summary>
        /// Each unqueued modifier adjusts the same AttackData in turn, in the order the entries
        /// were added.
        /// </summary>
        [UsedImplicitly]
        public void ModifyAttack(AttackData attackData)
        {
            foreach (var modifier in _modifiers)
            {
                if (_toBeRemovedModifiers.Contains(modifier.Identifier))
                {
                    continue;
                }
                modifier.Modifier.ModifyAttack(attackData);
            }
        }

        /// <summary>
        /// As in ModifyAttack, each unqueued modifier adjusts the shared HPChange in insertion
        /// order.
        /// </summary>
        [UsedImplicitly]
        public void ModifyHp(HPChange change)
        {
            foreach (var modifier in _modifiers)
            {
                if (_toBeRemovedModifiers.Contains(modifier.Identifier))
                {
                    continue;
                }
                modifier.Modifier.ModifyHp(change);
            }
        }

        [UsedImplicitly]
        public void ModifyDefense(AttackData attackData)
        {
            foreach (var modifier in _modifiers)
            {
                if (_toBeRemovedModifiers.Contains(modifier.Identifier))
                {
                    continue;
                }
                modifier.Modifier.ModifyDefense(attackData);
            }
        }

        #endregion

        /// <summary>
        /// Yields the identifier and remaining time of each unqueued entry. Untimed entries are
        /// never counted down, so their value stays at the last expiration assigned to them.
        /// </summary>
        public IEnumerator<KeyValuePair<string, float>> GetEnumerator()
        {
            foreach (var modifier in _modifiers)
            {
                if (_toBeRemovedModifiers.Contains(modifier.Identifier))
                {
                    continue;
                }
                yield return new KeyValuePair<string, float>(modifier.Identifier, modifier.ExpirationTime);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
