using System.Collections;
using UnityEngine;

namespace UI.Transitions
{
    /// <summary>
    /// Delegated methods from TransitionKit, override to provide custom objects to show.
    /// </summary>
    public interface TransitionKitDelegate
    {
        /// <summary>
        /// Supplies the shader, mesh and texture for a transition; onScreenObscured runs while the
        /// screen is covered.
        /// </summary>
        Shader shaderForTransition();
        Mesh meshForDisplay();
        Texture2D textureForDisplay();
        IEnumerator onScreenObscured(TransitionKit transitionKit);
    }
}
