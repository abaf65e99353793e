/*
 * Defines an attack modifier asset and the modifier it produces. GetModifier creates an
 * AttackModifier, and Attach copies the chance, extra damage, follow-up modifier config and sound
 * onto it before the base class attaches the rest. On each attack the modifier rolls its chance.
 * On success it plays the sound on the attacker, raises damage, flashes the new total over a
 * living target and applies the follow-up modifier to that target. GetDescription builds matching
 * tooltip text.
 */
using Entities.Attributes;
using Entities.Components.Attack;
using UnityEngine;
using Entities.Components.Audio;
using UI;

namespace Modifiers
{
    [CreateAssetMenu(menuName="Modifier/AttackModifier")]
    public class AttackModifierConfig : UnitModifierConfig
    {
        public AudioClipTrigger AudioTrigger;
        
        [Range(0,1)]
        public float Probability;
        public AbsoluteRelativeFloat ExtraDamage;
        public ModifierConfig Modifier;

        public override Modifier GetModifier()
        {
            var modifier = new AttackModifier();
            Attach(modifier);
            return modifier;
        }

        protected override void Attach(Modifier modifier)
        {
            ((AttackModifier)modifier).Probability = Probability;
            ((AttackModifier)modifier).ExtraDamage = ExtraDamage;
            ((AttackModifier)modifier).ModifierConfig = Modifier;
            ((AttackModifier)modifier).AudioTrigger = AudioTrigger;
            // Called last so the base class sees an already filled AttackModifier.
            base.Attach(modifier);
        }

        public override string GetDescription()
        {
            var description = base.GetDescription();

            if (Mathf.Abs(Probability) > 0f) {
                // P0 prints a whole percent, so 0.25 becomes 25 percent, with culture-dependent
                // spacing.
                description += string.Format("{0:P0} chance to trigger\n", Probability);
            }

            if (Mathf.Abs(ExtraDamage.Absolute) > 0f) {
                description += string.Format("Inflicts {0} extra damage \n", ExtraDamage.Absolute);
            }

            if (Mathf.Abs(ExtraDamage.Relative) > 0f) {
                description += string.Format("Inflicts {0:P0} extra damage \n", ExtraDamage.Relative);
            }

            if (Modifier != null) {
                description += "Causes: \n";
                description += Modifier.GetDescription();
            }

            // Strips leading and trailing line breaks, including the one after the last added line
            // and any left over from the base text.
            description = description.Trim(new [] { '\r', '\n' });

            return description;
        }
    }

    public class AttackModifier : UnitModifier
    {
        public float Probability;
        public AbsoluteRelativeFloat ExtraDamage;
        public ModifierConfig ModifierConfig;
        public AudioClipTrigger AudioTrigger;

        public override void ModifyAttack(AttackData attackData)
        {
            // Probability 0 never triggers, since Random.value is never below zero.
            if (Random.value < Probability) {
                var attacker = attackData.Attacker;
                if (AudioTrigger != null) {
                    attacker.SendMessage("AudioTrigger", AudioTrigger, SendMessageOptions.DontRequireReceiver);
                }

                // Relative extra is applied before absolute, each truncated toward zero. Damage 10
                // with Relative 0.25 and Absolute 3 gives 10 + 2 = 12, then 15.
                attackData.Damage += (int)(attackData.Damage * ExtraDamage.Relative);
                attackData.Damage += (int)ExtraDamage.Absolute;

                // The flash shows the whole damage, not just the extra. It appears only when an
                // extra part exceeds 0.01 in size and the target is alive.
                if ((Mathf.Abs(ExtraDamage.Relative) > 0.01 || Mathf.Abs(ExtraDamage.Absolute) > 0.01) && attackData.Target != null && attackData.Target.IsAlive) {
                    UIOverlay.Default.FlashWorldText(attackData.Damage + string.Empty, attackData.Target.transform.position + Vector3.up, new Color(1f,0,0));
                }
                
                // The follow-up modifier goes only to a living target that has a Modifiable
                // component.
                if (ModifierConfig != null && attackData.Target != null && attackData.Target.IsAlive) {
                    var modifiable = attackData.Target.GetComponent<Entities.Components.Modifiable>();
                    if (modifiable) {
                        modifiable.AddModifier(ModifierConfig);
                    }
                }
            }
        }

        public override void ModifyDefense(AttackData attackData)
        {
        }

        public override void Update()
        {
        }
    }
}
