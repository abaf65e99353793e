/*
 * Plays unit voice lines in response to selection and ability notifications, subscribing in Awake
 * and unsubscribing in OnDestroy. A selection plays a Select clip on one representative unit and
 * tells the previously voiced unit to reset its audio trigger. Performed abilities play Attack at
 * once. Other commands share a three-second cooldown that each selection change clears.
 */
using System.Linq;
using Abilities;
using Entities.Components.Audio;
using Services;
using UnityEngine;

namespace Control
{
  public class AudioManager : MonoBehaviour
  {
    private const float CommandAudioPauseInterval = 3f;

    private Entities.Components.Selectable _lastSelected;
    private float _lastCommandTimestamp;

    private void Awake()
    {
      NotificationCenter.Default.AddObserver(OnSelectedUpdateNotification, SelectionManager.SelectionChangedNotification);
      NotificationCenter.Default.AddObserver(OnAbilityPerformedNotification, AbilityGroupManager.AbilityPerformedNotification);
    }

    private void OnDestroy()
    {
      NotificationCenter.Default.RemoveObserver(OnSelectedUpdateNotification, SelectionManager.SelectionChangedNotification);
      NotificationCenter.Default.RemoveObserver(OnAbilityPerformedNotification, AbilityGroupManager.AbilityPerformedNotification);
    }

    private void OnSelectedUpdateNotification(Notification notification)
    {
      // Lets the first command after any selection change speak without waiting for the cooldown.
      _lastCommandTimestamp = 0f;
      var parameters = (SelectionManager.SelectionChangedParameters) notification.UserInfo;
      if (parameters.NoAudio || !parameters.CurrentSelection.HasControl)
      {
        if (_lastSelected != null)
        {
          _lastSelected.SendMessage("ResetAudioTrigger", SendMessageOptions.DontRequireReceiver);
        }
        _lastSelected = null;
        return;
      }
     
      SelectGroup selectGroup = parameters.CurrentSelection.GetSelectGroup();
      // The representative is the first unit of the active group, or of the whole selection when
      // there is no group.
      Entities.Components.Selectable selectable = selectGroup != null ? selectGroup.Get().FirstOrDefault() : parameters.CurrentSelection.GetSelected().FirstOrDefault();
      if (selectable == null || selectable.GetComponent<AAudible>() == null)
      {
        return;
      }
      // With one unit selected, reselecting the same unit keeps its trigger state; with several,
      // the previous unit is always reset, even if it is the same one.
      if (parameters.CurrentSelection.GetSelected().Count() == 1)
      {
        if (_lastSelected != selectable && _lastSelected != null)
          _lastSelected.SendMessage("ResetAudioTrigger", SendMessageOptions.DontRequireReceiver);
        _lastSelected = selectable;
      }
      else
      {
        if (_lastSelected != null)
        {
          _lastSelected.SendMessage("ResetAudioTrigger", SendMessageOptions.DontRequireReceiver);
        }
        _lastSelected = selectable;
      }
      
      selectable.SendMessage("AudioTrigger", new AudioClipTrigger { Group = "Voice", Name = "Select" }, SendMessageOptions.DontRequireReceiver);
    }

    private void OnAbilityPerformedNotification(Notification notification)
    {
      var parameters = notification.UserInfo as AbilityGroupManager.AbilityPerformedParameters;
      // If parameters is null, selectable stays null and the method returns before
      // parameters.Validation is read.
      Entities.Components.Selectable selectable = parameters != null && parameters.Selected.GetSelectGroup() != null ? parameters.Selected.GetSelectGroup().Get().FirstOrDefault() : null;
      if ((selectable == null) && parameters != null)
      {
        selectable = parameters.Selected.GetSelected().FirstOrDefault();
      }
      if (selectable == null)
      {
        return;
      }

      var clip = new AudioClipTrigger { Group = "Voice", Name = "Command" };
      if (parameters.Validation.Ability.VoiceResponse == VoiceResponse.Attack)
      {
        clip.Name = "Attack";
        selectable.SendMessage("AudioTrigger", clip, SendMessageOptions.DontRequireReceiver);
      }
      else if (_lastCommandTimestamp + CommandAudioPauseInterval < Time.time)
      {
        // Example: with the last command at 10.0s, a command at 12.5s is silent because 13.0 is
        // not below 12.5, while one at 13.1s plays and restarts the cooldown.
        _lastCommandTimestamp = Time.time;
        selectable.SendMessage("AudioTrigger", clip, SendMessageOptions.DontRequireReceiver);
      }
    }
  }
}
