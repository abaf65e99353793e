/*
 * Spawns units of a configured product at this spot on a timer. After an initial wait, each cycle
 * adds a random delay of up to _microDelayMiliseconds. A living, active caster either plays a cast
 * animation, with the spawn happening on its "Perform" trigger, or spawns at once. Without a
 * caster, spawning goes ahead only when _requiresCaster is false. A spawned unit is placed on the
 * map and can be sent on an attack-move to _destination. The delayed summon event fires after
 * _onSummonEventDelay. With _repeat on, cycles recur every _spawnPause seconds.
 */
using System.Collections;
using Abilities.Response;
using Animations;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Configuration.Product;
using Control;
using Entities.Components.Bars;
using Entities.Units;
using Maps;
using Placeables;
using UnityEngine;
using UnityEngine.Events;

namespace Objects
{
	public class UnitSpawner : Placeable
	{
		[SerializeField] private UnitFlowData _caster;
		[SerializeField] private string _animationName;
		[SerializeField] private UnitProduct _spawn;
		[SerializeField] private Player _player;
		[SerializeField] private Vector2 _destination;
		[SerializeField] private UnityEvent _onSumonEvent;
		[SerializeField] private float _onSummonEventDelay;
		[SerializeField] private bool _requiresCaster = true;
		/// <summary>
		/// These values are passed to WaitSeconds as seconds, so 300 means a five-minute wait.
		/// </summary>
		[SerializeField] private int _spawnInitialDelay = 300;
		[SerializeField] private int _spawnPause = 300;
		/// <summary>
		/// Converted to seconds below. Example: 500 gives a random extra delay between 0 and 0.5
		/// seconds.
		/// </summary>
		[SerializeField] private int _microDelayMiliseconds = 500;
		[SerializeField] private bool _repeat = true;

		protected override void Start()
		{
			base.Start();
			StartCoroutine(WaitSeconds(_spawnInitialDelay, SpawnNewUnit));
		}

		private void SpawnNewUnit()
		{
			StartCoroutine(WaitSeconds(Random.Range(0f, _microDelayMiliseconds / 1000f), () => {
				//Whoever is casting has to be alive and visible
				Unit unit = _caster != null ? _caster.GetUnit(false) : null;
				// The caster must exist, be alive and be Active. Otherwise a spawn happens only
				// when _requiresCaster is false.
				if (unit != null && unit.IsAlive && unit.Active) {
					if (!string.IsNullOrEmpty(_animationName)) {
						Animated animated = unit.GetComponent<Animated>();
						animated.SetDirectionTowards(transform.position);
						// The actual spawn is deferred to OnAnimationTrigger. The unit turns to
						// face the spawner first.
						animated.SetClip(_animationName, false, OnAnimationTrigger, 1.0f);
					} else {
						OnDoSpawn();
					}
				} else if(!_requiresCaster) {
					OnDoSpawn();
				}
			}));

			// The next cycle is scheduled right away, not after the jittered spawn. Each spawn
			// therefore lands _spawnPause plus its own random delay after the previous cycle
			// began.
			if (_repeat) {
				StartCoroutine(WaitSeconds(_spawnPause, SpawnNewUnit));
			}
		}

		private void OnAnimationTrigger(AnimationClipTrigger obj)
		{
			if (obj.Name == "Perform") {
				OnDoSpawn();
			}
		}

		private void OnDoSpawn()
		{
			Unit unit = _caster != null ? _caster.GetUnit(false) : null;
			// A serialized player takes precedence. Otherwise the caster's Loyal player is used.
			// With neither, nothing spawns.
			Player p = _player ? _player : unit != null ? unit.GetComponent<Loyal>().Player : null;
			if (_spawn != null && p) {
				Unit target = _spawn.Create(p);

				//Apply everything
				Map.Default.Place(target, transform.position, true);

				//Select as a user command so there's no extra boost
				if (target != null && _destination != Vector2.zero) {
					Commanded targetCommanded = target.GetComponent<Commanded>();
					BehaviorTask move = new BehaviorTask(targetCommanded.GetBehavior<AI.Behaviors.Attack.AttackMoveBehavior>(), new AI.ParameterBag { Position = _destination });
					SelectionTaskQueue.Default.Add(move, targetCommanded, true, false);
				}

				if (_onSumonEvent != null) {
					StartCoroutine(WaitSeconds(_onSummonEventDelay, TriggerEvent));
				}
			}
		}

		private void TriggerEvent()
		{
			_onSumonEvent.Invoke();
		}
		
		private IEnumerator WaitSeconds(float seconds, UnityAction action) {
			yield return new WaitForSeconds(seconds);
			action();
		}
		
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(transform.position, 0.2f);
		}
	}
}
