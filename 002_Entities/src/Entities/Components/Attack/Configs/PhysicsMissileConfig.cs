/*
 * Variant of MissileConfig that builds a PhysicsMissile. The missile also gets the asset's
 * TargetValidator and DestroyOnCollision, plus a trigger CircleCollider2D of radius 0.6 on layer
 * 21. The base construction steps are repeated here rather than reached through the base method,
 * so a change to MissileConfig.CreateMissile does not carry over.
 */
using System.Runtime.CompilerServices;
using Configuration;
using Configuration.Entities;
using Services;
using UnityEngine;
using Utils;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "Missile/Physics")]
    public class PhysicsMissileConfig : MissileConfig
    {
        public TargetValidator TargetValidator;
        public bool DestroyOnCollision = true;

        public override Missiles.Missile CreateMissile(MissilePool pool)
        {
            var goMissile = new GameObject(name);
            goMissile.transform.SetParent(pool.gameObject.transform);
            var missile = goMissile.AddComponent<Missiles.PhysicsMissile>();
            missile.TargetValidator = TargetValidator;
            missile.DestroyOnCollision = DestroyOnCollision;
            missile.MissileConfigName = name;
            // Reciprocal of the move speed, as in MissileConfig.
            missile.Speed = 1f / _moveSpeed;
            missile.TrailEffect = TrailEffect;
            missile.DestructEffect = DestructEffect;

            missile.Scale(_scale);
            
            // As a trigger, the collider raises overlap events instead of making physical contact.
            CircleCollider2D collider = missile.gameObject.AddComponent<CircleCollider2D>();
            collider.radius = 0.6f;
            collider.isTrigger = true;
            missile.gameObject.layer = 21;

            var sprite = goMissile.AddComponent<SpriteRenderer>();
            sprite.sortingLayerName = Utils.RenderingLayer.AboveLand.SortingLayerName();

            // Kinematic with discrete detection, the same as in MissileConfig.
            var rigid = goMissile.AddComponent<Rigidbody2D>();
            rigid.bodyType = RigidbodyType2D.Kinematic;
            rigid.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
            missile.RigidBody = rigid;

            Animated.AddTo(missile, RenderConfig);
            
            if (AudioConfig)
            {
                Components.Audio.AAudible.AddTo(missile.gameObject, AudioConfig);
            }

            return missile;
        }
    }
}
