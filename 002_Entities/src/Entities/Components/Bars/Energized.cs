/*
 * Energy bar logic shared by the rage, focus and magic bars. ChangeEnergy updates the value, calls
 * the listeners, redraws the bar and sends MagicThresholdChanged when the ratio crosses 0.66.
 * Update, LevelUp and the replenish timer all go through it. Update replenishes or drains energy
 * over time at ReplenishPerMinute. The bar is placed just below the entity's health bar with the
 * same scale.
 */
using Entities.Buildings;
using Entities.Elements;
using System;
using Entities.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace Entities.Components.Bars
{
    public abstract class Energized : BarableBase
    {
        public delegate void MagicChangedDelegate(int changeValue);

        /// <summary>
        /// Ratio at which MagicThresholdChanged fires, in either direction.
        /// </summary>
        private const float TriggerThresholdConstant = 0.66f;

        [SerializeField] protected Energy Energy;

        [SerializeField]
        private SingleAttribute _replenishPerMinute;

        /// <summary>
        /// Created at zero on first access, so Update and Magical.AddTo never see a null attribute.
        /// </summary>
        public SingleAttribute ReplenishPerMinute
        {
            get
            {
                if(_replenishPerMinute == null)
                {
                    _replenishPerMinute = new SingleAttribute(0f);
                }
                return _replenishPerMinute;
            }
            set => this._replenishPerMinute = value;
        }

        private float _replenishTimeDelta;

        public MagicChangedDelegate MagicChangedDelegates;

        protected override string GameObjectName => "MagicBar";
        protected override float VerticalOffset => 0.09f;

        public int MaxEnergy => Energy.GetModifiedMax();

        public int CurrentEnergy => Energy.Value;

        public int MissingEnergy => Energy.GetModifiedMax() - Energy.Value;

        public Energy EnergyAttribute => Energy;

        /// <summary>
        /// Sits 0.09 below the Healthy bar; without a Healthy component both position and scale are
        /// zero.
        /// </summary>
        protected override Vector3 GetLocalPosition(float sizeCoefficient, float entityVerticalOffset)
        {
            var healthBar = GetComponent<Healthy>();
            if (healthBar != null)
            {
                return healthBar.GetBarPosition() - new Vector3(0, VerticalOffset, 0);
            }
            return Vector3.zero;
        }

        protected override Vector3 GetLocalScale(float sizeCoefficient)
        {
            var healthBar = GetComponent<Healthy>();
            if (healthBar != null)
            {
                return healthBar.GetBarScale();
            }
            return Vector3.zero;
        }

        protected override void Start()
        {
            base.Start();

            SetPercentage(Energy.Ratio);
        }

        private void OnDestroy()
        {
            Delegate.RemoveAll(MagicChangedDelegates, MagicChangedDelegates);
        }

        public int GetCurrentPercentage()
        {
            // Truncates toward zero: 33 of 50 gives 66.
            return (int)((CurrentEnergy / (float)MaxEnergy) * 100);
        }

        public bool HasEnough(int value)
        {
            return Energy.Value >= value;
        }

        /// <summary>
        /// Listeners receive the requested change, not the amount actually applied, and the bar is
        /// redrawn only when the ratio moved. Going from 0.7 to 0.6 sends true, going from 0.6 to
        /// 0.7 sends false, and staying on one side sends nothing.
        /// </summary>
        public void ChangeEnergy(int value, bool absolute = false)
        {
            var before = Energy.Ratio;

            Energy.ChangeValue(value, absolute);

            if (MagicChangedDelegates != null)
                MagicChangedDelegates.Invoke(value);

            if (Math.Abs(before - Energy.Ratio) > 0.0001)
                SetPercentage(Energy.Ratio);
            var after = Energy.Ratio;

            if (before >= TriggerThresholdConstant && after < TriggerThresholdConstant)
                TriggerThreshold(true);
            if (before < TriggerThresholdConstant && after >= TriggerThresholdConstant)
                TriggerThreshold(false);
        }

        private void TriggerThreshold(bool below)
        {
            gameObject.SendMessage("MagicThresholdChanged", below, SendMessageOptions.DontRequireReceiver);
        }

        [UsedImplicitly]
        public void EnergyModified()
        {
            SetPercentage(Energy.Ratio);
        }

        [UsedImplicitly]
        public void LevelUp(LevelUpParameters parameters)
        {
            // Restores half the missing energy, rounded down by integer division: max 100 and
            // current 40 gives +30.
            ChangeEnergy(MissingEnergy / 2);
        }
        
        protected void OnValidate()
        {
            if (Energy != null)
                SetPercentage(Energy.Ratio);
        }

        public void Update()
        {
            if (!GetEntity().IsAlive)
                return;
            // Rates whose size is under 0.1, judged on the unmodified value, do nothing. A
            // positive rate pauses at full energy, while a negative one keeps draining.
            if(Math.Abs(ReplenishPerMinute.GetUnmodifiedValue()) < 0.1f)
                return;

            if(Energy.IsMax && ReplenishPerMinute.GetUnmodifiedValue() > 0f)
                return;

            _replenishTimeDelta += Time.deltaTime;
            // Time builds up until at least one whole point is due. At 30 per minute, after 2
            // seconds (int)(2/60*30) = 1. The remainder is dropped when the timer resets.
            var energy = (int)((_replenishTimeDelta / 60f) * ReplenishPerMinute.GetModifiedValue());

            if (energy == 0)
                return;
            ChangeEnergy(energy);
            _replenishTimeDelta = 0f;
        }
    }

    public class Enraged : Energized
    {
        /// <summary>
        /// Size coefficients are zero because the overrides take position and scale from the health
        /// bar.
        /// </summary>
        public static Enraged AddTo(Entity entity, Energy energy, Sprite[] foregroundSprites,
            Sprite backgroundSprite)
        {
            var enraged = AddTo<Enraged, RageBar>(entity, 0f, 0f, foregroundSprites, backgroundSprite);
            enraged.Energy = energy;
            return enraged;
        }
    }
}
