/*
 * Round-robins the bots found among all players at Start, giving one bot a realtime update every
 * 0.2/N seconds and one bot a managing update every 2/N seconds of fixed time. This way every bot
 * gets a turn about every 0.2 and 2 seconds. Disabled or inactive bots still use up their turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Exception = System.Exception;

namespace AI.Bot {
	public class BotExecutionQueue : MonoBehaviour {
		private float _managingUpdateCycle;
		private float _realtimeUpdateCycle;
		private float _realTime;
		private float _managingTime;

		public List<Bot> Bots = new List<Bot>();
		private Queue<Bot> RealtimeQueue = new Queue<Bot>();
		private Queue<Bot> ManagingQueue = new Queue<Bot>();
		private static BotExecutionQueue _default;

		public static BotExecutionQueue Default
		{
			get
			{
				if( _default == null ) {
					_default = FindObjectOfType<BotExecutionQueue>();
				}
				return _default;
			}
		}

		private void Start() {
			Bots.AddRange( Services.PlayerManager.Default.GetAllPlayers().Where( player => player.GetComponent<Bot>() != null ).Select( player => player.GetComponent<Bot>() ) );
			// With 4 bots the cycles are 0.5 s and 0.05 s. With none, float division yields
			// infinity, so neither branch fires.
			_managingUpdateCycle = 2f / Bots.Count;
			_realtimeUpdateCycle = 0.2f / Bots.Count;
			foreach( var bot in Bots ) {
				RealtimeQueue.Enqueue( bot );
				ManagingQueue.Enqueue( bot );
			}
		}

		private void FixedUpdate() {
			_realTime += Time.fixedDeltaTime;
			if( _realTime > _realtimeUpdateCycle ) {
				var bot = RealtimeQueue.Dequeue();
				try {
					if( bot.enabled && bot.Active ) {
						bot.RealtimeUpdate();
					}
					RealtimeQueue.Enqueue( bot );
				}
				catch( Exception ) {
					RealtimeQueue.Enqueue( bot );
				}

				_realTime = 0;
			}

			_managingTime += Time.fixedDeltaTime;
			if( _managingTime > _managingUpdateCycle ) {
				if( ManagingQueue.Count > 0 ) {
					var bot = ManagingQueue.Dequeue();
					try {
						if( bot.enabled && bot.Active ) {
							bot.ManagingUpdate();
						}
						ManagingQueue.Enqueue( bot );
					}
					catch( Exception e ) {
						ManagingQueue.Enqueue( bot );
						Debug.LogException( e );
					}
				}

				_managingTime = 0;
			}
		}
	}
}
