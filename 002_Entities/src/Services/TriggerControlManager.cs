/*
 * Spreads the auto and micro trigger checks of the registered TriggerControls across frames.
 * Controls join and leave the shared list through the loyal-added and loyal-removed notifications
 * subscribed to in Awake. Update runs each of the two passes unless that pass's pause timestamp is
 * still ahead. A pass resumes from its own saved index, stops when the frame budget is spent or
 * when it decides to pause, and starts over at index 0 once it reaches the end of the list. Both
 * passes share the list and the stopwatch but keep separate indices and pause times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AI.Behaviors.Triggers;
using Entities.Components.Control;
using UnityEngine;

namespace Services
{
	/// <summary>
	/// A manager service that coordinates all trigger control components and ensures perfomance friendly trigger evaluation.
	/// It also makes sure, that the same target does not get claimed by multiple units at the same time.
	/// </summary>
	public class TriggerControlManager : MonoBehaviour
	{
	    /// <summary>
	    /// This budget applies to each pass per frame and is compared with the stopwatch reading in
	    /// milliseconds.
	    /// </summary>
	    [SerializeField]
        [Tooltip("Maximum frame time in miliseconds for unit pcoessing.")]
        private float _frameTime = 1f;

        /// <summary>
        /// Divided by the list count, this gives the per-entity share used by the pause check in
        /// ProcessAutoTriggers.
        /// </summary>
        [SerializeField]
        [Tooltip("0.5 = If processing all auto triggers took less then 0.5 seconds, take a break up to 0.5 seconds (0.5 - processing duration).")]
	    private float _processingAutoTriggersTimeCap = 0.75f;

	    /// <summary>
	    /// The position where the next auto pass resumes; 0 means a fresh run over the list.
	    /// </summary>
	    private int _lastAutoTriggersCheckIndex;
	    /// <summary>
	    /// Update skips the auto pass while Time.time is below this value.
	    /// </summary>
	    private float _pauseAutoTriggersProcessingUntilTimestamp;

        [SerializeField]
        [Tooltip("3 = If processing all micro triggers took less then 3 seconds, take a break up to 3 seconds (3 - processing duration).")]
        private float _processingMicroTriggersTimeCap = 2.5f;

        private int _lastMicroTriggersCheckIndex;
        private float _pauseMicroTriggersProcessingUntilTimestamp;

        private static TriggerControlManager _default;
	    public static TriggerControlManager Default
	    {
	        get
	        {
	            if (_default == null)
	            {
	                _default = FindObjectOfType<TriggerControlManager>();
	            }

	            return _default;
	        }
	    }

        //We need a non conflicting list with that order relation ship Player and subordinates. This is not the case with player as the key and entities as the values.
        private readonly List<TriggerControl> _registeredTriggerControls = new List<TriggerControl>();

        //needs to track time without Unity
        private readonly Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Converts stopwatch ticks to milliseconds; e.g. at a frequency of 10,000,000 ticks per
        /// second, one tick is 0.0001 ms.
        /// </summary>
        private readonly double _millisecondfrequency = 1000d / Stopwatch.Frequency;

	    public void Awake()
	    {
	        _default = this;

	        // Clears the target claims held by ABehaviorTrigger before any control is registered.
	        ABehaviorTrigger.ClearTriggerTargetClaims();

            NotificationCenter.Default.AddObserver(LoyalAdded, "Player.LoyalAddedNotification");
            NotificationCenter.Default.AddObserver(LoyalRemoved, "Player.LoyalRemovedNotification");
        }

	    private void OnDestroy()
	    {
            NotificationCenter.Default.RemoveObserver(LoyalAdded);
            NotificationCenter.Default.RemoveObserver(LoyalRemoved);
        }

        private void LoyalAdded(Notification notification)
        {
            // UserInfo must be a Loyal or the cast throws; objects without a TriggerControl, and
            // ones already in the list, are ignored, so each control appears only once.
            TriggerControl newTriggerControl = ((Entities.Components.Loyal) notification.UserInfo).GetComponent<TriggerControl>();
            if (newTriggerControl == null || _registeredTriggerControls.Contains(newTriggerControl)) return;

            _registeredTriggerControls.Add(newTriggerControl);
        }

        private void LoyalRemoved(Notification notification)
        {
            // Only a control that is currently registered is removed; objects without one are
            // ignored.
            TriggerControl removedTriggerControl = ((Entities.Components.Loyal) notification.UserInfo).GetComponent<TriggerControl>();
            if (removedTriggerControl == null || !_registeredTriggerControls.Contains(removedTriggerControl)) return;

            _registeredTriggerControls.Remove(removedTriggerControl);
        }

        /// <summary>
        /// Each pass runs only once Time.time has reached its own pause timestamp, so one pass can
        /// be paused while the other runs.
        /// </summary>
        private void Update()
        {
            if (Time.time >= _pauseAutoTriggersProcessingUntilTimestamp)
            {
                ProcessAutoTriggers();
            }

            if (Time.time >= _pauseMicroTriggersProcessingUntilTimestamp)
            {
                ProcessMicroTriggers();
            }
        }

        private void ProcessAutoTriggers()
        {
            // The per-entity share of the time cap; e.g. 0.75 over 30 controls gives 0.025. With
            // an empty list this is infinity, but the loop then doesn't run and the index resets
            // to 0.
            float maxFrameTimePerEntity = _processingAutoTriggersTimeCap / _registeredTriggerControls.Count;

            _stopwatch.Reset();
            _stopwatch.Start();

            while (_lastAutoTriggersCheckIndex < _registeredTriggerControls.Count)
            {
                TriggerControl triggerControl = _registeredTriggerControls[_lastAutoTriggersCheckIndex];
                // Destroyed controls compare equal to null in Unity, so they are removed in place
                // and the index is not advanced; the next entry slides into the same slot.
                if (triggerControl == null)
                {
                    _registeredTriggerControls.RemoveAt(_lastAutoTriggersCheckIndex);
                    continue;
                }

                if (triggerControl.IsEnabed)
                {
                    triggerControl.CheckAutoTriggers();
                }

                _lastAutoTriggersCheckIndex++;

                // Once the frame budget is spent, the pass stops and resumes from the saved index
                // in the next frame.
                if (_stopwatch.ElapsedTicks * _millisecondfrequency >= _frameTime)
                {
                    break;
                }

                // If entries remain and the stopwatch reading is below the per-entity share, the
                // pass pauses for the difference added to Time.time; e.g. a share of 0.025 and a
                // reading of 0.01 pause it until Time.time + 0.015.
                if (_lastAutoTriggersCheckIndex < _registeredTriggerControls.Count && _stopwatch.ElapsedTicks * _millisecondfrequency < maxFrameTimePerEntity)
                {
                    _pauseAutoTriggersProcessingUntilTimestamp = Time.time + (float)(maxFrameTimePerEntity - _stopwatch.ElapsedTicks * _millisecondfrequency);
                    break;
                }
            }

            _stopwatch.Stop();

            // Returning here keeps the index for the next run; reaching the end resets it so the
            // next run starts from the first control.
            if (_lastAutoTriggersCheckIndex < _registeredTriggerControls.Count) return;

            _lastAutoTriggersCheckIndex = 0;
        }

        private void ProcessMicroTriggers()
        {
            // Works like ProcessAutoTriggers but with the micro time cap and its own index and
            // pause timestamp; e.g. 2.5 over 50 controls gives 0.05 per control.
            float maxFrameTimePerEntity = _processingMicroTriggersTimeCap / _registeredTriggerControls.Count;

            _stopwatch.Reset();
            _stopwatch.Start();

            while (_lastMicroTriggersCheckIndex < _registeredTriggerControls.Count)
            {
                TriggerControl triggerControl = _registeredTriggerControls[_lastMicroTriggersCheckIndex];
                if (triggerControl == null)
                {
                    _registeredTriggerControls.RemoveAt(_lastMicroTriggersCheckIndex);
                    continue;
                }

                if (triggerControl.IsEnabed)
                {
                    triggerControl.CheckMicroTriggers();
                }

                _lastMicroTriggersCheckIndex++;

                if (_stopwatch.ElapsedTicks * _millisecondfrequency >= _frameTime)
                {
                    break;
                }

                if (_lastMicroTriggersCheckIndex < _registeredTriggerControls.Count && _stopwatch.ElapsedTicks * _millisecondfrequency < maxFrameTimePerEntity)
                {
                    _pauseMicroTriggersProcessingUntilTimestamp = Time.time + (float)(maxFrameTimePerEntity - _stopwatch.ElapsedTicks * _millisecondfrequency);
                    break;
                }
            }

            _stopwatch.Stop();

            if (_lastMicroTriggersCheckIndex < _registeredTriggerControls.Count) return;

            _lastMicroTriggersCheckIndex = 0;
        }
    }
}
