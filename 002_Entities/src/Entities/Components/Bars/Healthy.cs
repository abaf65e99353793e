/*
 * Hitpoint bar of an entity. ChangeHitpoints updates the Health attribute, calls listeners,
 * redraws the bar and sends HealthThresholdChanged when the ratio crosses 0.66, unless health has
 * reached zero. Update heals over time at the self-heal rate. Other bars read this one's position
 * and scale to line up under it.
 */
using System;
using Entities.Attributes;
using Entities.Buildings;
using Entities.Elements;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;

namespace Entities.Components.Bars
{
    public class Healthy : BarableBase
    {
        public delegate void HitpointsChnagedDelegate(int changeValue);

        private const float TriggerThresholdConstant = 0.66f;

        [SerializeField]
        private Health _health;

        [SerializeField]
        private SingleAttribute _selfhealPerMinute;

        public SingleAttribute SelfhealPerMinute
        {
            get { return _selfhealPerMinute; }
            set
            {
                this._selfhealPerMinute = value;
            }
        }

        private float _selfhealTimedelta;

        public HitpointsChnagedDelegate HitpointsChangedDelegates;

        protected override string GameObjectName { get { return "HealthBar"; } }
        /// <summary>
        /// Negative, so BarableBase places this bar 0.09 above the size-based height.
        /// </summary>
        protected override float VerticalOffset => -0.09f;

        public int MaxHitpoints => _health.GetModifiedMax();

        public int CurrentHitpoints => _health.Value;

        public int MissingHitpoints => _health.GetModifiedMax() - _health.Value;

        public Health HealthAttribute
        {
            get
            {
                return _health;
            }
        }

        /// <summary>
        /// regenRate is the self-heal per minute; zero leaves self-healing off.
        /// </summary>
        public static Healthy AddTo(Entity entity, Health health, float sizeCoeficient,
            float entityVerticalOffset, Sprite[] foregroundSprites, Sprite backgroundSprite, float regenRate = 0f)
        {
            var healthy = AddTo<Healthy, HealthBar>(entity, sizeCoeficient, entityVerticalOffset, foregroundSprites, backgroundSprite);
            healthy._health = health;
            healthy._selfhealTimedelta = 0f;
            healthy._selfhealPerMinute = new SingleAttribute(regenRate);
            return healthy;
        }

        private void OnDestroy()
        {
            Delegate.RemoveAll(HitpointsChangedDelegates, HitpointsChangedDelegates);
        }

        protected override void Start()
        {
            base.Start();

            SetPercentage(_health.Ratio);
        }

        public int GetCurrentPercentage()
        {
            return (int)(_health.Ratio * 100);
        }

        /// <summary>
        /// True below 66% of max, for example 60 of 100.
        /// </summary>
        public bool IsBelowThreshold()
        {
            return _health.Ratio < TriggerThresholdConstant;
        }

        /// <summary>
        /// Listeners receive the requested change. A ratio of about zero skips the threshold
        /// message, so a death does not also report crossing below 0.66.
        /// </summary>
        public void ChangeHitpoints(int value, bool absolute = false)
        {
            var before = _health.Ratio;

            _health.ChangeValue(value, absolute);
            
            if(HitpointsChangedDelegates != null)
                HitpointsChangedDelegates.Invoke(value);
        
            if(Math.Abs(before - _health.Ratio) > 0.0001)
                SetPercentage(_health.Ratio);
        
            var after = _health.Ratio;

            if (Math.Abs(after) < 0.0001)
                return;
            if (before >= TriggerThresholdConstant && after < TriggerThresholdConstant)
                TriggerThreshold(true);
            if (before < TriggerThresholdConstant && after >= TriggerThresholdConstant)
                TriggerThreshold(false);
        }

        private void TriggerThreshold(bool below)
        {
            gameObject.SendMessage("HealthThresholdChanged", below, SendMessageOptions.DontRequireReceiver);
        }

        private void Update()
        {
            if (!GetEntity().IsAlive)
                return;

            // No time builds up while health is full or the rate is not positive, so no backlog is
            // healed later.
            if(_selfhealPerMinute.GetModifiedValue() <= 0 || _health.IsMax)
                return;

            _selfhealTimedelta += Time.deltaTime;
            // At 6 per minute, 10 seconds give (int)(10/60*6) = 1 hitpoint; the timer then
            // restarts and the fraction is dropped.
            var regenBy = (int)((_selfhealTimedelta / 60f) * _selfhealPerMinute.GetModifiedValue());

            if (regenBy <= 0)
                return;
            ChangeHitpoints(regenBy);
            _selfhealTimedelta = 0f;
        }

        [UsedImplicitly]
        public void HealthModified()
        {
            SetPercentage(_health.Ratio);
        }

        [UsedImplicitly]
        public void LevelUp(LevelUpParameters parameters)
        {
            // Adds half of max hitpoints, not of missing ones: max 200 gives +100.
            ChangeHitpoints(MaxHitpoints / 2);
        }
        
        protected void OnValidate()
        {
            if (_health != null)
                SetPercentage(_health.Ratio);
        }
    }
}
