/*
 * Base component for objects that can be damaged, killed, switched on and off, and tagged with
 * traits. A hit enters through Attacked. Attacked records recent hostile attackers and rolls for
 * miss and evasion. It then scales the damage by armor type, armor value and, for active players,
 * game difficulty, and passes the result to ChangeHp. ChangeHp lets sibling components see the
 * change before Healthy applies it, and calls Die once hit points fall below one. Die runs
 * DestroyedDelegates and then the subclass hook OnDie only once, until SetIsAlive(true) resets the
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Triggers;
using Assemblies.Common.Enums;
using Configuration.Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units.Chaos;
using Entities.Units.Order;
using Maps;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Pathfinding.Agents;
using Services;
using Entities.Components.Attack;
using Configuration;
using Economy;
using UI;
using Random = UnityEngine.Random;
using JetBrains.Annotations;
using Placeables;

namespace Entities
{
    public abstract class Entity : Placeable
    {
        /// <summary>
        /// Notification names posted by this class. EntityKilledNotification carries
        /// EntityKillParameters, EntityAttacked carries an EntityAttacked payload, and the trait
        /// notification carries only the sender.
        /// </summary>
        public const string EntityKilledNotification = "Entity.EntityKilledNotification";
        public const string EntityTraitChanged = "Entity.TraitChanged";
        public const string EntityAttacked = "Entity.Attacked";
        /// <summary>
        /// Cleared by SetActive(false); while false, Attacked ignores every hit.
        /// </summary>
        public bool Active = true;
        /// <summary>
        /// Bit i is set when the trait whose enum value is i is present; changed here only through
        /// AddTrait and RemoveTrait.
        /// </summary>
        public int TraitMask;
        /// <summary>
        /// EntityType flags OR-ed in by Start; at most one of Hero, Unit or Building is added
        /// there.
        /// </summary>
        public int TypeMask;
        public SetOut SetOut;
        public string ID;
        public IconConfig Icon;
        public string Name;
        [SerializeField] public UnitNatureType NatureType;
        [SerializeField] public InGameResources RepairCost;
        public Destroyed DestroyedDelegates;
        [SerializeField] public RenderedCollectionConfig RenderedCollectionConfig;
        public float Threat;
        /// <summary>
        /// Experience handed to EntityKillParameters when a hostile attacker kills this entity.
        /// </summary>
        public float XpValue;
        [HideInInspector] public Race Race;
        public Armor Armor;
        public ArmorType ArmorType;
        public bool Mount;
        /// <summary>
        /// Filled from GetInstanceID in Awake.
        /// </summary>
        public int InstanceId;
        
        // Runtime Data
        private bool _isAlive = true;
        public int Power = 1;
        protected Entity() {}
        /// <summary>
        /// Recent hostile attackers with the time of their last hit; Attacked writes to it, and it
        /// is pruned only when read through AttackedBy.
        /// </summary>
        private readonly List<AttackedBy> _attackedBy = new List<AttackedBy>();
        
        public delegate void Destroyed(Entity entity);

        public virtual FormationType FormationType => FormationType.Ranged;
        public bool IsAlive => _isAlive;
        /// <summary>
        /// Drops entries whose last hit is more than three seconds old, or whose attacker is null
        /// or dead, then returns the stored list itself, so callers share it. Example: at Time.time
        /// 10, an entry stamped 6.5 is removed and one stamped 7.5 is kept.
        /// </summary>
        public List<AttackedBy> AttackedBy
        {
            get
            {
                _attackedBy.RemoveAll(by => by.Time < Time.time - 3 || by.Attacker == null || !by.Attacker.IsAlive);
                return _attackedBy;
            }
        }

        public virtual void Awake()
        {
            InstanceId = GetInstanceID();
        }

        /// <summary>
        /// Heroic is checked before Unit, so a hero that also has a Unit component gets only the
        /// Hero flag. Bits already in TypeMask are kept.
        /// </summary>
        protected override void Start()
        {
            if (GetComponent<Components.Heroic>() != null)
                TypeMask |= (int) EntityType.Hero;
            else if(GetComponent<Entities.Units.Unit>() != null) 
                TypeMask |= (int) EntityType.Unit;
            else if(GetComponent<Entities.Buildings.Building>() != null) 
                TypeMask |= (int) EntityType.Building;
            base.Start();
        }

        /// <summary>
        /// For int, C# uses only the low five bits of a shift count, so trait values of 32 or more
        /// would alias lower bits. Both events fire even when the trait was already set.
        /// </summary>
        public void AddTrait(EntityTrait trait)
        {
            TraitMask |= (1 << (int) trait);
            SendMessage("EntityTraitsModified", TraitMask, SendMessageOptions.DontRequireReceiver);
            NotificationCenter.Default.PostNotification(EntityTraitChanged, this);
        }
        
        /// <summary>
        /// Clears the trait's bit; both events fire even if it was already clear.
        /// </summary>
        public void RemoveTrait(EntityTrait trait)
        {
            TraitMask &= ~(1 << (int) trait);
            SendMessage("EntityTraitsModified", TraitMask, SendMessageOptions.DontRequireReceiver);
            NotificationCenter.Default.PostNotification(EntityTraitChanged, this);
        }
        
        /// <summary>
        /// Negative values damage and positive values heal. The ModifyHp message shows the HPChange
        /// to sibling components, and the amount applied is read back from hpChange.Points
        /// afterwards. Without Healthy the call does nothing. Die is called whenever Healthy's
        /// current hit points end below one.
        /// </summary>
        public void ChangeHp(int hitPoints)
        {
            Healthy healthy = GetComponent<Healthy>();
            if (healthy == null) return;
            
            HPChange hpChange = new HPChange {Points = hitPoints, Entity = this};
            SendMessage("ModifyHp", hpChange, SendMessageOptions.DontRequireReceiver);
            healthy.ChangeHitpoints(hpChange.Points, false);

            if(healthy.CurrentHitpoints < 1)
                Die();
        }

        /// <summary>
        /// _isAlive is cleared before the delegates run, so a nested Die call from a delegate or
        /// from OnDie returns at once.
        /// </summary>
        public void Die()
        {
            if(!_isAlive)
                return;
            
            _isAlive = false;
            DestroyedDelegates?.Invoke(this);
            
            OnDie();
        }

        /// <summary>
        /// Subclass hook, run after DestroyedDelegates.
        /// </summary>
        protected abstract void OnDie();

        /// <summary>
        /// A dead entity can be deactivated but not reactivated here. Without a Base component only
        /// the Active flag changes. With one, the collider is toggled and Activated or Deactivated
        /// is messaged to the GameObject.
        /// </summary>
        public void SetActive(bool active)
        {
            if (active && _isAlive == false) return;

            Active = active;

            Base placeable = GetComponent<Base>();
            if (placeable != null)
            {
                if (Active)
                {
                    placeable.EnableCollider();
                    gameObject.SendMessage("Activated", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    placeable.DisableCollider();
                    gameObject.SendMessage("Deactivated", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>
        /// Sets the flag directly: neither DestroyedDelegates nor OnDie run, and setting it true
        /// lets SetActive(true) and a later Die work again.
        /// </summary>
        public void SetIsAlive(bool isAlive)
        {
            _isAlive = isAlive;
        }
        
        /// <summary>
        /// Needs a Loyal component on both this entity and the attacker.
        /// </summary>
        [UsedImplicitly]
        public void Attacked(AttackData attackData)
        {
            // Inactive entities, and entities without Healthy, take no hit and record no attacker.
            if(GetComponent<Healthy>() == null || !Active)
                return;

            var attackerLoyalty = attackData.Attacker.GetComponent<Loyal>();
            var loyal = GetComponent<Loyal>();
            
            // Only attackers that are neither owner nor ally are remembered. A repeat attacker
            // gets a fresh timestamp rather than a second entry.
            if (!loyal.IsOwnedOrAlly(attackerLoyalty))
            {
                var existingAttacker = _attackedBy.FirstOrDefault(a => a.Attacker == attackData.Attacker);

                if (existingAttacker != null)
                {
                    existingAttacker.Time = Time.time;
                }
                else
                {
                    _attackedBy.Add(new AttackedBy{Attacker = attackData.Attacker, Time = Time.time});
                }
            }

            // Posted before the miss and evasion rolls, so listeners also hear of attacks that
            // miss.
            NotificationCenter.Default.PostNotification(EntityAttacked, this, new EntityAttacked {Entity = this, Attacker = attackData.Attacker, AttackData = attackData});

            // Each roll draws a new number in [0,1]. With MissChance 0.2, about one hit in five
            // misses. Instant kills skip both rolls.
            if (!attackData.InstantKill && attackData.MissChance > 0.0f && Random.Range(0.0f, 1.0f) < attackData.MissChance)
            {
                UIOverlay.Default.FlashWorldText("Miss", transform.position + Vector3.up, new Color(1, 0.5f, 0.5f));
                return;
            }

            if (!attackData.InstantKill && attackData.EvasionChance > 0.0f && Random.Range(0.0f, 1.0f) < attackData.EvasionChance)
            {
                UIOverlay.Default.FlashWorldText("Evaded", transform.position + Vector3.up, new Color(0, 1, 0));
                return;
            }

            // Life state and position are taken before damage, so a kill caused by this hit can be
            // detected and reported at the position the entity had before it died.
            var alive = IsAlive;
            var myPosition = transform.position;
            
            // Instant kill applies only to Unit targets: non-heroes get a change of -100000,
            // heroes a change of +200. Other entities hit by an instant kill take normal damage.
            if (attackData.InstantKill && this is Units.Unit)
            {
                UIOverlay.Default.FlashWorldText("Instant", transform.position + Vector3.up, new Color(1, 0, 0));
                ChangeHp(GetComponent<Heroic>() == null ? -100000 : 200);
            }
            else
            {
                // Worked example: Damage 20, Slashing against Leather gives a coefficient of 1.3,
                // so Damage becomes 26. Armor 5 gives a reduction of 7.5/32 = 0.234375, so damage
                // is -(26 - 6.09375) = -19.90625.
                var damageReduction = GetArmorReduction(Armor);
                
                // Demonic attacks ignore the armor value. They are also absent from
                // GetArmorCoefficient's table, so their coefficient is 1.
                if (attackData.AttackType == AttackType.Demonic)
                    damageReduction = 0.0f;

                // Overwrites attackData.Damage with the scaled value; the int cast truncates it
                // toward zero.
                attackData.Damage =  (int)(attackData.Damage * ArmorCoefficient(attackData));
                var damage = -(attackData.Damage - attackData.Damage * damageReduction);
                
                // Difficulty scaling applies only to targets owned by an active player. Continuing
                // the example on Hard, -19.90625 × 1.2 = -23.8875, which the int cast passes to
                // ChangeHp as -23.
                if (loyal.Player != null && loyal.Player.Active)
                {
                    switch(SettingsManager.Default.GameDifficulty)
                    {
                        case GameDifficulty.Easy:
                            damage *= 0.75f;
                            break;
                        case GameDifficulty.Normal:
                            break;
                        case GameDifficulty.Hard:
                            damage *= 1.2f;
                            break;
                        case GameDifficulty.Impossible:
                            damage *= 1.35f;
                            break;
                    }
                }
                
                ChangeHp((int) damage);
            }

            // The attacker is messaged for any kill this hit causes; the XP notification is posted
            // only when the two sides are hostile.
            if (alive && !IsAlive)
            {
                attackData.Attacker.SendMessage("EntityKilled", this, SendMessageOptions.DontRequireReceiver);
                if (loyal.IsHostile(attackerLoyalty))
                {
                    NotificationCenter.Default.PostNotification(EntityKilledNotification, this, new EntityKillParameters( XpValue, myPosition, attackerLoyalty));
                }
            }
        }
        
        /// <summary>
        /// True when the trait's bit is set in TraitMask.
        /// </summary>
        public bool HasTrait(EntityTrait trait)
        {
            return (TraitMask & (1 << (int) trait)) != 0;
        }

        protected float ArmorCoefficient(AttackData attackData)
        {
            return GetArmorCoefficient(ArmorType, attackData.AttackType);
        }

        /// <summary>
        /// Diminishing returns: armor 0 gives 0 and armor 11 gives 16.5/44 = 0.375. For
        /// non-negative armor the result stays below 0.75.
        /// </summary>
        public static float GetArmorReduction(SingleAttribute armor)
        {
            return 1.5f * armor.GetModifiedValue() / (2f * armor.GetModifiedValue() + 22f);
        }
        
        /// <summary>
        /// Multiplier for an attack type against an armor type. Any pair not listed, including
        /// every attack type outside these four, yields 1. Example: Piercing against Building gives
        /// 0.4, so 30 damage becomes 12.
        /// </summary>
        public static float GetArmorCoefficient(ArmorType armorType, AttackType attackType)
        {
            switch (attackType)
            {
                case AttackType.Slashing:
                    switch (armorType)
                    {
                        case ArmorType.Building:
                            return 0.7f;
                        case ArmorType.Leather:
                            return 1.3f;
                        case ArmorType.Plated:
                            return 0.8f;
                        case ArmorType.Wooden:
                            return 1.2f;
                        case ArmorType.Cloth:
                            return 1.3f;
                    }

                    break;
                case AttackType.Piercing:
                    switch (armorType)
                    {
                        case ArmorType.Building:
                            return 0.4f;
                        case ArmorType.Leather:
                            return 0.8f;
                        case ArmorType.Plated:
                            return 1.2f;
                        case ArmorType.Wooden:
                            return 0.8f;
                        case ArmorType.Cloth:
                            return 1.0f;
                    }
                    break;
                case AttackType.Siege:
                    switch (armorType)
                    {
                        case ArmorType.Building:
                            return 1.2f;
                        case ArmorType.Leather:
                            return 1.0f;
                        case ArmorType.Plated:
                            return 0.8f;
                        case ArmorType.Wooden:
                            return 1.2f;
                        case ArmorType.Cloth:
                            return 1.2f;
                    }
                    break;
                case AttackType.Magic:
                    switch (armorType)
                    {
                        case ArmorType.Building:
                            return 0.6f;
                        case ArmorType.Leather:
                            return 1.0f;
                        case ArmorType.Plated:
                            return 1.2f;
                        case ArmorType.Wooden:
                            return 1.0f;
                        case ArmorType.Cloth:
                            return 0.7f;
                    }
                    break;
            }

            return 1f;
        }

        /// <summary>
        /// Hands the order computed by the base class to the Selectable component, if there is one,
        /// so both use the same value.
        /// </summary>
        public override int UpdateSortingOrder()
        {
            var sortingOrder = base.UpdateSortingOrder();
            
            var selectable = GetComponent<Components.Selectable>();
            if (selectable != null)
                selectable.SetSortingOrder(sortingOrder);

            return sortingOrder;
        }
    }
    /// <summary>
    /// Payload of EntityKilledNotification. Position keeps only x and y of the world position taken
    /// before the killing hit.
    /// </summary>
    public class EntityKillParameters
    {
        public readonly float XpValue;
        public readonly Vector2 Position;
        public readonly Loyal Attacker;

        public EntityKillParameters(float xpValue, Vector2 position, Loyal attacker)
        {
            XpValue = xpValue;
            Position = position;
            Attacker = attacker;
        }
    }
}
