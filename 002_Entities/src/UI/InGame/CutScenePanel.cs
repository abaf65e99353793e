/*
 * Shows one line of cut-scene dialog: the text, the speaker name, an optional tinted portrait and
 * an optional sound. HideCutSceneDialog turns the visuals off, while OnDisable and Clear empty the
 * texts and turn off the portrait. Awake gives the portrait its own copy of its material, so
 * tinting this panel does not change the shared material.
 */
namespace UI.InGame
{
using Configuration;
using UnityEngine;
using UnityEngine.UI;

public class CutScenePanel : MonoBehaviour 
{

	[SerializeField] Image _frame;
	[SerializeField] Image _portrait;
    [SerializeField] Text _title;
    [SerializeField] Text _text;

	void Awake()
	{
		_portrait.material = new Material(_portrait.material);
	}

	void Start()
	{
		HideCutSceneDialog();
	}

    void OnDisable()
    {
		_text.text = string.Empty;
		_frame.enabled = false;
       	_portrait.enabled = false;
	   	_title.text = string.Empty;
    }
    
	public void ShowCutSceneDialog(string text, AudioClip audioClip, Icon speakerPortrait, Color color, string speakerName)
    {
		GetComponent<Image>().enabled = true;
		_text.enabled = true;
		_title.enabled = true;

		_text.text =  text;

		if (speakerPortrait != null)
		{
			_frame.enabled = true;
			_portrait.enabled = true;
			_portrait.sprite = speakerPortrait.Sprite;
			// Texture and colour are set on the copy made in Awake. With no portrait, the frame
			// and portrait keep whatever enabled state they had before.
			_portrait.material.SetTexture("_MainTexture", speakerPortrait.Sprite.texture);
			_portrait.material.SetColor("_Color", color);
		}
		_title.text = speakerName;
		if (audioClip != null) GlobalAudio.Default.PlayGenericAudio(audioClip);
    }

	public void HideCutSceneDialog()
    {
		GetComponent<Image>().enabled = false;
		_title.enabled = false;
		_text.enabled = false;
		_frame.enabled = false;
       	_portrait.enabled = false;
    }

	public void Clear()
	{
		OnDisable();
	}
}
}
