/*
 * Draws a flickering beam from this object to Target as a five-point LineRenderer. A coroutine
 * redraws the beam every 0.01 seconds with fresh random jitter. It also keeps an optional
 * TargetEffect at the beam's end point. An optional SourceEffect follows this object through
 * Place, OffsetBy and Hide. Play starts the beam at runtime. In the editor, OnEnable restarts it
 * so the beam also shows while editing.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Effects
{
    [RequireComponent(typeof(LineRenderer))]
    [ExecuteInEditMode]
    public class ChannelLine : Effect
    {
        #region Inspector

        [SerializeField] public Transform Target;
        [SerializeField] public Effect TargetEffect;
        [SerializeField] public Effect SourceEffect;
        [SerializeField][Range(.2f, 1f)] public float Width;

        #endregion

        #region Fields

        [SerializeField] private LineRenderer _lineRenderer;
        /// <summary>
        /// Point 0 is the source, point 4 the target, point 2 the jittered midpoint, and points 1
        /// and 3 the jittered midpoints of each half.
        /// </summary>
        private readonly Vector3[] _points = new Vector3[5];
        private readonly YieldInstruction _waitFor = new WaitForSeconds(0.01f);

        #endregion

        #region Unity Bindings

        private void OnEnable()
        {
            // Outside the editor nothing starts here, so at runtime the beam runs only after Play.
            if (!Application.isEditor) return;

            // Stopping first keeps a single Beam loop running when the component is enabled again.
            StopAllCoroutines();
            StartCoroutine(Beam());
            
            if (TargetEffect != null) TargetEffect.Play();
            if (SourceEffect != null) SourceEffect.Play();
        }
        
        private IEnumerator Beam()
        {
            // The loop never exits by itself; it ends when the GameObject is deactivated, for
            // example by Hide, because Unity stops coroutines then.
            while (true)
            {
                _points[0] = transform.position;
                // insideUnitCircle / 8 moves the end point by up to 0.125 units, so the tip
                // shimmers around the target.
                _points[4] = Target.position + (Vector3)Random.insideUnitCircle / 8;
                CalculateMiddle();
                
                _lineRenderer.positionCount = 5;
                _lineRenderer.SetPositions(_points);
                _lineRenderer.startWidth = Width;
                _lineRenderer.endWidth = Width;

                // The target effect is moved to the jittered tip, so it shakes together with the
                // line.
                if (TargetEffect != null) TargetEffect.transform.position = _points[4];
                
                yield return _waitFor;
            }
        }
        
        private void CalculateMiddle()
        {
            // The quarter points are built from the already jittered midpoint, so the jitter of
            // the centre carries into both halves.
            var mid = GetRandomCenter(transform.position, Target.position);
            _points[2] = mid;
            _points[1] = GetRandomCenter(transform.position, mid);
            _points[3] = GetRandomCenter(mid, Target.position);
        }

        /// <summary>
        /// Returns the midpoint with x and y each moved by up to ±0.1. For example, (0,0) and (2,0)
        /// give a point between (0.9,-0.1) and (1.1,0.1).
        /// </summary>
        private Vector3 GetRandomCenter(Vector3 pointA, Vector3 pointB)
            => (pointA + pointB) / 2 + new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f), 0f);

        #endregion
        
        #region API

        /// <summary>
        /// The pool never reclaims this beam by itself; whoever requests it must return it.
        /// </summary>
        public override bool Autoreturns => false;
        
        public override void Play()
        {
            StartCoroutine(Beam());
            
            if (TargetEffect != null) TargetEffect.Play();
        }

        public override void Place(EffectInput input)
        {
        }

        public override void Resume()
        {
            if (TargetEffect != null) TargetEffect.Resume();
        }

        public override void Place(Vector2 position, bool objectBound)
        {
            transform.position = position;
            if (SourceEffect != null) SourceEffect.Place(position, objectBound);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating stops the Beam coroutine, and the linked effects are hidden with it.
        /// </summary>
        public override void Hide()
        {
            gameObject.SetActive(false);
            if (TargetEffect != null) TargetEffect.Hide();
            if (SourceEffect != null) SourceEffect.Hide();
        }

        public override void Scale(Vector3 size)
        {
            if (TargetEffect != null)
                TargetEffect.Scale(size);
        }

        public override void Rotate(float angle)
        {
          
        }

        public override void OffsetBy(Vector3 offset)
        {
            transform.position += offset;
            if (SourceEffect != null) SourceEffect.OffsetBy(offset);
        }

        #endregion
    }
}
