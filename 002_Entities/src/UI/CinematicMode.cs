/*
 * Hides the game UI while this component is enabled and restores it when disabled. Enabling hides
 * the overlay, stops music, turns health bars off if they were shown, and half a second later
 * disables the active player's notification manager. Disabling reverses each step; music returns
 * only if settings allow it, and health bars only if this component hid them.
 */
using Level.Notifications;
using Services;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using System;

namespace UI
{
    /// <summary>
    ///     Sets the whole game UI to be hidden. It is supposed to haper during cinematic gameplay.
    /// </summary>
    public class CinematicMode : MonoBehaviour
    {
        private bool _didDisableHealthBars;

        /// <summary>
        /// Returns the instance cached in Awake, or searches the scene when none is cached.
        /// </summary>
        public static CinematicMode Default => _default != null ? _default : _default = FindObjectOfType<CinematicMode>();
        private static CinematicMode _default;
        
        public void Awake(){ _default = this; }
        
        public void ToggleEnabled(){ enabled = !enabled; }

        private void OnEnable()
        {
            UIOverlay.Default.SetUserInterfaceHidden(true);
            MusicControl.Default.TurnOff();

            if(SettingsManager.Default.ShowHealthbars)
            {
                // The flag lets OnDisable restore only a setting this component changed. The
                // notification makes bars re-read the setting.
                _didDisableHealthBars = true;
                SettingsManager.Default.ShowHealthbars = false;
                NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification");
            }

            // The notification manager is switched off after 0.5 seconds rather than at once.
            StartCoroutine(ExecuteDelayed(DisableNotificationManager));
        }

        private void DisableNotificationManager()
        {
            SetNotificationManagerEnabled(false);
        }

        private void OnDisable()
        {
            UIOverlay.Default.SetUserInterfaceHidden(false);
            SetNotificationManagerEnabled(true);
            if (SettingsManager.Default.MusicEnabled) { MusicControl.Default.TurnOn(); }
            if(_didDisableHealthBars)
            {
                _didDisableHealthBars = false;
                SettingsManager.Default.ShowHealthbars = true;
                NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification");
            }
        }

        private void SetNotificationManagerEnabled(Boolean setEnabled)
        {
            // Nothing changes when there is no active player or it has no NotificationManager.
            Player activePlayer = PlayerManager.Default.GetActive();
            NotificationManager notificationManager = activePlayer != null
                ? activePlayer.GetComponent<NotificationManager>()
                : null;
            if (notificationManager != null) { notificationManager.enabled = setEnabled; }
        }

        private IEnumerator ExecuteDelayed(UnityEngine.Events.UnityAction action)
        {
            yield return new WaitForSeconds(0.5f);
            action();
        }
    }
}
