/*
 * Loads scene index 1 in the background as soon as the object starts, and holds its activation
 * until the player releases Space.
 */
using Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Briefing
{
	public class Briefing : MonoBehaviour
	{
		private AsyncOperation asyncOp;

		public void Start()
		{
			ChangeScene(1);
		}

		public void Update()
		{
			// asyncOp is already set in Start, because StartCoroutine runs CallLoad up to its
			// first yield. Releasing Space allows the loaded scene to activate.
			if (InputManager.GetKeyUp(KeyCode.Space))
			{
				asyncOp.allowSceneActivation = true;
			}
		}

		public void ChangeScene(int loadLevel)
		{
			this.StartCoroutine(CallLoad(loadLevel));
		}

		private IEnumerator CallLoad(int loadLevel)
		{
			asyncOp = SceneManager.LoadSceneAsync(loadLevel);
			asyncOp.allowSceneActivation = false;
			yield return asyncOp;
		}
	}
}
