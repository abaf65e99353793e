/*
 * Builds a ParameterBag, optionally from a node and raycast hits, then validates it.
 */
using Maps;
using UnityEngine;

namespace AI
{
    public interface IAbilityValidator
    {
        ParameterBag GetParameterBag();
        ParameterBag GetParameterBag(Node destinationNode, RaycastHit2D[] hits);
        AbilityValidation Validate(ParameterBag parameterBag);
    }
}
