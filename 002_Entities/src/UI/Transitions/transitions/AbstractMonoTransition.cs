/*
 * Lets a transition be a MonoBehaviour set in the Inspector while acting as a
 * TransitionKitDelegate. Subclasses supply the shader, mesh, texture and screen-obscured
 * coroutine.
 */
using System.Collections;
using UnityEngine;

namespace UI.Transitions.transitions 
{
	public abstract class AbstractMonoTransition : MonoBehaviour, TransitionKitDelegate 
	{
		public abstract Shader shaderForTransition();
		public abstract Mesh meshForDisplay();
		public abstract Texture2D textureForDisplay();
		public abstract IEnumerator onScreenObscured(TransitionKit transitionKit);
	}
}
