/*
 * Settings panel that copies SettingsManager values into its controls on enable and writes control
 * changes back. Some handlers also tell other systems: health bar visibility, game speed and
 * volume changes are posted through NotificationCenter, and music changes go to MusicControl.
 * Settings are saved to storage only when the panel is closed through OnClickClose.
 */
namespace UI.InGame
{
using System;
using System.Linq;
using Services;
using Assemblies.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class InGameSettingsMenu : MonoBehaviour
{
    public const string VolumeChangedNotification = "InGameSettingsMenu.VolumeChangedNotification";
    public const string GameSpeedChangedNotifiaction = "InGameSettingsMenu.GameSpeedChangedNotification";
    [SerializeField] Toggle _enableHealthBarsToggle;
    [SerializeField] Slider _scrollSpeedSlider;
    [SerializeField] Slider _viewSizeSlider;
    [SerializeField] Slider _gameSpeedSlider;
    [SerializeField] Toggle _enableMusicToggle;
    [SerializeField] Slider _musicVolumeSlider;
    [SerializeField] Slider _sfxVolumeSlider;
    [SerializeField] Slider _voiceVolumeSlider;
    [SerializeField] GameObject _gameDifficultyChoices;

    /// <summary>
    /// Stays false until OnEnable has assigned the control values. It keeps the handlers from
    /// writing back to SettingsManager while those assignments run, in case they raise change
    /// events.
    /// </summary>
    bool _changesEnabled;

    void OnEnable()
    {
        _enableHealthBarsToggle.isOn = SettingsManager.Default.ShowHealthbars;
        _scrollSpeedSlider.value = SettingsManager.Default.ScrollSpeed;
        _viewSizeSlider.value = SettingsManager.Default.ViewSize;
        _enableMusicToggle.isOn = SettingsManager.Default.MusicEnabled;
        _musicVolumeSlider.value = SettingsManager.Default.MusicVolume;
        _sfxVolumeSlider.value = SettingsManager.Default.SfxVolume;
        _voiceVolumeSlider.value = SettingsManager.Default.VoiceVolume;
        _gameSpeedSlider.value = SettingsManager.Default.GameSpeed;

        var choices = _gameDifficultyChoices.GetComponentsInChildren<Toggle>();
        for (var i = 0; i < choices.Length; i++)
        {
            // The difficulty enum value is used as the index of a child toggle, so the toggle
            // order under _gameDifficultyChoices must match the enum order. For example, value 1
            // turns on only the second toggle.
            choices[i].isOn = i == (int)SettingsManager.Default.GameDifficulty;
        }

        _changesEnabled = true;
    }

    [UsedImplicitly]
    public void OnChange()
    {
        if (!_changesEnabled) return;

        SettingsManager.Default.ShowHealthbars = _enableHealthBarsToggle.isOn;
        NotificationCenter.Default.PostNotification("BarableBase.RefreshBarVisibilityNotification", this, SettingsManager.Default.ShowHealthbars);
        SettingsManager.Default.MusicEnabled = _enableMusicToggle.isOn;
        if (SettingsManager.Default.MusicEnabled)
        {
            MusicControl.Default.TurnOn();
        }
        else
        {
            MusicControl.Default.TurnOff();
        }

        var choices = _gameDifficultyChoices.GetComponentsInChildren<Toggle>();
        // The index of the first toggle that is on becomes the difficulty. If none is on,
        // FirstOrDefault returns null and IndexOf gives -1, which is then cast to the enum.
        SettingsManager.Default.GameDifficulty = (GameDifficulty) Array.IndexOf(choices, choices.FirstOrDefault(choice => choice.isOn)); 
    }

    [UsedImplicitly]
    public void OnScrollSpeedChange()
    {
        if (!_changesEnabled) return;

        SettingsManager.Default.ScrollSpeed = _scrollSpeedSlider.value;
    }

    [UsedImplicitly]
    public void OnViewSizeChange()
    {
        if (!_changesEnabled) return;

        // View size is stored as an integer, so the slider value is truncated; for example, 7.8
        // becomes 7.
        SettingsManager.Default.ViewSize = (int) _viewSizeSlider.value;
    }

    [UsedImplicitly]
    public void OnGameSpeedChange()
    {
        if (!_changesEnabled) return;

        SettingsManager.Default.GameSpeed = _gameSpeedSlider.value;
        NotificationCenter.Default.PostNotification(GameSpeedChangedNotifiaction);
    }

    [UsedImplicitly]
    public void OnSfxOrVoiceVolumeChange()
    {
        if (!_changesEnabled) return;

        // One handler serves both sliders, so both values are written and a single notification is
        // posted for a change to either one.
        SettingsManager.Default.SfxVolume = _sfxVolumeSlider.value;
        SettingsManager.Default.VoiceVolume = _voiceVolumeSlider.value;
        NotificationCenter.Default.PostNotification(VolumeChangedNotification);
    }

    [UsedImplicitly]
    public void OnMusicVolumeChange()
    {
        if (!_changesEnabled) return;

        SettingsManager.Default.MusicVolume = _musicVolumeSlider.value;
        MusicControl.Default.UpdateVolume();
    }

    [UsedImplicitly]
    public void OnClickClose()
    {
        SettingsManager.Default.Save();
        UIOverlay.Default.ToggleInGameMenu();
    }
}
}
