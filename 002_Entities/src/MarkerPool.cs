/*
 * Shows short coloured marker animations at world positions from a fixed pool of eight marker
 * objects created on Awake. ShowMarker takes markers round-robin, so a ninth call reuses the
 * oldest marker even if it is still playing. Each Marker plays its clip from Place on. Once its
 * player has no clip, it hides itself, disables its Update and reports back to the pool through
 * Default.
 */
using Animations;
using UnityEngine;
using System.Collections.Generic;
using Utils;
using AnimationClip = Animations.AnimationClip;

public class MarkerPool : MonoBehaviour
{
    [SerializeField]
    private AnimationClip _animationClip;
    private Queue<Marker> _markers;
    
    private static MarkerPool _default;
    /// <summary>
    /// Falls back to a scene search when accessed before any Awake ran. Awake overwrites it with
    /// the newest instance.
    /// </summary>
    public static MarkerPool Default {
        get {
            if (_default == null) {
                _default = FindObjectOfType<MarkerPool>();
            }

            return _default;
        }
    }

    public void Awake()
    {
        _default = this;
        _markers = new Queue<Marker>();
        
        for (var i = 0; i < 8; i++) {
            var go = new GameObject(){name = "Marker"+i};
            go.transform.SetParent(transform);
            _markers.Enqueue(Marker.AddTo(go, _animationClip));
        }
    }

    private Marker GetMarker()
    {
        // Dequeue then re-enqueue rotates the queue, so markers stay pooled while in use and each
        // is handed out every eighth call.
        var marker = _markers.Dequeue();
        _markers.Enqueue(marker);
        
        return marker;
    }

    public void ShowMarker(Color color, Vector2 position)
    {
        var marker = GetMarker();
        marker.Place(position, color);
    }
    
    /// <summary>
    /// A finished marker is already in the queue, since GetMarker never removed it, so it is
    /// not added again.
    /// </summary>
    private void Return(Marker marker)
    {
        if (!_markers.Contains(marker)) {
            _markers.Enqueue(marker);
        }
    }
    
    public class Marker : MonoBehaviour
    {
        private AnimationPlayer _animPlayer;
        private AnimationClip _animationClip;
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Builds the marker's components on the given object; the sprite draws on the Preview
        /// sorting layer.
        /// </summary>
        public static Marker AddTo(GameObject go, AnimationClip animationClip)
        {
            var marker = go.AddComponent<Marker>();            
            marker._animPlayer = go.AddComponent<AnimationPlayer>();
            marker._animationClip = animationClip;
            marker._spriteRenderer = go.AddComponent<SpriteRenderer>();
            marker._spriteRenderer.sortingLayerName = RenderingLayer.Preview.SortingLayerName();

            return marker;
        }

        public void Update()
        {
            if (!_animPlayer.HasClip()) {
                Return();
            }
            
            _animPlayer.Play();
        }

        public void Place(Vector3 position, Color color)
        {
            transform.position = position;
            _spriteRenderer.color = color;
            _animPlayer.SetClip(_animationClip, false);
            // Re-enabling both the renderer and the component undoes what Return did, so the
            // marker shows and updates again.
            _spriteRenderer.enabled = true;

            enabled = true;
        }
        
        /// <summary>
        /// Hiding the sprite and disabling the component stops Update until the next Place.
        /// </summary>
        private void Return()
        {
            _spriteRenderer.enabled = false;
            enabled = false;
            Default.Return(this);
        }
    }
} 
