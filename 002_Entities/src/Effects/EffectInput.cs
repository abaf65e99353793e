/*
 * Describes where an effect is shown. EffectSetup is the serialized design-time part. EffectInput
 * adds the concrete source and target for one use, as fixed points or as live objects.
 */
using UnityEngine;

namespace Effects
{
    [System.Serializable]
    public class EffectSetup
    {
        public EffectConfig Config;
        /// <summary>
        /// Distance the effect is pushed along the line between source and target;
        /// ParticleEffect.Place applies it.
        /// </summary>
        public float DirectionOffset;
        public EffectSetupDisplay Display;
        public bool BindObject;
    }
    
    public class EffectInput 
    {
        public EffectSetup EffectSetup;
        public Vector2 SourcePosition;
        public GameObject SourceEntity;
        public Vector2 TargetPosition;
        public GameObject TargetEntity;

        public EffectInput(EffectSetup effectSetup)
        {
            EffectSetup = effectSetup;
        }

        public Vector2 GetTargetPosition()
        {
            // A live entity wins over the stored point. A destroyed entity compares equal to null
            // in Unity, so the stored TargetPosition is used instead.
            if (TargetEntity != null)
                return TargetEntity.transform.position;
            return TargetPosition;
        }
        
        public Vector2 GetSourcePosition()
        {
            if (SourceEntity != null)
                return SourceEntity.transform.position;
            return SourcePosition;
        }
    }
}
