/*
 * Parks returned entities, inactive, under this object at a far-off position, and destroys each
 * one ten seconds after it was returned.
 */
using System.Collections.Generic;
using UnityEngine;
using Entities;

namespace Services {
    public class EntityPool : MonoBehaviour
    {
        [SerializeField]
        private readonly Queue<BufferEntity> _buffer = new Queue<BufferEntity>();
        private static EntityPool _default;
        public static EntityPool Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<EntityPool>();
                }
                return _default;
            }
        }

        private void Awake()
        {
            _default = this;
        }

        private void FixedUpdate()
        {
            // Expiry times are appended in increasing order, so once the head has not expired,
            // none behind it has either.
            while (_buffer.Count > 0 && _buffer.Peek().Time < Time.timeSinceLevelLoad)
            {
                Destroy(_buffer.Dequeue().Entity.gameObject);
            }
        }

        public void Return(Entity entity)
        {
            entity.SetActive(false);
            entity.transform.SetParent(transform);
            // Moved to a fixed far-off position while it waits.
            entity.transform.position = new Vector3(-100, -100, 0);
            _buffer.Enqueue(new BufferEntity(entity));
        }
    }

    public class BufferEntity
    {
        public float Time;
        public Entity Entity;

        public BufferEntity(Entity entity)
        {
            // Expiry is ten seconds of level time after the entity was returned.
            Time = UnityEngine.Time.timeSinceLevelLoad + 10f;
            Entity = entity;
        }
    }
}
