/*
 * A placeable corpse that shows the last frame of its "Die" animation for the current direction,
 * tinted by the owner's army color. AddTo builds one on an existing object: it sets the ground
 * sorting, adds a Colored component that defaults to magenta, moves the object to the corpse layer
 * and picks the first sprite. SetDirection and OnValidate pick the sprite again, and SetSprite
 * sets one directly.
 */
using System.Linq;
using UnityEngine;
using Animations;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using Entities.Components;
using Maps;
using Utils;

namespace Objects
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class DeadUnit : Placeable
    {
        [SerializeField]
        private string _identifier;
        public string Identifier { get { return _identifier; } }

        [SerializeField]
        private Direction _direction = Direction.None;
        public Direction Direction { get { return _direction; } }

        [SerializeField]
        private SpriteRenderer _spriteRenderer;
        [SerializeField]
        private RenderedConfig _renderedConfig;

        [SerializeField]
        private Colored _colored;

        public static DeadUnit AddTo(GameObject gameObject, string identifier, RenderedConfig renderedConfig, Material coloredMaterial)
        {
            DeadUnit deadUnit = gameObject.AddComponent<DeadUnit>();

            deadUnit._identifier = identifier;

            deadUnit._spriteRenderer = deadUnit.GetComponent<SpriteRenderer>();
            deadUnit._spriteRenderer.sortingLayerName = RenderingLayer.OnGround.SortingLayerName();
            deadUnit._spriteRenderer.sortingOrder = 50;

            // SetPlayer needs this Colored component, so it must exist before any player is
            // assigned.
            deadUnit._colored = Colored.AddTo(gameObject, Color.magenta, coloredMaterial);

            deadUnit.gameObject.layer = LayerMaskUtils.CorpseLayer();

            deadUnit._renderedConfig = renderedConfig;
            deadUnit.SetDirectionalSprite();

            return deadUnit;
        }

        public void SetDirection(Direction direction)
        {
            _direction = direction;
            SetDirectionalSprite();
        }

        public void SetPlayer(Player player)
        {
            // A null player falls back to magenta, the same color used at creation.
            Color color = player != null ? player.GetArmyColor() : Color.magenta;
            _colored.SetColorShift(color);
        }

        public void SetSprite(Sprite sprite, bool flipX)
        {
            if (_spriteRenderer.sprite != sprite)
                _spriteRenderer.sprite = sprite;
            _spriteRenderer.flipX = flipX;
        }

        /// <summary>
        /// Each lookup that fails (no config, no "Die" set, no clip for the direction) returns
        /// early and leaves the current sprite unchanged.
        /// </summary>
        private void SetDirectionalSprite()
        {
            if (_renderedConfig == null)
                return;

            AnimationSetData die = _renderedConfig.GetAnimationsCollection().AnimationSets.FirstOrDefault(x => x.AnimationSet.Name == "Die");

            if (die == null)
                return;

            AnimationClipData dieDirection = die.AnimationSet.Clips.FirstOrDefault(x => x.Direction == _direction);

            if (dieDirection == null)
                return;

            if (dieDirection.AnimationClip.Frames.Count > 0)
            {
                // The index Count - 1 picks the final frame, so the corpse holds the last pose of
                // the death clip.
                Sprite sprite = dieDirection.AnimationClip.GetFrameSprite(dieDirection.AnimationClip.Frames.Count - 1);
                if (_spriteRenderer.sprite != sprite)
                    _spriteRenderer.sprite = sprite;
                _spriteRenderer.flipX = _direction.FlipX();
            }
        }

        /// <summary>
        /// Editing the direction in the inspector updates the displayed sprite right away.
        /// </summary>
        private void OnValidate()
        {
            SetDirectionalSprite();
        }
    }
}
