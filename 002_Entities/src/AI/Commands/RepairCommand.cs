/*
 * Repairs a target entity in one-second steps, each paying a resource cost from the worker's
 * player and then adding a fixed number of hitpoints. The per-step cost is worked out once in the
 * constructor from the target's full repair cost. OnUpdate ends the command with Fail when the
 * target is gone, dead, inactive, out of range or the player runs short, and with Success once no
 * hitpoints are missing.
 */
using AI.Behaviors;
using AI.Control;
using Animations;
using Economy;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Placeables;
using UnityEngine;
using AI.Move;
using Assemblies.Common.Enums;
using UnityEngine.Assertions.Must;

namespace AI.Commands
{
    public class RepairCommand : ACommand
    {
        private readonly Entity _targetEntity;
        private readonly Loyal _loyal;
        private readonly InGameResources _repairCost;
        private readonly float _repairStepDuration;
        private readonly int _hpPerInterval;

        private float _executionTime;

        public RepairCommand(ABehavior behavior, Entity targetObject) : base(behavior)
        {
            _targetEntity = targetObject;
            _loyal = RequireComponent<Loyal>();
            
            _repairStepDuration = 1f;
            _hpPerInterval = 13; // ~5 hp/sec at one repairing worker
            // The full repair cost is scaled to 13 hitpoints' share of MaxHitpoints, then halved
            // and rounded up: Wood 100 with MaxHitpoints 1000 gives 100/1000*13 = 1.3, halved
            // 0.65, so 1 wood per step; a zero cost stays 0.
            var woodCost = (float) _targetEntity.RepairCost.Wood / _targetEntity.GetComponent<Healthy>().MaxHitpoints * _hpPerInterval;
            var goldCost = (float)_targetEntity.RepairCost.Gold / _targetEntity.GetComponent<Healthy>().MaxHitpoints * _hpPerInterval;
            _repairCost = new InGameResources
            {
                Wood = Mathf.CeilToInt(woodCost / 2), 
                Gold = Mathf.CeilToInt(goldCost / 2) 
            };
        }

        protected override void OnStart()
        {
            // Checked up front so a player who cannot afford even one step never starts the repair
            // animation.
            if (!_loyal.Player.HasEnoughResources(_repairCost))
            {
                Deactivate(DeactivationReason.Fail);
                return;
            }
            
            if (IsFullyRepaired())
            {
                Deactivate(DeactivationReason.Success);
                return;
            }
                        
            RequireComponent<Animated>().SetDirectionTowards(_targetEntity.transform.position);
            RequireComponent<Animated>().SetClip("Repair", true);
        }

        protected override void OnUpdate()
        {
            _executionTime += Time.deltaTime;

            // The null check comes first because IsInRange reads the target's components.
            if (_targetEntity == null || !_targetEntity.IsAlive || !_targetEntity.Active || !IsInRange())
            {
                Deactivate(DeactivationReason.Fail);
                return;
            }
            if (_executionTime < _repairStepDuration)
            {
                return;
            }
            
            // Subtracting instead of zeroing keeps the overshoot, so 1.03 s leaves 0.03 s toward
            // the next step; only one step runs per frame however much time has built up.
            _executionTime -= _repairStepDuration;
                
            if (PayRepairCost()) 
            {
                _targetEntity.ChangeHp(_hpPerInterval);
                if (IsFullyRepaired())
                {
                    Deactivate(DeactivationReason.Success);
                }
            } 
            else 
            {
                Deactivate(DeactivationReason.Fail);
            }
        }

        private bool PayRepairCost()
        {
            if (!_loyal.Player.HasEnoughResources(_repairCost))
            {
                return false;
            }

            _loyal.Player.Pay(_repairCost);
            return true;
        }

        private bool IsFullyRepaired()
        {
            return _targetEntity.GetComponent<Healthy>().MissingHitpoints == 0;
        }

        private bool IsInRange()
        {
            // Range is tested from the target's Base against the worker's Base, reached through
            // the Loyal component's GameObject.
            var config = new ObjectConfig(_targetEntity.GetComponent<Base>());
            return config.IsInRange(_loyal.GetComponent<Base>());
        }
        
        protected override void OnDeactivate(DeactivationReason reason)
        {
            RequireComponent<Animated>().ResetClip();
        }
    }
}
