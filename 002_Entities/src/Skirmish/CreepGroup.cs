using System.Collections.Generic;
using Entities.Units;
using UnityEngine;

namespace Skirmish
{
    /// <summary>
    /// A component attached to a group of monsters/creeps which are supposed to spawn in the Skirmish Mode
    /// </summary>
    public class CreepGroup : MonoBehaviour
    {
        /// <summary>
        /// The strength of this group (eq. should the AI attack this group)
        /// </summary>
        public CreepStrength Strength;

        public Sprite MinimapSprite;
        public List<Unit> Units = new List<Unit>();

        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Seconds since the last check for whether the group is destroyed.
        /// </summary>
        private float _currentTime = 0f;

        /// <summary>
        /// Use this for initialization
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Draws a sphere marking the position of this group 
        /// </summary>
        public void OnDrawGizmos()
        {
            switch (Strength)
            {
                case CreepStrength.Weak:
                    Gizmos.color = new Color(0.96f, 1f, 0.93f);
                    break;
                case CreepStrength.Medium:
                    Gizmos.color = new Color(1f, 0.46f, 0f);
                    break;
                case CreepStrength.Strong:
                    Gizmos.color = new Color(1f, 0.02f, 0.21f);
                    break;
            }
            Gizmos.DrawWireSphere(transform.position, 1.0f);

            foreach (var unit in Units)
            {
                if (unit != null)
                {
                    Gizmos.DrawLine(transform.position, unit.transform.position);
                }
            }
        }

        public void Update()
        {
            _currentTime += Time.deltaTime;
            // The check runs only about every 10 seconds, so the empty group is destroyed up to 10
            // s late.
            if (_currentTime > 10.0f)
            {
                _currentTime = 0.0f;
                if (IsDestroyed())
                {
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// True when every unit has been destroyed or is null, and also when the list is empty.
        /// </summary>
        public bool IsDestroyed()
        {
            foreach (var unit in Units)
            {
                if (unit != null)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
