/*
 * Shows or hides an entity's registered sprite renderers based on its Active flag and on fog of
 * war. Update compares the current state, meaning any non-null renderer is enabled, with the state
 * wanted from fog group 0. It toggles only on a change and then sends OnDidHideInFoW or
 * OnDidRevealFromFoW. IsHidden gives the equivalent answer for any fog group.
 */
using System.Collections.Generic;
using System.Linq;
using Fow;
using UnityEngine;

namespace Entities.Components
{
    public class HideAble : EntityComponent
    {
        [SerializeField] private FogOfWarUnit _fogOfWarUnit;

        /// <summary>
        /// This is the threshold passed to IsInFog; a value of 0 turns fog hiding off.
        /// </summary>
        [SerializeField, Range(0.0f,1.0f)] public float MinFogStrength = .49f;
        [SerializeField] private List<SpriteRenderer> _registeredRenderers = new List<SpriteRenderer>();

        public FogOfWarUnit FogOfWarUnit
        {
            get
            {
                return _fogOfWarUnit;
            }
        }

        public static HideAble AddTo(Entity entity)
        {
            HideAble hideAble = entity.gameObject.AddComponent<HideAble>();

            hideAble._fogOfWarUnit = entity.GetComponent<FogOfWarUnit>();

            return hideAble;
        }

        /// <summary>
        /// Duplicates are ignored, so each renderer is toggled only once.
        /// </summary>
        public void RegisterObject(SpriteRenderer spriteRenderer)
        {
            if (!_registeredRenderers.Contains(spriteRenderer))
                _registeredRenderers.Add(spriteRenderer);
        }

        public void UnregisterObject(SpriteRenderer spriteRenderer)
        {
            if (_registeredRenderers.Contains(spriteRenderer))
                _registeredRenderers.Remove(spriteRenderer);
        }

        /// <summary>
        /// Inactive entities are always hidden. Fog applies only when it is enabled and the
        /// viewer's group differs from the entity's own, so a group never loses sight of its own
        /// units.
        /// </summary>
        public bool IsHidden(int fogGroup)
        {
            if (!GetEntity().Active)
                return true;

            if (MinFogStrength > 0f && FogOfWar.Default != null && FogOfWar.Default.enabled && _fogOfWarUnit.FogGroup != fogGroup)
                return FogOfWar.Default.IsInFog(transform.position, MinFogStrength, fogGroup);

            return false;
        }

        private void Update()
        {
            bool isVisible = _registeredRenderers.Any(x => x != null && x.enabled);
            bool shouldBeVisible = GetEntity().Active;

            // An inactive entity is hidden on every frame, so the hide message repeats for as long
            // as it stays inactive.
            if (!shouldBeVisible)
            {
                HideInFog();

               return;
            }

            // The local view is fog group 0, so entities in group 0 stay visible while active.
            if (MinFogStrength > 0f && FogOfWar.Default != null && FogOfWar.Default.enabled && _fogOfWarUnit.FogGroup != 0)
                shouldBeVisible = !FogOfWar.Default.IsInFog(transform.position, MinFogStrength, 0);

            if (isVisible == shouldBeVisible)
                return;

            if (shouldBeVisible)
                RevealFromFog();
            else
                HideInFog();
        }

        private void HideInFog()
        {
            foreach (SpriteRenderer spriteRenderer in _registeredRenderers)
            {
                if(spriteRenderer != null)
                    spriteRenderer.enabled = false;
            }

            SendMessage("OnDidHideInFoW", SendMessageOptions.DontRequireReceiver);
        }

        private void RevealFromFog()
        {
            foreach (SpriteRenderer spriteRenderer in _registeredRenderers)
            {
                if (spriteRenderer != null)
                    spriteRenderer.enabled = true;
            }

            SendMessage("OnDidRevealFromFoW", SendMessageOptions.DontRequireReceiver);
        }
    }
}
