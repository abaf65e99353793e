/*
 * Validates a ParameterBag separately for performing an action and for activation.
 */
namespace AI
{
    public interface IBehaviorValidator {
        BehaviorValidation ValidateAction(ParameterBag parameterBag);
        BehaviorValidation ValidateActivation(ParameterBag parameterBag);
    }
}
