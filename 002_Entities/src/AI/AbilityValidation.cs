/*
 * Carries the outcome of an ability request together with the ability, bag and owner it concerns.
 * Converting it to bool checks only that Error is None and ignores Valid. VisualResponse does
 * nothing when no ability is set.
 */
using Abilities;
using Assemblies.Common.Enums;
using Entities.Components;
using UnityEngine;

namespace AI
{
    public class AbilityValidation
    {
        /// <summary>
        /// One static instance is shared by every caller, so a change to its fields is seen by all
        /// of them.
        /// </summary>
        public static AbilityValidation AlwaysTrue = new AbilityValidation { Valid = true };

        public Error Error;
        public bool Break;
        public IAbility Ability;
        public AbilityPerform Perform;
        public ParameterBag Bag;
        public AbilityCollector Owner;

        public bool Valid { get; set; }

        public static implicit operator bool(AbilityValidation validation)
        {
            return validation.Error == Error.None;
        }

        public void VisualResponse()
        {
            if (Ability != null)
            {
                Ability.VisualResponse(Owner, Bag);
            }
        }
    }
}
