/*
 * Shows a minutes-and-seconds countdown and calls the supplied action when it runs out. EndTimer
 * stops the clock and hides it without calling the action.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UI.BottomPanel.UtilityBar
{
    public class UtilityBar : MonoBehaviour
    {
        [SerializeField] private GameObject _timeCell;
        [SerializeField] private Text _timeText;
        private float _expirationTimestamp;
        private UnityAction _timerExpiredAction;

        public void StartTimer(int timeLimitInSeconds, UnityAction timerExpiredAction)
        {
            // Expiry is an absolute Time.time stamp, so the clock follows scaled game time.
            _expirationTimestamp = Time.time + timeLimitInSeconds;
            _timerExpiredAction = timerExpiredAction;
            _timeCell.SetActive(true);
            StartCoroutine(ClockCorutine());
        }

        public void EndTimer()
        {
            StopAllCoroutines();
            _timeCell.SetActive(false);
        }

        private System.Collections.IEnumerator ClockCorutine()
        {
            // The text refreshes once a second, and the final pass shows 0:00 before the action
            // runs.
            while(Time.time < _expirationTimestamp)
            {
                _timeText.text = GetRemainingTimeFomratted();
                yield return new WaitForSeconds(1f);
            }
            _timeText.text = GetRemainingTimeFomratted();
            _timerExpiredAction();
        }

        private string GetRemainingTimeFomratted()
        {
            // Rounding up means 0.2 seconds left still shows 0:01, and 125 seconds shows 2:05.
            int secondsLeft = Mathf.CeilToInt(Math.Max(0f, _expirationTimestamp - Time.time));
            return $"{secondsLeft / 60}:{secondsLeft % 60:00}";
        }
    }
}
