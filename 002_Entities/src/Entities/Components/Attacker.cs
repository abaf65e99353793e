/*
 * Manages an entity's attack methods: it builds them from configs in Awake, starts them in Start,
 * toggles them active, and returns the first active method, in list order, that validates a given
 * target or position. Attack fires a method, sets _canAttack false and registers a child
 * fog-of-war unit; a coroutine waits one over the attack speed, then deregisters that unit and
 * allows attacks again. FindBestTarget scans a circle around the entity and sorts the hits into
 * allies and attackable enemies. It then tries, in order, nearby enemies, its own attackers,
 * targets linked to attacked allies, and allies' queued attack targets. Each candidate list is
 * ranked by threat divided by squared distance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Abilities.Response;
using AI.Behaviors.Attack;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assets.Scripts.AI.Move;
using Assemblies.Common.Enums;
using Entities.Attributes;
using Entities.Buildings;
using Entities.Components.Attack;
using Entities.Components.Attack.Configs;
using Entities.Components.Control;
using Entities.Elements;
using Fow;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Entities.Components
{
    public class Attacker : EntityComponent
    {
        [SerializeField] private HideAble _hideable;
        [SerializeField] private FogOfWarUnit _revealFogOfWarUnit;
        /// <summary>
        /// Each config becomes one method in Awake, and list order sets priority, because every
        /// lookup returns the first match.
        /// </summary>
        [SerializeField] private List<AttackMethodConfig> _attackMethodConfigs = new List<AttackMethodConfig>();
        [SerializeField] private Loyal _loyal;

        /// <summary>
        /// Both neighbour lists are cleared and refilled on each FindBestTarget scan and are read
        /// by its later passes.
        /// </summary>
        private readonly List<Entity> _alliesAround = new List<Entity>();
        private readonly List<Entity> _enemiesAround = new List<Entity>();
        private List<AttackMethod> _attackMethods = new List<AttackMethod>();
        public bool Hold;
        public bool IsSightingEnemy;

        /// <summary>
        /// Set false by Attack and set true again only by RenewCanAttack, so a second attack cannot
        /// start during the cooldown.
        /// </summary>
        private bool _canAttack = true;
        /// <summary>
        /// Set in Start when a Creep component exists; it shrinks the search radius in
        /// FindBestTarget to 55%.
        /// </summary>
        private bool _creep;
        /// <summary>
        /// A fixed buffer, so each scan handles at most 60 colliders and ignores any beyond that.
        /// </summary>
        private readonly Collider2D[] _hitColliders = new Collider2D[60];
        private AttackMethod _positionAttackMethod;

        /// <summary>
        /// Caches the first method that can attack a position, whether or not it is active. First
        /// throws if there is none, and the cached value never changes afterwards.
        /// GetMethodToAttackPosition instead requires the method to be active and returns null when
        /// none is found.
        /// </summary>
        public AttackMethod AttackPositionMethod {
            get {
                if (_positionAttackMethod == null) {
                    _positionAttackMethod = _attackMethods.First(method => method.CanAttackPosition);
                }
                return _positionAttackMethod;
            }
        }

        /// <summary>
        /// Adds the component at runtime and creates a child object carrying a fog-of-war unit with
        /// sight 2 on the entity's layer. Attack registers that unit during each cooldown.
        /// </summary>
        public static Attacker AddTo(Entity entity, List<AttackMethodConfig> attackMethodConfigs) {
            Attacker attacker = entity.gameObject.AddComponent<Attacker>();
            attacker._attackMethodConfigs = attackMethodConfigs;
            attacker._hideable = entity.GetComponent<HideAble>();
            attacker._loyal = entity.GetComponent<Loyal>();

            var fogOfWarObj = new GameObject{name = "AttackerRevealFogOfWarUnit"};
            fogOfWarObj.transform.SetParent(entity.gameObject.transform);
            attacker._revealFogOfWarUnit = FogOfWarUnit.AddTo(fogOfWarObj, entity.Layer, new Sight(2));
            return attacker;
        }

        /// <summary>
        /// Each config is turned into a method for the owning entity, keeping the configs' order.
        /// </summary>
        private void Awake() {
            foreach (var config in _attackMethodConfigs) {
                var method = config.ConfigureMethod(GetEntity());
                AddAttackMethod(method);
                // OnStart runs once in Start for every method in the list.
            }
        }

        private void Start() {
            foreach (var method in _attackMethods) {
                method.OnStart();
            }

            if (GetComponent<Creep>() != null) {
                _creep = true;
            }
        }

        /// <summary>
        /// When names repeat, only the first method with that name is returned; unknown names make
        /// the activate and deactivate calls do nothing.
        /// </summary>
        public AttackMethod GetAttackMethod(string methodName) {
            return _attackMethods.FirstOrDefault(method => method.Name == methodName);
        }

        public void ActivateAttackMethod(string methodName) {
            var method = GetAttackMethod(methodName);
            if (method != null) {
                ActivateAttackMethod(method);
            }
        }

        public void DeactivateAttackMethod(string methodName) {
            var method = GetAttackMethod(methodName);
            if (method != null) {
                DeactivateAttackMethod(method);
            }
        }

        public void ActivateAttackMethod(AttackMethod attackMethod) {
            attackMethod.Active = true;
        }

        public void DeactivateAttackMethod(AttackMethod attackMethod) {
            attackMethod.Active = false;
        }

        public void DeactivateAllAttackMethods(){
            foreach (var method in _attackMethods) {
                DeactivateAttackMethod(method);
            }
        }

        private bool IsAttackMethodActive(AttackMethod attackMethod) {
            return attackMethod.Active;
        }

        private void AddAttackMethod(AttackMethod attackMethod) {
            _attackMethods.Add(attackMethod);
        }

        /// <summary>
        /// Unlike GetMethod, this ignores the active flag; SortEntity uses it to decide whether an
        /// enemy is attackable at all.
        /// </summary>
        public bool Validate(Entity target) {
            foreach (var method in _attackMethods) {
                if (method.Validate(target) == Error.None) {
                    return true;
                }
            }
            return false;
        }

        public AttackMethod GetMethodToAttackPosition() {
            foreach (var method in _attackMethods) {
                if (method.CanAttackPosition &&
                    IsAttackMethodActive(method)) {
                    return method;
                }
            }
            return null;
        }

        public bool CanAttack(AttackMethod method) {
            return _canAttack &&
                   IsAttackMethodActive(method);
        }

        /// <summary>
        /// A target takes precedence over a position. A dead target, or no target with a position
        /// of magnitude 0.1 or less, returns before the cooldown starts, so nothing changes.
        /// </summary>
        public void Attack(AttackMethod method, Entity target, Vector2 position, float attackStartedTimestamp) {
            if(!IsAttackMethodActive(method)) {
                return;
            }
            if (target != null && target.IsAlive == false) {
                return;
            }
            if (target) {
                method.Attack(target);
            }
            else if (position.magnitude > 0.1f) {
                method.Attack(position);
            }
            else {
                return;
            }
            _canAttack = false;
            // Passing the start time lets the wait subtract time already spent. With AttackSpeed 2
            // and a start 0.2 s ago, the wait is 0.5 − 0.2 = 0.3 s.
            StartCoroutine (RenewCanAttack(attackStartedTimestamp, 1f / method.AttackSpeed.GetModifiedValue()));
            _revealFogOfWarUnit.Register();
            if (target == null) {
                return;
            }
            // The reveal unit takes on the target's fog group when the target has a fog-of-war
            // unit.
            var targetFogOfWar = target.GetComponent<FogOfWarUnit>();
            if (targetFogOfWar != null) {
                _revealFogOfWarUnit.FogGroup = targetFogOfWar.FogGroup;
            }
        }

        /// <summary>
        /// Uses the first active method that validates the position and checks its RangeMax through
        /// AreaConfig against this entity's Base placeable. Returns false when no method fits.
        /// </summary>
        public bool IsInRange(Vector2 position){
            var method = GetMethod(position);
            if (method == null) {
                return false;
            }
            var config = new AreaConfig(position, method.RangeMax);
            return config.IsInRange(GetComponent<Placeables.Base>());
        }

        /// <summary>
        /// With no usable method this returns true, so callers treat the position as unreachable. A
        /// RangeMin below 0.1 means nothing is too close. Distance is measured from this transform
        /// offset by AttackOffset.
        /// </summary>
        public bool IsTooClose(Vector2 position){
            var method = GetMethod(position);
            if(method == null) {
                return true;
            }
            if (method.RangeMin < 0.1f) {
                return false;
            }
            return Vector2.Distance(transform.position + (Vector3)method.AttackOffset, position) < method.RangeMin;
        }

        /// <summary>
        /// Same as the position overload, but the range test goes through AttackConfig, built from
        /// the target's Base placeable and the chosen method.
        /// </summary>
        public bool IsInRange(Entity target){
            var method = GetMethod(target);
            if (target != null && method != null) {
                var config = new AttackConfig(target.GetComponent<Placeables.Base>(), method);
                return config.IsInRange(GetComponent<Placeables.Base>());
            }
            return false;
        }

        public bool IsTooClose(Entity target) {
            var method = GetMethod(target);
            if (method == null) {
                return true;
            }
            if (method.RangeMin < 0.1f) {
                return false;
            }
            return Vector2.Distance(transform.position + (Vector3) method.AttackOffset, target.transform.position) < method.RangeMin;
        }

        /// <summary>
        /// If the time already spent exceeds the cooldown, the wait is zero or negative and ends at
        /// once.
        /// </summary>
        private System.Collections.IEnumerator RenewCanAttack(float startedTimestamp, float timeToWait) {
            var alreadyPassed = Time.time - startedTimestamp;
            yield return new WaitForSeconds (timeToWait - alreadyPassed);
            _revealFogOfWarUnit.Deregister();
            _canAttack = true;
        }


        /// <summary>
        /// Priority comes from list order: the first active method that reports Error.None wins,
        /// even if a later one has more range.
        /// </summary>
        public AttackMethod GetMethod(Entity target) {
            foreach (var method in _attackMethods) {
                if (!IsAttackMethodActive(method)) {
                    continue;
                }
                var error = method.Validate(target);
                if(error == Error.None) {
                    return method;
                }
            }
            return null;
        }

        public AttackMethod GetMethod(Vector2 position) {
            foreach (var method in _attackMethods) {
                if (!IsAttackMethodActive(method)) {
                    continue;
                }
                var error = method.Validate(position);
                if (error == Error.None) {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// ToList copies the list, so callers cannot change the internal method list.
        /// </summary>
        public ReadOnlyCollection<AttackMethod> GetActiveAttackMethods() {
            return _attackMethods.Where(IsAttackMethodActive).ToList().AsReadOnly();
        }

        public ReadOnlyCollection<AttackMethod> GetActiveAndInactiveAttackMethods() {
            return _attackMethods.ToList().AsReadOnly();
        }

        /// <summary>
        /// Returns 0 when no active method can validate the target.
        /// </summary>
        public float GetHighestRangeAgainst(Entity target) {
            var range = 0f;
            foreach (var method in _attackMethods) {
                if (!IsAttackMethodActive(method)) {
                    continue;
                }
                if (method.Validate(target) != Error.None) {
                    continue;
                }
                if (range < method.RangeMax) {
                    range = method.RangeMax;
                }
            }
            return range;
        }

        public AttackTarget FindBestTarget() {
            IsSightingEnemy = false;
            // The search radius is the hideable's modified sight; for a creep, sight 10 gives 10 ×
            // 0.55 = 5.5.
            var radius = _hideable.FogOfWarUnit.Sight.GetModifiedValue();
            if (_creep) {
                radius *= 0.55f;
            }
            PopulateEnemiesInRadius(radius);
            // Non-aggressive pass, so GetAttackTarget may also skip enemies beyond 60% of sight.
            var nearestTarget = GetAttackTarget(_enemiesAround, false);
            if (nearestTarget != null) {
                IsSightingEnemy = true;
                return nearestTarget;
            }
            // ToList builds a new list, so the RemoveAll and Sort inside GetAttackTarget do not
            // touch the entity's AttackedBy records.
            nearestTarget = GetAttackTarget(GetEntity().AttackedBy.Select((a) =>a.Attacker).ToList(), true);
            if (nearestTarget != null) {
                IsSightingEnemy = true;
                return nearestTarget;
            }
            // For each nearby ally under attack, the loop walks its workflow chain from the root
            // through GetChild. The first attack behavior not being deactivated ends the walk, and
            // its target is kept only if it is hostile to this unit. Allies that are not busy also
            // offer their own attackers.
            var alliesAttackingTargets = new List<Entity>();
            foreach (var alliedEntity in _alliesAround.Where(a => a.AttackedBy.Count > 0)) {
                var processingTask = alliedEntity.GetComponent<Commanded>().GetProcessingTask();
                Workflow rootWorkflow = processingTask?.Behavior;
                var targetsToBeAttacked= new List<Entity>();
                while (rootWorkflow != null) {
                    var attackTargetBehavior = rootWorkflow as AttackTargetBehavior;
                    if (attackTargetBehavior != null && !attackTargetBehavior.ToBeDeactivated()) {
                        var alliedUnloyal = attackTargetBehavior.Target != null ? attackTargetBehavior.Target.GetComponent<Loyal>() : null;
                        if (alliedUnloyal != null && _loyal.IsHostile(alliedUnloyal)) {
                            targetsToBeAttacked.Add(alliedUnloyal.GetEntity());
                        }
                        break;
                    }
                    var staticAttackTargetBehavior = rootWorkflow as StaticAttackTargetBehavior;
                    if (staticAttackTargetBehavior != null && !staticAttackTargetBehavior.ToBeDeactivated()) {
                        var  alliedUnloyal = staticAttackTargetBehavior.Target != null ? staticAttackTargetBehavior.Target.GetComponent<Loyal>() : null;
                        if (alliedUnloyal != null && _loyal.IsHostile(alliedUnloyal)) {
                            targetsToBeAttacked.Add(alliedUnloyal.GetEntity());
                        }
                        break;
                    }
                    rootWorkflow = rootWorkflow.GetChild();
                }
                if (!alliedEntity.GetComponent<Commanded>().IsBusy()) {
                    targetsToBeAttacked.AddRange(alliedEntity.AttackedBy.Select((a) =>a.Attacker));
                }
                alliesAttackingTargets.AddRange(targetsToBeAttacked);
            }
            nearestTarget = GetAttackTarget(alliesAttackingTargets, true);
            if (nearestTarget != null) {
                IsSightingEnemy = true;
                return nearestTarget;
            }

            // A last pass over all nearby allies collects targets queued in their attack
            // behaviors. A moving attack behavior counts only when its child is an AttackCommand;
            // a static one needs no child check.
            var alliesAttackQueueTargets = new List<Entity>();
            foreach (var alliedEntity in _alliesAround) {
                var processingTask = alliedEntity.GetComponent<Commanded>().GetProcessingTask();
                for (Workflow behavior = processingTask?.Behavior; behavior != null; behavior = behavior.GetChild()) {
                    Loyal alliedUnloyal = null;
                    var attackTargetBehavior = behavior as AttackTargetBehavior;
                    if (attackTargetBehavior != null &&
                        !attackTargetBehavior.ToBeDeactivated() &&
                        attackTargetBehavior.GetChild() is AttackCommand &&
                        attackTargetBehavior.Target != null) {
                        alliedUnloyal = attackTargetBehavior.Target.GetComponent<Loyal>();
                    }
                    var staticAttackTargetBehavior = behavior as StaticAttackTargetBehavior;
                    if (staticAttackTargetBehavior != null &&
                        !staticAttackTargetBehavior.ToBeDeactivated() &&
                        staticAttackTargetBehavior.Target != null) {
                        alliedUnloyal = staticAttackTargetBehavior.Target.GetComponent<Loyal>();
                    }
                    // The target is taken only when this unit reaches at least as far as the ally.
                    // With this unit's RangeMax 6 and the ally's 4 it is added; with 3 against 4
                    // it is not.
                    if (alliedUnloyal != null && _loyal.IsHostile(alliedUnloyal)) {
                        var thisMethod = GetMethod(alliedUnloyal.GetEntity());
                        var alliedMethod = alliedEntity.GetComponent<Attacker>().GetMethod(alliedUnloyal.GetEntity());
                        // Skipped when the ally has no active method for its own target.
                        if (thisMethod != null && alliedMethod != null &&
                            thisMethod.RangeMax >= alliedMethod.RangeMax) {
                            alliesAttackQueueTargets.Add(alliedUnloyal.GetEntity());
                        }
                    }
                    // The walk stops at the first behavior that produced a target, whether or not
                    // that target was accepted.
                    if (alliedUnloyal != null) {
                        break;
                    }
                }
            }
            nearestTarget = GetAttackTarget(alliesAttackQueueTargets, true);
            if (nearestTarget == null) {
                return null;
            }
            IsSightingEnemy = true;
            return nearestTarget;
        }

        /// <summary>
        /// Changes the caller's list: it removes null, dead and unattackable entities, then sorts
        /// by threat in descending order. In non-aggressive mode, for a non-building owned by an
        /// Active player, entities farther than 60% of sight are skipped; with sight 10, anything
        /// beyond 6 is passed over.
        /// </summary>
        private AttackTarget GetAttackTarget(List<Entity> entities, bool beAggresive) {
            entities.RemoveAll(entity => entity == null || entity.IsAlive == false || GetMethod(entity) == null);

            if (entities.Count <= 0) {
                return null;
            }
            entities.Sort((a, b) => GetThreatAgainst(b).CompareTo(GetThreatAgainst(a)));

            bool isTower = GetComponent<Building>() != null;
            foreach (var entity in entities) {
                if (!beAggresive && _loyal.Player.Active && isTower == false) {
                    var distance = Vector2.Distance(GetEntity().transform.position, entity.gameObject.transform.position);
                    if (distance > _hideable.FogOfWarUnit.Sight.GetModifiedValue() * 0.6) {
                        continue;
                    }
                }
                var method = GetMethod(entity);
                if (method != null) {
                    return new AttackTarget(entity, method);
                }
            }
            return null;
        }

        /// <summary>
        /// Threat falls with squared distance: threat 8 gives 2 at distance 2 but 0.5 at distance
        /// 4. A float division at distance zero gives infinity for positive threat, so such an
        /// entity sorts first.
        /// </summary>
        private float GetThreatAgainst(Entity enemy) {
            var distanceVec = enemy.transform.position - GetEntity().transform.position;
            var sqrDistance = distanceVec.sqrMagnitude;
            var threatAgainstDistance = enemy.Threat / sqrDistance;
            return threatAgainstDistance;
        }

        /// <summary>
        /// Both lists are cleared before the overlap, so only entities found in this scan remain.
        /// </summary>
        private void PopulateEnemiesInRadius(float radius) {
            _enemiesAround.Clear();
            _alliesAround.Clear();
            var count = Physics2D.OverlapCircleNonAlloc(transform.position, radius, _hitColliders,
                    Mask.Selectable.GetMask());
            for (var index = 0; index < count; index++) {
                var entity = GetHitSelectableEntity(_hitColliders[index]);
                if (entity != null &&
                    entity.IsAlive) {
                    SortEntity(entity);
                }
            }
        }
        
        /// <summary>
        /// Dead, inactive or Loyal-less entities are dropped. Entities that are not enemies go to
        /// the allies list only if owned or allied, so neutrals are discarded. Enemies must be
        /// visible to this unit's fog group, pass Validate, and be outside the smallest RangeMin of
        /// at least one method.
        /// </summary>
        private void SortEntity(Entity sortedEntity) {
            if(sortedEntity.IsAlive == false || sortedEntity.Active == false) {
                return;
            }
            var entityLoyal = sortedEntity.GetComponent<Loyal>();
            if (entityLoyal == null) {
                return;
            }
            if(_loyal.Evaluate(entityLoyal) != Relation.Enemy) {
                if (_loyal.IsOwnedOrAlly(entityLoyal)) {
                    _alliesAround.Add(sortedEntity);
                }
                return;
            }
            var entityHideAble = sortedEntity.GetComponent<HideAble>();
            if (entityHideAble != null) {
                if (entityHideAble.IsHidden(_hideable.FogOfWarUnit.FogGroup)) {
                    return;
                }
            }
            if (Validate(entityLoyal.GetEntity()) == false) {
                return;
            }
            var distance = Vector2.Distance(GetEntity().transform.position, entityLoyal.gameObject.transform.position);
            // Checks every method, including inactive ones. For example, with RangeMin values 3
            // and 0, an enemy at distance 1 still passes.
            var hasRange = _attackMethods.Any(x => x.RangeMin <= distance);
            if (hasRange == false) {
                return;
            }
            _enemiesAround.Add(entityLoyal.GetEntity());
        }

        /// <summary>
        /// Colliders map to entities through their Select component; colliders without one give
        /// null and are skipped by the scan.
        /// </summary>
        private static Entity GetHitSelectableEntity(Collider2D collider2D) {
            if (collider2D == null) {
                return null;
            }
            var select = collider2D.GetComponent<Select>();
            return select != null ? select.Selectable.GetEntity() : null;
        }

        /// <summary>
        /// Draws one red circle per config, with radius equal to the soft collision distance plus
        /// that config's RangeMax.
        /// </summary>
        private void OnDrawGizmosSelected() {
            foreach(var config in _attackMethodConfigs) {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position
                    , GetComponent<Base>().CollisionSoftDistance() + config.RangeMax);
            }
        }

        #region Event Listener

        /// <summary>
        /// Clears both neighbour lists, so they hold no entities until the next FindBestTarget scan
        /// fills them again.
        /// </summary>
        [UsedImplicitly]
        public void DeregisterPlayer(Player player) {
            _alliesAround.Clear();
            _enemiesAround.Clear();
        }
        #endregion
    }
}
