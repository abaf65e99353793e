/*
 * Unit that carries other units in a list and releases them one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Order
{
    public class Gunship : Unit
    {
        public List<Unit> Units = new List<Unit>();
        
        public void DropUnits()
        {
            StartCoroutine(PerformDrop());
        }
        
        /// <summary>
        /// Each pass waits about 0.7 s of fixed steps. It then activates the first carried unit one
        /// unit below the gunship and starts another pass while units remain. An empty list ends
        /// the pass at once, without waiting.
        /// </summary>
        protected IEnumerator PerformDrop()
        {
            if (Units.Count > 0)
            {
                float currentTime = 0f;
                float dropTime = 0.7f;

                while (currentTime < dropTime)
                {
                    currentTime += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }
            }

            if (Units.Count == 0)
                yield break;

            var unit = Units.First();
            Units.Remove(unit);
            unit.gameObject.active = true;
            unit.GetComponent<Movable>().Position = transform.position + new Vector3(0, -1, 0);
            unit.SetActive(true);

            if (Units.Count > 0)
            {
                StartCoroutine(PerformDrop());
            }
        }
    }
}
