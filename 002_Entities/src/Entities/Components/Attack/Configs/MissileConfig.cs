/*
 * Builds a missile GameObject from an asset, parented under the given pool's object. It adds a
 * Missile component with speed, effects and scale from the asset, then a sprite renderer on an
 * above-land sorting layer and a kinematic Rigidbody2D. Animation comes from RenderConfig, and
 * audio is added only when an AudioConfig is set.
 */
using System.Runtime.CompilerServices;
using Configuration;
using Configuration.Entities;
using Effects;
using Missiles;
using Services;
using UnityEngine;
using Utils;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "Missile/Basic")]
    public class MissileConfig : ScriptableObject
    {
        public RenderedConfig RenderConfig;
        public AudioConfig AudioConfig;
        public EffectConfig TrailEffect;
        public EffectConfig DestructEffect;
        [SerializeField]
        protected float _moveSpeed = 15f;

        [SerializeField]
        protected float _scale = 1f;

        public virtual Missile CreateMissile(MissilePool pool)
        {
            var goMissile = new GameObject(name);
            goMissile.transform.SetParent(pool.gameObject.transform);
            var missile = goMissile.AddComponent<Missile>();
            missile.MissileConfigName = name;
            // Speed stores the reciprocal of the move speed: _moveSpeed 15 gives about 0.067.
            // AdjustedSpeed starts out equal, and it is the value RangedMethod varies.
            missile.Speed = 1f / _moveSpeed;
            missile.AdjustedSpeed = missile.Speed;
            missile.TrailEffect = TrailEffect;
            missile.DestructEffect = DestructEffect;

            missile.Scale(_scale);
            
            var sprite = goMissile.AddComponent<SpriteRenderer>();
            sprite.sortingLayerName = Utils.RenderingLayer.AboveLand.SortingLayerName();

            var rigid = goMissile.AddComponent<Rigidbody2D>();
            // Kinematic, so the body is moved by code rather than by forces.
            rigid.bodyType = RigidbodyType2D.Kinematic;
            rigid.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            missile.RigidBody = rigid;

            Animated.AddTo(missile, RenderConfig);

            // Unity's bool conversion treats a missing asset as false, which makes audio optional.
            if (AudioConfig)
            {
                Components.Audio.AAudible.AddTo(missile.gameObject, AudioConfig);
            }
            
            return missile;
        }
    }
}
