/*
 * Runs a countdown objective that completes once the overlay timer expires or, when
 * _orEnemiesDestroyed is set, once no enemy of the active player has an active Bot. FixedUpdate
 * adds elapsed time only while the objective is InProgress. OnStart starts the timer for the
 * remaining seconds, and its callback only sets _expired, which the next OnCheckCompletion turns
 * into completion. A second counter limits update notifications to one per _notifyUpdateInterval.
 */
using System;
using UI;
using UnityEngine;

namespace Level.Objectives
{
	public class TimedObjective : Level.Objectives.Objective
	{
		[SerializeField]
		private float _timeLimitInSeconds;

		[SerializeField]
		private float _notifyUpdateInterval;

		[SerializeField]
		private bool _hideBarAfterExpiration;

		[SerializeField]
		private bool _orEnemiesDestroyed = true;

		private float _totalElapsedTime;

		private float _notifyElapsedTime;

		private bool _expired;

		public float TotalElapsedTime => _totalElapsedTime;

		public void SetTotalElapsedTime(float totalElapsedTime)
		{
			_totalElapsedTime = totalElapsedTime;
		}

		protected override void OnStart()
		{
			_expired = false;
			_notifyElapsedTime = 0f;
			// Rounds the remaining seconds, so elapsed time set earlier through
			// SetTotalElapsedTime shortens the timer: a limit of 120 with 30.4 elapsed gives 90.
			UIOverlay.Default.StartTimer(Mathf.RoundToInt(_timeLimitInSeconds - _totalElapsedTime), TimerExpiredAction);
		}

		private void TimerExpiredAction()
		{
			_expired = true;
			if (_hideBarAfterExpiration)
			{
				UIOverlay.Default.EndTimer();
			}
		}

		protected override void OnCheckCompletion()
		{
			if (_expired)
			{
				CompleteObjective();
				return;
			}
			if (_orEnemiesDestroyed)
			{
				bool allDestroyed = true;
				foreach (Player enemyPlayer in Services.PlayerManager.Default.GetEnemiesOfActive())
				{
					// Enemies without a Bot component never block completion.
					if (enemyPlayer.GetComponent<AI.Bot.Bot>() != null && enemyPlayer.GetComponent<AI.Bot.Bot>().Active)
					{
						allDestroyed = false;
					}
				}
				if (allDestroyed)
				{
					CompleteObjective();
				}
			}
			if (_notifyUpdateInterval > 0f && _notifyElapsedTime >= _notifyUpdateInterval)
			{
				NotifyDelegateAboutUpdate();
				_notifyElapsedTime = 0f;
			}
		}

		private void FixedUpdate()
		{
			if (base.ObjectiveState == Level.Objectives.Objective.State.InProgress)
			{
				_totalElapsedTime += Time.fixedDeltaTime;
				_notifyElapsedTime += Time.fixedDeltaTime;
			}
		}

		public string GetRemainingTimeFomratted()
		{
			// Clamped at zero and rounded up: 125.2 s left gives 126, shown as 2:06.
			int totalRemainingSec = Mathf.CeilToInt(Math.Max(0f, _timeLimitInSeconds - _totalElapsedTime));
			return $"{totalRemainingSec / 60}:{totalRemainingSec % 60:00}";
		}
	}
}
