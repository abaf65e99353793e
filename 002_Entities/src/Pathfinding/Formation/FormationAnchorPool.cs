/*
 * Keeps a queue of inactive FormationAnchor children for reuse. GetAnchor dequeues one or creates
 * one when the queue is empty, gives it a fresh GUID as Uid and activates it. ReturnAnchor clears
 * the Uid, parks the anchor at (-10, -10) and deactivates it before queuing it.
 * FindAnchorWithIdentifier looks up an active anchor by its Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding.Formation
{
    public class FormationAnchorPool : MonoBehaviour
    {
        private const int PoolSize = 5;
        
        private static FormationAnchorPool _default;
        
        private readonly Queue<FormationAnchor> _anchors = new Queue<FormationAnchor>(PoolSize);

        public static FormationAnchorPool Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<FormationAnchorPool>();
                }

                return _default;
            }
        }

        public void Awake()
        {
            _default = this;

            // Children that already exist are not queued, so GetAnchor creates new anchors until
            // some are returned.
            if (transform.childCount > 0)
            {
                return;
            }
            
            for (int i = 0; i < PoolSize; i++)
            {
                ReturnAnchor(CreateAnchor());
            }
        }

        private FormationAnchor CreateAnchor()
        {
            // Names follow the current child count, so the initial five are Anchor0 to Anchor4.
            var g = new GameObject("Anchor" + transform.childCount);
            g.transform.SetParent(transform);
            
            return g.AddComponent<FormationAnchor>();
        }

        /// <summary>
        /// The pool has no upper limit: anchors created beyond the first five join the queue when
        /// returned.
        /// </summary>
        public FormationAnchor GetAnchor()
        {
            FormationAnchor anchor = _anchors.Count == 0
                ? CreateAnchor()
                : _anchors.Dequeue();
            
            anchor.Uid = Guid.NewGuid().ToString();
            anchor.gameObject.SetActive(true);
            
            return anchor;
        }

        public FormationAnchor FindAnchorWithIdentifier(string anchorIdentifier)
        {
            var anchors = GetComponentsInChildren<FormationAnchor>();
            // GetComponentsInChildren skips inactive objects by default, so only anchors currently
            // handed out can match.
            return anchors.FirstOrDefault(a => a.gameObject.activeInHierarchy && a.Uid == anchorIdentifier);
        }

        public void ReturnAnchor(FormationAnchor anchor)
        {
            anchor.Uid = null;
            anchor.transform.position = new Vector3(-10, -10, 0);
            anchor.gameObject.SetActive(false);
            
            _anchors.Enqueue(anchor);
        }
    }
    
}
