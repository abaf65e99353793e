/*
 * Casts spells for commanded units: the base cast can walk into range, play a cast animation,
 * spend mana, then place effects, effectors and modifiers and deal damage that scales with radius;
 * missile, summon and dismount variants reuse or replace these steps. Input becomes a ParameterBag
 * in PopulateParameterBag, passes the validation methods, and is copied into Target or Position by
 * ResolveParameterBag. OnStart then runs NextStep, which either casts in place or sets a
 * MoveCommand child; when that child ends successfully, NextStep runs again. Animation callbacks
 * call DoSpell and CastDone. The cast fields these callbacks share are reset in OnDeactivated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Animations;
using Assemblies.Common.Enums;
using Assets.Scripts.AI.Move;
using AI.Behaviors.Spells;
using AI.Commands;
using AI.Control;
using AI.Move;
using Configuration.Product;
using Effectors;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Attack.Configs;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using Effects;
using JetBrains.Annotations;
using Maps;
using Missiles;
using Modifiers;
using Placeables;
using Services;
using UnityEngine;
using Utils;
using Object = System.Object;

namespace AI.Behaviors.Spells
{
    /// <summary>
    /// A configurable cast with three stages: an optional approach, an animation whose "Perform"
    /// trigger applies the spell, and an optional channel phase that ends by timer, recast count or
    /// effector end.
    /// </summary>
    public class ACastBehavior : ABehavior
    {
        public bool Interruptable;
        public string Animation;
        /// <summary>
        /// Fraction of the damage lost at the very edge of Radius; with 0.5, a hit at distance
        /// Radius gets half damage (see CreateAttackData).
        /// </summary>
        public float RadiusDamageDegradation = 0.5f;
        public float Radius;
        public AoeIndicator AoeIndicatorPrefab;
        public float Range;
        public bool RequiresTarget;
        public AttackType AttackType = AttackType.Magic;
        public bool TurnTowards = true;
        /// <summary>
        /// Immediate casts skip target picking and movement, and they cast from the caster's own
        /// position.
        /// </summary>
        public bool Immediate;
        protected Entity Target;
        protected Vector2 Position;
        /// <summary>
        /// Passed to the move configs, so the unit approaches a point shifted from the target.
        /// </summary>
        public Vector2 PositionOffset = new Vector2(0,0);
        public ModifierConfig ModifierConfig;
        public EffectorConfig EffectorConfig;
        public int Damage;
        public bool Channeled;
        public bool ManaOnChannel;
        public bool RecastOnChannel;
        /// <summary>
        /// With Channeled also set, the channel ends when the placed effector deactivates.
        /// </summary>
        public bool EndWithEffector;
        /// <summary>
        /// Positive values end a running channel after this many seconds of accumulated
        /// ChannelingTime; zero or less means no time limit.
        /// </summary>
        public float EndAfterTime;

        public List<AudioClip> PerformAudioClips = new List<AudioClip>();

        private bool _casting;
        /// <summary>
        /// Time.time at the start of the last cast; DelayDeactivation uses it to clear _casting
        /// after 3 seconds.
        /// </summary>
        private float _castingTime;
        /// <summary>
        /// When positive, the cast deactivates on the call to OnDoSpell that follows this many
        /// completed spell applications.
        /// </summary>
        public int EndOnRecast;
        protected float ChannelingTime;
        protected bool Channeling;
        public TargetValidator TargetValidator;

        //Effects
        public EffectSetup EffectSetup;
        public EffectSetup CastEffectSetup;
        private Effector _effector;
        [CanBeNull] protected Effect CastEffect;
        /// <summary>
        /// Counts OnDoSpell applications in one activation; it is reset in OnDeactivated.
        /// </summary>
        private int _recastCount;
        [CanBeNull] protected Effect TargetEffect;
        protected AoeIndicator AoeIndicator;

        public ACastBehavior(Commanded commanded) : base(commanded)
        {
            Perform = AbilityPerform.Single;
        }

        public override int Priority
        {
            get { return 20; }
        }

        [CanBeNull]
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            if (Immediate)
            {
                return null;
            }

            if (!RequiresTarget)
            {
                return new ParameterBag(position);
            }

            for (int i = 0; i < hitCount; i++)
            {
                Loyal loyal = GetHitSelectableComponent<Loyal>(hits[i]);
                if (loyal == null)
                {
                    continue;
                }
                HideAble hideAble = loyal.GetComponent<HideAble>();
                if (hideAble != null && !hideAble.IsHidden(0))
                {
                    return new ParameterBag {TargetObject = loyal.GetEntity()};
                }
            }

            return null;
        }

        public override bool PreferToFinish()
        {
            return Channeling;
        }

        public override bool HasCooldown()
        {
            // Cooldowns of 0.1 seconds or less count as none. ManaCost uses the same threshold
            // elsewhere.
            return CooldownTime > 0.1f;
        }

        public override bool HasRequisites()
        {
            // A cost of 0.1 or less counts as free, so Energized is only looked up for real costs.
            return ManaCost <= 0.1f || GetComponent<Energized>().HasEnough(ManaCost);
        }

        public override void VisualResponse(ParameterBag parameterBag)
        {
            if (parameterBag != null && parameterBag.TargetObject != null)
            {
                parameterBag.TargetObject.GetComponent<Selectable>().Blink();
            }
        }

        /// <summary>
        /// Only one of Target or Position is filled, depending on RequiresTarget. Immediate then
        /// replaces Position with the caster's current position.
        /// </summary>
        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            if (RequiresTarget && parameterBag != null) {
                Target = parameterBag.TargetObject;
            } else if(parameterBag != null) {
                Position = parameterBag.Position;
            }

            if (Immediate)
            {
                Position = Commanded.transform.position;
            }
        }

        /// <summary>
        /// Checks run in order: cooldown first, then energy. Both return values of the final
        /// expression are the same.
        /// </summary>
        public override BehaviorValidation ValidateActivation(ParameterBag parameterBag)
        {
            if (!IsCooledDown())
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.Cooldown, false);
            }

            if (ManaCost > 0.1f && !GetComponent<Energized>().HasEnough(ManaCost))
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InsufficientEnergy, false);
            }

            return Immediate ? new BehaviorValidation(Assemblies.Common.Enums.Error.None, false) : new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            // Activation checks run before the target check, so a cooldown error is reported ahead
            // of an invalid target.
            BehaviorValidation validation = ValidateActivation(parameterBag);
            if (!validation)
            {
                return validation;
            }

            return ValidateTarget(parameterBag == null ? null : parameterBag.TargetObject);
        }

        /// <summary>
        /// Without RequiresTarget any target passes. Otherwise the target must exist and be active
        /// and alive. If a TargetValidator is set, it judges the target against the caster's player
        /// and AttackType, and a caster with no Loyal component fails.
        /// </summary>
        protected virtual BehaviorValidation ValidateTarget(Entity target)
        {
            if (!RequiresTarget)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
            }

            if (target == null || !target.Active || !target.IsAlive)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget, false);
            }

            if (TargetValidator == null)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
            }

            Loyal loyal = GetComponent<Loyal>();
            if (loyal == null)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget, false);
            }
            if (TargetValidator != null && !TargetValidator.ValidateTarget(loyal.Player, target, AttackType))
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget, false);
            }

            return new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
        }

        /// <summary>
        /// A hook that DoSpell calls just before mana is spent; subclasses return false to cancel
        /// the cast.
        /// </summary>
        protected virtual bool ValidateBeforeCast()
        {
            return true;
        }

        public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            if (parameterBag == null)
            {
                return false;
            }
            if (RequiresTarget && Target == parameterBag.TargetObject)
            {
                return true;
            }

            return !RequiresTarget && Vector2.Distance(Position, parameterBag.Position) < 0.2f;
        }

        public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            // The indicator is taken from the pool on the first cursor update and then kept across
            // updates until it is released.
            if (AoeIndicator == null && AoeIndicatorPrefab != null)
            {
                AoeIndicator = AoeIndicatorPool.Default.GetIndicator(AoeIndicatorPrefab, Radius);
                AoeIndicator.Activate();
            }

            if (AoeIndicator == null)
            {
                return base.UpdateCursor(cursorControl, bag);
            }

            Vector2 position = GetAoEIndicatorPosition(bag);
            // A zero position means there is no bag, so the indicator goes back and the normal
            // cursor handling is used.
            if (position != Vector2.zero)
            {
                AoeIndicator.UpdatePosition(position);
                UpdateCursorOnAoE(cursorControl);
                return true;
            }

            AoeIndicator.Deactivate();
            AoeIndicator = null;
            return base.UpdateCursor(cursorControl, bag);
        }

        protected virtual Vector2 GetAoEIndicatorPosition(ParameterBag bag)
        {
            return bag == null ? Vector2.zero : bag.Position;
        }

        protected virtual void UpdateCursorOnAoE(CursorControl cursorControl)
        {
            cursorControl.SetState(CursorState.Hidden, ActionState.Hidden);
        }

        /// <summary>
        /// Each call applies the spell once: it places the effector, releases the AoE indicator,
        /// plays the cast effect, then resolves entities and damage at the current target position.
        /// Example with EndOnRecast 2: the first two calls apply the spell and raise _recastCount
        /// to 2, and the third call ends the cast instead.
        /// </summary>
        protected virtual void OnDoSpell()
        {
            if (EndOnRecast > 0 && EndOnRecast <= _recastCount)
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            _recastCount++;

            if (EffectorConfig)
            {
                _effector = EffectorPool.Default.GetEffector(EffectorConfig);
                _effector.Place(GetComponent<Loyal>().Player, Position);
                // The deactivation callback is only attached for channeled casts, so a
                // non-channeled cast is not ended by its effector.
                if (EndWithEffector && Channeled)
                {
                    _effector.DeactivatedDelegates += EffectorDeactivated;
                }
            }

            if (AoeIndicator != null)
            {
                AoeIndicator.Deactivate();
                AoeIndicator = null;
            }

            OnDoCastSpellEffect();
            DoDamage(GetTargetPosition(), GetAffectedEntities(GetTargetPosition(), Target));
        }

        [CanBeNull]
        protected Effect GetEffect(EffectSetup effectSetup)
        {
            EffectInput input = new EffectInput(effectSetup)
            {
                SourceEntity = Commanded.gameObject
            };

            if (RequiresTarget)
            {
                if (Target == null)
                {
                    return null;
                }
                input.TargetEntity = Target.gameObject;
            }

            input.TargetPosition = GetTargetPosition();
            if (input.TargetPosition.magnitude < 0.01f)
            {
                return null;
            }

            return EffectPool.Default.GetEffect(input);
        }

        [CanBeNull]
        protected Effect GetEffect(EffectSetup effectSetup, Vector2 remotePosition)
        {
            EffectInput input = new EffectInput(effectSetup)
            {
                SourceEntity = Commanded.gameObject,
                TargetPosition = remotePosition
            };

            return EffectPool.Default.GetEffect(input);
        }

        protected virtual void OnDoCastSpellEffect()
        {
            if (CastEffectSetup != null)
            {
                CastEffect = GetEffect(CastEffectSetup);
            }
            if (CastEffect == null)
            {
                return;
            }
            // An attractor on the cast effect is pointed at the target's transform when there is
            // one, so the particles follow a moving target. Otherwise it is given a fixed point.
            ParticleAttractor particleAttractor = CastEffect.GetComponent<ParticleAttractor>();
            if (particleAttractor != null)
            {
                if (Target != null)
                {
                    particleAttractor.TargetTransform = Target.transform;
                }
                else
                {
                    particleAttractor.TargetPostion = GetTargetPosition();
                }
            }
            if (CastEffect == null)
            {
                return;
            }
            CastEffect.Play();
        }

        protected Vector3 GetDirection(Vector3 toPosition)
        {
            return (toPosition - Commanded.transform.position).normalized;
        }

        protected virtual void OnDoTargetSpellEffect(Vector2 target)
        {
            if (EffectSetup != null && EffectSetup.Config != null)
            {
                TargetEffect = GetEffect(EffectSetup, target);
            }
            if (TargetEffect == null)
            {
                return;
            }
            // For target effects the attractor points back to the caster.
            ParticleAttractor particleAttractor = TargetEffect.GetComponent<ParticleAttractor>();
            if (particleAttractor != null)
            {
                particleAttractor.TargetTransform = Commanded.transform;
            }
            ScaleTargetEffect();
            TargetEffect.Play();
        }

        /// <summary>
        /// Only radii above 1 rescale the effect; for example, Radius 3 gives a scale of (3, 3, 1),
        /// and smaller areas keep the effect's own size.
        /// </summary>
        protected virtual void ScaleTargetEffect()
        {
            if (Radius > 1 && TargetEffect != null)
            {
                TargetEffect.Scale(new Vector3(Radius, Radius, 1));
            }
        }

        protected virtual void EffectorDeactivated()
        {
            Deactivate(DeactivationReason.Success);
        }

        /// <summary>
        /// Effects are returned to the pool before the Channeled check, so non-channeled casts also
        /// release them. Target effects that return themselves are left alone. The animation reset,
        /// the timer reset and the effector return happen only for channeled casts.
        /// </summary>
        protected virtual void OnChannelingStop()
        {
            if (CastEffect != null)
            {
                EffectPool.Default.ReturnEffect(CastEffect);
                CastEffect = null;
            }
            if (TargetEffect != null && !TargetEffect.Autoreturns)
            {
                EffectPool.Default.ReturnEffect(TargetEffect);
                TargetEffect = null;
            }
            if (!Channeled)
            {
                return;
            }
            GetComponent<Animated>().ResetClip();
            ChannelingTime = 0;
            if (_effector != null)
            {
                _effector.Return();
            }
        }

        protected virtual float GetCastRange()
        {
            return Range;
        }

        protected override void OnStart()
        {
            NextStep();
        }

        /// <summary>
        /// The timer only advances after DoSpell has set Channeling. For example, with EndAfterTime
        /// 4 the cast ends on the first frame where more than 4 seconds have been added up.
        /// </summary>
        protected override void OnUpdate()
        {
            if (ToBeDeactivated() || !Channeling || EndAfterTime <= 0)
            {
                return;
            }

            ChannelingTime += Time.deltaTime;
            if (EndAfterTime < ChannelingTime)
            {
                Deactivate(DeactivationReason.Success);
            }
        }

        protected virtual void UseMana()
        {
            if (ManaCost <= 0.1f)
            {
                return;
            }

            GetComponent<Energized>().ChangeEnergy(-ManaCost);
        }

        /// <summary>
        /// Runs at start and again after each successful move. The target is checked every time, so
        /// a target that died during the approach ends the cast with Success rather than Fail. A
        /// running child stops re-entry while the move is in progress.
        /// </summary>
        private void NextStep()
        {
            if (ToBeDeactivated())
            {
                return;
            }

            if (!ValidateTarget(Target))
            {
                Deactivate(DeactivationReason.Success);
                return;
            }

            if (HasChild())
            {
                return;
            }

            if (Immediate)
            {
                CastSpell();
                return;
            }

            MoveConfig config = GetMoveConfig();
            // A zero area position usually means Position was never resolved, so it only logs a
            // warning and continues.
            if (config is AreaConfig && ((AreaConfig) config).Position == Vector2.zero)
            {
                Debug.LogWarningFormat("Invalid area move config: {0}", config);
            }
            if (config.IsInRange(GetComponent<Base>(), 0))
            {
                CastSpell();
                return;
            }

            SetChild(new MoveCommand(this, config));
        }

        /// <summary>
        /// Targeted casts follow the target's Base; others move toward a fixed point. Both use
        /// GetCastRange and PositionOffset. Target must be set when RequiresTarget is true.
        /// </summary>
        protected virtual MoveConfig GetMoveConfig()
        {
            if (RequiresTarget)
            {
                return new ObjectConfig(Target.GetComponent<Base>(), PositionOffset, GetCastRange());
            }
            return new AreaConfig(GetTargetPosition(), PositionOffset, GetCastRange());
        }

        protected virtual Vector2 GetTargetPosition()
        {
            if (RequiresTarget && Target != null)
            {
                return Target.transform.position;
            }
            return Position;
        }

        /// <summary>
        /// The cooldown restarts when casting starts, so a cast that fails later in DoSpell still
        /// uses it up.
        /// </summary>
        private void CastSpell()
        {
            _casting = true;
            _castingTime = Time.time;
            Debug.Log("Casting " + _casting);

            ResetCooldown();

            OnStartCasting();

            Animated animated = GetComponent<Animated>();
            if (!Immediate && animated != null && TurnTowards)
            {
                animated.SetDirectionTowards(GetTargetPosition());
            }

            // When the clip exists, the animation drives the cast: its triggers go to DoSpell and
            // its end calls CastDone. Without a usable clip, the spell is applied and finished at
            // once.
            if (animated != null && Animation != null && animated.GetClip(Animation, true) != null)
            {
                animated.SetClip(Animation, IsChanneled(), DoSpell, CastDone);
            }
            else
            {
                DoSpell();
                CastDone();
            }
        }

        protected virtual void OnStartCasting()
        {
        }

        /// <summary>
        /// Finishing the animation always ends the behaviour with Success. A channeled cast that
        /// should outlast its clip depends on IsChanneled being passed to SetClip.
        /// </summary>
        protected void CastDone()
        {
            _casting = false;
            Deactivate(DeactivationReason.Success);
        }

        private void DoSpell(AnimationClipTrigger trigger)
        {
            // Only the trigger named "Perform" applies the spell; other trigger names are ignored.
            if (trigger.Name == "Perform")
            {
                if (PerformAudioClips.Count > 0)
                {
                    UnitAudible unitAudible = Commanded.GetComponent<UnitAudible>();
                    if (unitAudible != null)
                    {
                        // Random.Range with integers excludes the upper bound, so the index is
                        // always a valid list position.
                        AudioClip performAudioClip = PerformAudioClips[Random.Range(0, PerformAudioClips.Count)];
                        unitAudible.PlaySfx(performAudioClip);
                    }
                }
                DoSpell();
            }
        }

        /// <summary>
        /// The first application, and every application of a non-channeled cast, checks requisites,
        /// spends mana and calls OnDoSpell. Once Channeling is set on a channeled cast, later
        /// triggers spend mana only with ManaOnChannel and reapply only with RecastOnChannel or
        /// EndOnRecast. Each failure path clears _casting, because a failed cast does not reach
        /// CastDone.
        /// </summary>
        private void DoSpell()
        {
            if (!Channeled || !Channeling || ManaOnChannel)
            {
                if (!HasRequisites())
                {
                    Deactivate(DeactivationReason.Fail);
                    _casting = false;
                    return;
                }
            }
            if (!ValidateTarget(Target))
            {
                Deactivate(DeactivationReason.Fail);
                _casting = false;
                return;
            }
            if (!ValidateBeforeCast())
            {
                Deactivate(DeactivationReason.Fail);
                _casting = false;
                return;
            }
            if (!Channeled || !Channeling || ManaOnChannel)
            {
                UseMana();
            }
            if (!Channeled || !Channeling || RecastOnChannel || EndOnRecast > 0)
            {
                OnDoSpell();
            }
            // Set after the first application, so every later trigger in a channeled cast counts
            // as a channel tick.
            Channeling = true;
        }

        protected virtual bool IsChanneled()
        {
            return Channeled;
        }

        /// <summary>
        /// The target effect plays once at the impact point; then each entity receives the
        /// modifier. The Attacked message is sent only when Damage is at least 1, and receivers
        /// without a handler are skipped.
        /// </summary>
        protected virtual void DoDamage(Vector2 position, List<Entity> affectedEntities)
        {
            OnDoTargetSpellEffect(position);

            foreach (Entity e in affectedEntities)
            {
                if (ModifierConfig != null && e.GetComponent<Modifiable>() != null)
                {
                    e.GetComponent<Modifiable>().AddModifier(ModifierConfig);
                }
                if (Damage < 1)
                {
                    continue;
                }
                e.SendMessage("Attacked", CreateAttackData(position, e), SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// The Target field carries the cast's own Target, while the distance falloff uses the
        /// entity being hit. A Radius below 0.1 means full damage.
        /// </summary>
        protected virtual AttackData CreateAttackData(Vector2 position, Entity target)
        {
            AttackData data = new AttackData
            {
                Target = Target,
                Attacker = GetComponent<Entity>(),
                AttackType = AttackType,
                Damage = Damage
            };

            if (Radius < 0.1f)
            {
                return data;
            }
            float distance = Vector2.Distance(position, target.transform.position);
            // Example: Damage 100, Radius 4, degradation 0.5 and a hit 2 units away give 1 -
            // 2/4*0.5 = 0.75, which rounds to 75.
            float multiply = 1 - distance / Radius * RadiusDamageDegradation;
            // The floor of zero matters for colliders that overlap the circle from beyond Radius,
            // since large distances would make the multiplier negative. Math.Round rounds halves
            // to the nearest even number.
            data.Damage = (int)System.Math.Max(0,System.Math.Round(data.Damage * multiply));
            return data;
        }

        protected virtual List<Entity> GetAffectedEntities(Vector2 impactPosition, [CanBeNull] Entity target = null)
        {
            List<Entity> affectedEntities = new List<Entity>();
            if (Radius > 0)
            {
                // Collects alive and active entities whose colliders overlap the circle on the
                // selectable mask. An explicit target is then added once even if it lies outside
                // the radius.
                IEnumerable<Entity> entities = Physics2D.OverlapCircleAll(impactPosition, Radius, Mask.Selectable.GetMask()).Select(GetHitSelectableComponent<Entity>);
                affectedEntities.AddRange(entities.Where(e => e != null && e.IsAlive && e.Active));
            }
            if (target != null && !affectedEntities.Contains(target))
            {
                affectedEntities.Add(target);
            }
            // Immediate, untargeted, zero-radius casts affect only the caster, and the
            // TargetValidator is not applied in that case.
            if (target == null && Radius <= 0 && !RequiresTarget && Immediate) {
                affectedEntities.Add(Commanded.GetEntity());
                return affectedEntities;
            }
            return TargetValidator != null ? TargetValidator.ValidateTargets(GetComponent<Loyal>().Player, affectedEntities, AttackType) : affectedEntities;
        }

        /// <summary>
        /// A successful move runs NextStep again to recheck range and target. Any other result ends
        /// the cast with the same reason.
        /// </summary>
        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            if (reason == DeactivationReason.Success)
            {
                NextStep();
                return;
            }

            _casting = false;
            Deactivate(reason);
        }

        /// <summary>
        /// _casting is cleared once 3 seconds have passed since the cast began, which limits the
        /// delay. An interruptable cast is delayed while it is casting, but not once it is
        /// channeling.
        /// </summary>
        public override bool DelayDeactivation()
        {
            if (_castingTime + 3 < Time.time)
            {
                _casting = false;
            }
            if (Interruptable && Channeling)
            {
                return false;
            }

            return Interruptable && _casting;
        }

        /// <summary>
        /// All per-cast state is cleared so that the pooled behaviour starts fresh on the next
        /// activation. AoeIndicator is released here; OnChannelingStop does not release it.
        /// </summary>
        protected override void OnDeactivated(DeactivationReason reason)
        {
            OnChannelingStop();
            Target = null;
            Position = Vector2.zero;
            _effector = null;
            Channeling = false;
            if (AoeIndicator != null)
            {
                AoeIndicator.Deactivate();
            }
            AoeIndicator = null;
            _recastCount = 0;
            _casting = false;
        }

        public override bool CanBeInterrupted()
        {
            return Interruptable;
        }
    }

    /// <summary>
    /// Fires a pooled missile instead of applying the spell at once; damage and modifiers land when
    /// the missile reports its impact.
    /// </summary>
    public class ACastMissileBehavior : ACastBehavior
    {
        public MissileConfig MissileConfig;

        public ACastMissileBehavior(Commanded commanded) : base(commanded)
        {
        }

        /// <summary>
        /// Always reports a cooldown, whatever CooldownTime is.
        /// </summary>
        public override bool HasCooldown()
        {
            return true;
        }

        /// <summary>
        /// Returns a point one unit from the caster toward the target. If the target is at the
        /// caster's position, the zero direction places the missile at the caster.
        /// </summary>
        protected virtual Vector2 SpawnMissileAt()
        {
            return (Vector2)Commanded.transform.position + (GetTargetPosition() - (Vector2)Commanded.transform.position).normalized;
        }

        /// <summary>
        /// Replaces the base OnDoSpell entirely, so effectors, the recast count and indicator
        /// release are not handled here. Firing prefers a Target entity over a non-zero Position.
        /// </summary>
        protected override void OnDoSpell()
        {
            Missile missile = MissilePool.Default.GetMissile(MissileConfig);
            missile.transform.position = SpawnMissileAt();
            if (Target != null)
            {
                missile.FireOn(GetComponent<Loyal>().Player, Target, AttackType, MissileImpact, false);
            }
            else if (Position != Vector2.zero)
            {
                missile.FireOn(GetComponent<Loyal>().Player, Position, AttackType, MissileImpact, false);
            }

            OnDoCastSpellEffect();
        }

        [UsedImplicitly]
        protected void MissileImpact(MissileImpact impact)
        {
            // Entities are gathered around the point where the missile landed, with the missile's
            // hit target added explicitly.
            DoDamage(impact.Position, GetAffectedEntities(impact.Position, impact.Target));
        }

        public override void VisualResponse(ParameterBag parameterBag)
        {
        }
    }

    /// <summary>
    /// Summons units from SummonProducts, optionally by claiming a corpse near the chosen point,
    /// and limits how many summons of these products exist at once.
    /// </summary>
    public class ACastSummonBehavior : ACastBehavior
    {
        public List<Product> SummonProducts;
        public int MaximumSummons;
        public bool RequiresCorpse;
        public Corpse Corpse;
        public int SummonExpirationTime;

        public ACastSummonBehavior(Commanded commanded) : base(commanded)
        {
        }

        /// <summary>
        /// Searches the corpse layer within Radius of the point and returns the nearest corpse that
        /// is not claimed, or null.
        /// </summary>
        private Corpse GetClosestCorpse(Vector2 position)
        {
            Collider2D[] results;
            results = Physics2D.OverlapCircleAll(position, Radius, 1 << LayerMaskUtils.CorpseLayer());
            Collider2D nearest = results.OrderBy(x => Vector2.Distance(x.transform.position, position)).FirstOrDefault(c => c.GetComponent<Corpse>() != null && c.GetComponent<Corpse>().IsNotClaimed);
            return nearest != null ? nearest.GetComponent<Corpse>() : null;
        }

        /// <summary>
        /// Uses Range directly with no offset, so GetCastRange overrides do not apply here.
        /// </summary>
        protected override MoveConfig GetMoveConfig()
        {
            return new AreaConfig(GetTargetPosition(), Vector2.zero, Range);
        }

        protected override Vector2 GetTargetPosition()
        {
            // Corpse must be set whenever RequiresCorpse is true, because it is read without a
            // null check.
            if (RequiresCorpse)
            {
                return Corpse.transform.position;
            }
            return base.GetTargetPosition();
        }

        /// <summary>
        /// Order of choice: the corpse's spot, then for Immediate casts a free position next to the
        /// caster in its facing direction, and otherwise the chosen Position.
        /// </summary>
        private Vector2 GetSpawnPosition()
        {
            if (Corpse != null)
            {
                return Corpse.transform.position;
            }
            if (Immediate)
            {
                Animated animated = GetComponent<Animated>();
                Base @base = GetComponent<Base>();
                return @base.GetBestPosition(@base, 1, animated.GetVectorFromDirection());
            }
            return Position;
        }

        /// <summary>
        /// Ignores the raycast hits; the corpse is found by distance from the clicked position
        /// instead.
        /// </summary>
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            Corpse corpse = RequiresCorpse ? GetClosestCorpse(position) : null;
            return corpse == null ? new ParameterBag { Position = position } : new ParameterBag {Corpse = corpse, Position = position};
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
            Corpse = parameterBag.Corpse;
            Position = parameterBag.Position;
        }

        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            BehaviorValidation validation = base.ValidateAction(parameterBag);
            if (!validation)
            {
                return validation;
            }

            // A required corpse must exist, be active in the hierarchy and not be claimed yet.
            if (RequiresCorpse)
            {
                Corpse corpse = parameterBag == null ? null:parameterBag.Corpse;
                return corpse == null || !corpse.gameObject.activeInHierarchy || !corpse.IsNotClaimed ? new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget, false) : new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
            }

            return new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
        }

        /// <summary>
        /// Repeats the corpse checks right before mana is spent, since another caster may have
        /// claimed the corpse during the approach or the animation.
        /// </summary>
        protected override bool ValidateBeforeCast()
        {
            return !RequiresCorpse || (Corpse != null && Corpse.IsNotClaimed && Corpse.gameObject.activeInHierarchy);
        }

        protected override void OnDoSpell()
        {
            if (RequiresCorpse && Corpse != null)
            {
                Corpse.Claim();
            }
            // Makes room before summoning. Example: MaximumSummons 3 with 3 existing gives toKill
            // 0, so the first summon listed is destroyed and the new one brings the count back to
            // 3.
            if (MaximumSummons > 0)
            {
                int toKill = GetComponent<Summoner>().GetSummons(SummonProducts).Count() - MaximumSummons;
                if (toKill >= 0)
                {
                    GetComponent<Summoner>().DestroySummon(GetComponent<Summoner>().GetSummons(SummonProducts).First());
                }
            }
            OnDoTargetSpellEffect(Immediate ? GetSpawnPosition() : GetTargetPosition());
            // The coroutine runs on the commanded unit, so the summon still appears after this
            // behaviour deactivates.
            Commanded.StartCoroutine(SummonDelayed());
        }

        /// <summary>
        /// The spawn point is fixed before the 0.5 second wait. After the wait the unit is created
        /// for the caster's player, placed, registered with its expiration time, and the corpse
        /// goes back to its pool.
        /// </summary>
        private IEnumerator SummonDelayed()
        {
            Vector2 spawnPosition = GetSpawnPosition();
            yield return new WaitForSeconds(0.5f);
            Unit summon = (ChooseProduct() as UnitProduct).Create(GetComponent<Loyal>().Player);
            Map.Default.Place(summon, spawnPosition);
            GetComponent<Summoner>().AddSummon(summon, SummonExpirationTime);
            if (Corpse != null)
            {
                Corpse.ReturnToPool();
            }
        }

        /// <summary>
        /// Picks one product uniformly; the list must not be empty. The chosen product is treated
        /// as a UnitProduct.
        /// </summary>
        private Product ChooseProduct()
        {
            return SummonProducts[Random.Range(0, SummonProducts.Count)];
        }
    }

    /// <summary>
    /// Moves a mounted unit to the dismount position its Mount reports, then dismounts there.
    /// </summary>
    public class ADismountBehavior : AMountedBehavior
    {
        [UsedImplicitly]
        public ADismountBehavior(Commanded commanded) : base(commanded)
        {
            // Group perform, unlike the single perform of the casts above.
            Perform = AbilityPerform.Group;
        }

        [CanBeNull]
        protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return null;
        }

        public override bool HasCooldown()
        {
            return CooldownTime > 0.1f;
        }

        public override bool HasRequisites()
        {
            return true;
        }

        public override void ResolveParameterBag(ParameterBag parameterBag)
        {
        }

        /// <summary>
        /// Fails on cooldown. A dismount position of Vector2.zero is treated as no valid place and
        /// reported as InvalidLocation.
        /// </summary>
        public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            if (!IsCooledDown())
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.Cooldown, false);
            }

            return GetComponent<Mount>().PositionToDismount() == Vector2.zero ? new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidLocation, false) : new BehaviorValidation(Assemblies.Common.Enums.Error.None, false);
        }

        public override bool CanUse()
        {
            return Mount.IsMounted;
        }

        protected override void OnStart()
        {
            NextStep();
        }

        /// <summary>
        /// Same loop as the cast's NextStep: if the unit is out of range, a move child is set, and
        /// its success calls this again until the unit is in range.
        /// </summary>
        private void NextStep()
        {
            if (ToBeDeactivated())
            {
                return;
            }

            if (HasChild())
            {
                return;
            }

            MoveConfig config = GetMoveConfig();
            if (!config.IsInRange(GetComponent<Base>(), 0))
            {
                SetChild(new MoveCommand(this, config));
                return;
            }

            Dismount();
        }

        private void Dismount()
        {
            GetComponent<Mount>().DismountEntity();
            Deactivate(DeactivationReason.Success);
        }

        protected virtual MoveConfig GetMoveConfig()
        {
            // A range of 0 means the unit must reach the dismount point itself.
            return new AreaConfig(GetComponent<Mount>().PositionToDismount(), Vector2.zero, 0);
        }

        /// <summary>
        /// Only a successful move continues toward dismounting; a failed or cancelled move ends the
        /// behaviour with that reason.
        /// </summary>
        protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
        {
            if (reason == DeactivationReason.Success)
            {
                NextStep();
                return;
            }

            Deactivate(reason);
        }
    }
}
