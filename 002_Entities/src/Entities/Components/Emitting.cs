/*
 * Keeps an entity's auras and emits each of them once per second from FixedUpdate; auras are
 * created from configs, unique by Identifier, and told when they are attached and removed.
 * EntityComponent gives components a lazily cached Entity from the same GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Modifiers;
using UnityEngine;

namespace Entities.Components
{
    public class Emitting : EntityComponent, IEnumerable<Aura>
    {
        private float _time;
        private readonly List<Aura> _auras = new List<Aura>();

        public static Emitting AddTo(Entity entity)
        {
            var emitting = entity.gameObject.AddComponent<Emitting>();
            return emitting;
        }

        public void FixedUpdate()
        {
            _time += Time.fixedDeltaTime;
            // The timer is reset to 0, not reduced by 1, so any overshoot is dropped; with a 0.02
            // s step, emission comes about every 50 steps.
            if (!(_time >= 1f))
                return;
            _time = 0;
            foreach (var aura in _auras)
            {
                aura.Emit();
            }
        }

        public void AddAura(AuraConfig auraConfig)
        {
            // A config whose Identifier is already present is ignored.
            if (_auras.Any(a => a.Identifier == auraConfig.Identifier))
            {
                return;
            }
            var aura = auraConfig.Create();
            aura.Attached(this);
            _auras.Add(aura);
            
        }

        public Aura GetAura(AuraConfig auraConfig)
        {
            return _auras.FirstOrDefault(aura => aura.Identifier == auraConfig.Identifier);
        }
        
        public void RemoveAura(AuraConfig auraConfig)
        {
            var aura = _auras.FirstOrDefault(a => a.Identifier == auraConfig.Identifier);
            if (aura == null)
            {
                return;
            }
            // The aura is notified before it leaves the list.
            aura.Removed();
            _auras.Remove(aura);
        }

        private void OnDrawGizmos()
        {
            foreach (var aura in _auras)
            {
                if (aura == null)
                {
                    continue;
                }
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(GetEntity().transform.position, aura.Radius);
            }
        }

        public IEnumerator<Aura> GetEnumerator()
        {
            return _auras.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    
    public abstract class EntityComponent : MonoBehaviour, IEntityComponent
    {
        [SerializeField]
        private Entity _entity;

        public int EntityId => GetEntity().InstanceId;

        /// <summary>
        /// A serialized _entity is used as is; otherwise the Entity on this GameObject is looked up
        /// once and cached.
        /// </summary>
        public Entity GetEntity()
        {
            if (_entity == null)
            {
                _entity = GetComponent<Entity>();
            }
            return _entity;
        }
    }
}
