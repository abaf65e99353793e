/*
 * Spawns a unit as a temporary apparition that speaks one line and then leaves. Create strips the
 * unit's ownership, health and energy bars and selection marker, places it on the map and attaches
 * Ghost. From Start, control passes through callbacks: fade in to half opacity over one second,
 * show a speech bubble for five seconds, fade out when the bubble ends, then remove the unit.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using Configuration.Product;
using Entities.Elements;
using Entities.Units;
using Inventory;
using Maps;
using UI;

namespace Entities.Components
{
    public class Ghost : EntityComponent
    {
        private const float GhostOpacity = 0.5f;
        private const float FadeDuration = 1.0f;
        private const float BubbleDisplayTime = 5f;

        private string _text;
        private AudioClip _audioClip;

        public static Ghost Create(UnitProduct unitProduct, string text, AudioClip audioClip, Vector2 position)
        {
            Unit unit = unitProduct.Create(null);
            Loyal loyal = unit.GetComponent<Loyal>();

            if(loyal != null)
            {
                Destroy(loyal);
            }

            // Each bar is hidden before its component is destroyed, because in Unity Destroy only
            // takes effect at the end of the frame.
            Bars.Healthy healthy = unit.GetComponent<Bars.Healthy>();
            if(healthy != null)
            {
                healthy.HideBar();
                Destroy(healthy);
            }

            Bars.Energized energized = unit.GetComponent<Bars.Energized>();
            if (energized != null)
            {
                energized.HideBar();
                Destroy(energized);
            }

            Select select = unit.GetComponentInChildren<Select>();
            if(select != null)
                Destroy(select.gameObject);

            // The unit is placed through the map so that Delete can remove it the same way.
            Map.Default.Place(unit, position, true);

            Ghost ghost = unit.gameObject.AddComponent<Ghost>();

            ghost._text = text;
            ghost._audioClip = audioClip;

            return ghost;
        }

        public void Start()
        {
            // The ghost starts fully transparent on both the renderer and the Colored tint, so the
            // fade-in begins at 0. The white shift clears any army tint.
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

            if(spriteRenderer != null)
                spriteRenderer.color = new Color(1f, 1f, 1f, 0f);

            Colored colored = GetComponent<Colored>();

            if(colored != null)
            {
                colored.SetColorShift(Color.white);
                colored.SetAlpha(0f);
            }

            StartCoroutine(FadeToAlpha(GhostOpacity, FadeDuration, SpeakAndDissaper));
        }

        private void SpeakAndDissaper()
        {
            // Disappear is passed as the bubble's completion callback, which starts the fade-out.
            UIOverlay.Default.ShowUnitBubbleDialog(GetComponent<Unit>(), _text, _audioClip, false, BubbleDisplayTime, Disappear);
        }

        private void Disappear()
        {
            StartCoroutine(FadeToAlpha(0f, FadeDuration, Delete));
        }

        /// <summary>
        /// Units with a Placeable are removed through the map; anything else is simply destroyed.
        /// </summary>
        private void Delete()
        {
            Placeable placeable = GetComponent<Placeable>();

            if(placeable != null)
                Map.Default.Delete(placeable);
            else
                Destroy(gameObject);
        }

        /// <summary>
        /// Fades linearly from the current alpha: going from 0 to 0.5 over one second gives 0.25
        /// half a second in. RGB is forced to white on each frame, and the callback runs after the
        /// loop.
        /// </summary>
        private IEnumerator FadeToAlpha(float toAlpha, float seconds, UnityAction callback)
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

            if (spriteRenderer == null)
                yield break;

            Colored colored = GetComponent<Colored>();

            float fromAlpha = spriteRenderer.color.a;
            float amount = toAlpha - spriteRenderer.color.a;

            for (float i = 0; i < seconds; i += Time.deltaTime)
            {
                // Guards the division when seconds is zero.
                float ratio = seconds > 0 ? i / seconds : 1f;
                float alpha = fromAlpha + amount * ratio;

                spriteRenderer.color = new Color(1f, 1f, 1f, alpha);
                
                if(colored != null)
                    colored.SetAlpha(alpha);

                yield return null;
            }

            callback();
        }
    }
}
