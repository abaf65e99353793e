/*
 * Switches an entity between the forms in Morphs: it attaches the current form on Start and plays
 * a cutout transition on Transform. Transform detaches the old form, attaches the new one, and
 * takes the first frame of the new form's clip for the current animation state as the transition
 * texture before starting PerformTransform. The coroutine raises the cutout on each physics step
 * and then calls Finish, which resets the visuals, applies the new form's rendered config, sends
 * Morphed and clears IsMorphing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Services;
using UnityEngine;

namespace Entities.Components
{
    public class Morphable : EntityComponent
    {     
        public List<Morph> Morphs = new List<Morph>();
        public string Form;
        public bool IsMorphing;

        public static Morphable AddTo(Entity entity)
        {
            return entity.gameObject.AddComponent<Morphable>();
        }

        public void Start()
        {
            _getForm(Form).Attach(GetEntity());
        }

        /// <summary>
        /// First throws when no morph has this form, so Form must match one of Morphs.
        /// </summary>
        private Morph _getForm(string form)
        {
            return Morphs.First(set => set.Form == form);
        }

        public void Transform(string form)
        {
            IsMorphing = true;
            _getForm(Form).Detach(GetEntity());
            Form = form;
            _getForm(Form).Attach(GetEntity());
            var messageTransform = GetEntity().RenderedCollectionConfig.GetConfigByName(form);
            var animated = GetComponent<Animated>();
            var clip = messageTransform.GetAnimationsCollection().GetClip(animated.GetState(), animated.GetClipGroup(), animated.GetDirection());
            GetComponent<Colored>().SetTransitionTexture(clip.Frames.First().Sprite.texture);
            StartCoroutine(PerformTransform(clip));
        }

        protected IEnumerator PerformTransform(Animations.AnimationClip clip)
        {
            NotificationCenter.Default.PostNotification("AbilityGroupManager.RefreshAbilitiesNotification");
            var time = 0f;
            Colored colored = GetComponent<Colored>();
            // The cutout reaches 1 at three quarters of the clip and keeps rising until 0.1
            // seconds past its end: a 1-second clip hits 1 at 0.75 and stops once time passes 1.1.
            while (time <= clip.Length + 0.1)
            {
                colored.SetCutout(time / (clip.Length * 0.75f));
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            Finish();
        }

        public void Finish()
        {
            GetComponent<Colored>().SetCutout(0);
            GetComponent<Colored>().SetTransitionTexture(null);
            GetComponent<Animated>().ResetClip();
            GetComponent<Animated>().SetRenderedConfig(GetEntity().RenderedCollectionConfig.GetConfigByName(Form));
            gameObject.SendMessage("Morphed", Form, SendMessageOptions.DontRequireReceiver);
            IsMorphing = false;
        }
    }
}
