/*
 * Wraps a validation outcome as an Error plus a ShouldBreak flag, and converts to true in boolean
 * tests only when Error is None.
 */
using Assemblies.Common.Enums;

namespace AI {
    public class BehaviorValidation {
    public bool ShouldBreak;
    public Error Error;

    public BehaviorValidation(Error error = Error.None, bool shouldBreak = false) {
      ShouldBreak = shouldBreak;
      Error = error;
    }
    
    public static implicit operator bool(BehaviorValidation validation) {
      return validation.Error == Error.None;
    }
  }
}
