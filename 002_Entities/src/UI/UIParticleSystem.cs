/*
 * At startup, moves the object down by an offset picked from the screen height. The pick is the
 * entry with the largest key not above Screen.height, falling back to the first entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    public class UIParticleSystem : MonoBehaviour
    {
        private readonly Dictionary<int, float> _heights;

        public UIParticleSystem()
        {
            _heights = new Dictionary<int, float>
            {
                {768, 7.0f},
                {900, 6.0f},
                {1050, 3.0f},
                {1200, 0.0f},
                {1600, -2.0f},
                {1800, -3.0f},
                {2100, -4.0f},
                {2400, -5.0f}
            };
        }

        public void Awake()
        {
            var position = transform.position;
            // Relies on entries enumerating in insertion order. For example, 1080 px picks 3.0 and
            // 700 px falls back to 7.0.
            position.y -= _heights.Where(h => h.Key <= Screen.height).Select(h => h.Value)
                .DefaultIfEmpty(_heights.First().Value).Last();
            transform.position = position;
        }
    }
}
