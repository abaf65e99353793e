/*
 * Wraps a TargetValidator in an asset that can be created from the editor menu.
 */
using UnityEngine;

namespace Entities.Components.Attack
{
    [CreateAssetMenu(menuName = "Evaluator/Advanced")]
    public class TargetValidatorConfig : ScriptableObject
    {
        [HideInInspector][SerializeField]
        public TargetValidator TargetValidator;
    }
}
