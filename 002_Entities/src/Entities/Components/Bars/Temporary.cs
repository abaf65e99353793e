/*
 * Lifetime bar that counts down a fixed time and then kills its entity by dealing 100000 damage
 * through ChangeHp. The fill shows the remaining fraction. The bar sits under the health bar and
 * takes its scale.
 */
using System;
using Entities.Elements;
using Modifiers;
using UnityEngine;

namespace Entities.Components.Bars
{
    public class Temporary : BarableBase
    {
        [SerializeField]
        private float _time;

        private float _timePassed;

        protected override string GameObjectName
        {
            get { return "HealthBar"; }
        }

        protected override float VerticalOffset => 0.09f;

        /// <summary>
        /// Remaining seconds; they go down each frame while the entity is alive.
        /// </summary>
        public float ReminingTime => _time - _timePassed;

        public static Temporary AddTo(Entity entity, float time, Sprite[] foregroundSprites, Sprite backgroundSprite)
        {
            var temporary = AddTo<Temporary, TimeBar>(entity, 0f, 0f, foregroundSprites, backgroundSprite);
            temporary._time = time;
            return temporary;
        }

        protected override Vector3 GetLocalPosition(float sizeCoeficient, float entityVerticalOffset)
        {
            var healthBar = GetComponent<Healthy>();
            if (healthBar != null)
            {
                return healthBar.GetBarPosition() - new Vector3(0, VerticalOffset, 0);
            }
            return Vector3.zero;
        }

        protected override Vector3 GetLocalScale(float sizeCoeficient)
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
            _timePassed = 0;
            UpdatePercentage();
        }

        private void Update()
        {
            if (!GetEntity().IsAlive)
                return;
            _timePassed += Time.deltaTime;
            // Once the time is up, the large hit is dealt each frame until the entity is no longer
            // alive.
            if (_timePassed >= _time)
            {
                GetEntity().ChangeHp(-100000);
            }
            else
            {
                UpdatePercentage();
            }
        }

        protected void OnValidate()
        {
            UpdatePercentage();
        }

        private void UpdatePercentage()
        {
            // Shows the remaining fraction: a time of 10 after 4 seconds gives 0.6. A time of zero
            // or less shows an empty bar instead of dividing by zero.
            SetPercentage(_time > 0 ? Math.Max(0, _time - _timePassed) / _time : 0);
        }
    }
}
