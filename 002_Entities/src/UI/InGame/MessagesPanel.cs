/*
 * Shows flashed messages for about ten seconds. A message that arrives while text is shown is
 * appended and restarts the countdown, so the one running coroutine clears all the text together.
 */
namespace UI.InGame
{
using UnityEngine;
using UnityEngine.UI;

public class MessagesPanel : MonoBehaviour
{
	[SerializeField] Text _messageText;
	float _reminingDisplayTime;

    public void FlashMessage(string message)
    {
		if (_reminingDisplayTime > 0)
		{
			_reminingDisplayTime = 10;
			_messageText.text = _messageText.text + "\n \n" + message;
		}
		else
		{
			_messageText.text = message;
			_reminingDisplayTime = 10;
			StartCoroutine(WaitForMessageToDismiss());
		}
    }

	System.Collections.IEnumerator WaitForMessageToDismiss()
	{
		while (_reminingDisplayTime > 0)
		{
			_reminingDisplayTime -= 1;
			yield return new WaitForSeconds(1);
		}

		_messageText.text = null;
	}
}
}
