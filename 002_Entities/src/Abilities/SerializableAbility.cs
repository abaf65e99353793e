/*
 * A serializable ability stores only the full name of an executor type and one Unity object. It
 * forwards each IAbility call to an executor of that type, created on first use, and passes itself
 * so the executor can read Data1. An empty type name marks a null ability, and members then return
 * a neutral value instead of reaching the executor. SerializedAbilityExecutor declares the display
 * and action methods as abstract and supplies permissive defaults that concrete executors
 * override.
 */
using System;
using System.Linq;
using AI;
using Configuration;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Abilities
{
    [Serializable]
    public class SerializableAbility : IAbility
    {
        /// <summary>
        /// Full type name of the executor, e.g. "Abilities.ProduceUnitAbility"; an empty value
        /// means no ability.
        /// </summary>
        [SerializeField, UsedImplicitly]
        private string _type;
        [SerializeField, UsedImplicitly]
        private UnityEngine.Object _data1;

        /// <summary>
        /// Unity does not serialize this private field because it lacks SerializeField, so after
        /// loading it is rebuilt on first use.
        /// </summary>
        private SerializedAbilityExecutor _executor;

        /// <summary>
        /// Private, so abilities built in code go through Create&lt;T&gt;.
        /// </summary>
        private SerializableAbility(Type type)
        {
            _type = type.FullName;
        }

        public UnityEngine.Object Data1 { get { return _data1; } }

        public string Identifier
        {
            // Falls back to the stored type name when the executor returns no identifier; a null
            // ability has a null identifier.
            get { return IsNull() ? null : GetExecutor().GetIdentifier(this) ?? _type; }
        }

        public Category Category { get { return Category.None; } }
        public bool Default { get { return false; } }
        public bool ActionSetup { get { return false; } }
        public VoiceResponse VoiceResponse { get { return VoiceResponse.Command; } }
        public AbilityGroupable AbilityGroupable 
        { 
            // Executors that return null here, as the base class does, are treated as Single.
            get { return IsNull() ? AbilityGroupable.Single : (GetExecutor().GetAbilityGroupable(this) ?? AbilityGroupable.Single); }
        }
        public bool RequiresInput
        {
            get { return !IsNull() && GetExecutor().GetRequiresInput(this); }
        }
        public bool ResetToDefault { get { return true; } }

        public bool IsClickable { get { return true; } }

        public static SerializableAbility Create<T>(params UnityEngine.Object[] data) where T : SerializedAbilityExecutor
        {
            // Only the first data object is kept; extra ones are dropped, and a null or empty
            // array leaves Data1 null.
            var ability = new SerializableAbility(typeof(T)) { _data1 = data != null ? data.FirstOrDefault() : null };
            return ability;
        }

        public bool IsNull()
        {
            return string.IsNullOrEmpty(_type);
        }

        public string GetLabel(AbilityMeta meta)
        {
            return IsNull() ? null : GetExecutor().GetLabel(meta, this);
        }

        public string GetDescription(AbilityMeta meta)
        {
            return IsNull() ? null : GetExecutor().GetDescription(meta, this);
        }

        public Icon GetSprite(AbilityMeta meta)
        {
            return IsNull() ? null : GetExecutor().GetSprite(meta, this);
        }

        public AbilityValidation Activate(AbilityMeta meta)
        {
            return IsNull() ? null : GetExecutor().Activate(meta, this);
        }

        public AbilityValidation Perform(AbilityMeta meta)
        {
            return IsNull() ? null : GetExecutor().Perform(meta, this);
        }

        public AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return IsNull() ? null : GetExecutor().Perform(meta, position, hits, hitCount, this);
        }

        public bool CanShow(AbilityMeta meta)
        {
            return !IsNull() && GetExecutor().CanShow(meta, this);
        }

        public bool CanUse(AbilityMeta meta)
        {
            return !IsNull() && GetExecutor().CanUse(meta, this);
        }

        public int GetWeight(AbilityMeta meta)
        {
            return IsNull() ? 0 : GetExecutor().GetWeight(meta, this);
        }

        private SerializedAbilityExecutor GetExecutor()
        {
            if (IsNull()) return null;
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib; an unresolved name yields null.
            var type1 = Type.GetType(_type);
            if (type1 == null) return null;
            // One executor is created per ability instance through its parameterless constructor,
            // then reused.
            return _executor ?? (_executor = (SerializedAbilityExecutor)Activator.CreateInstance(type1));
        }

        public void VisualResponse(AbilityCollector owner, ParameterBag bag)
        {
            if (IsNull()) return;
            GetExecutor().VisualResponse(owner, bag, this);
        }

        public bool HasRequisites(AbilityMeta meta)
        {
            // A null ability counts as having its requisites and as cooled down, so it does not
            // block on these checks.
            return IsNull() || GetExecutor().HasRequisites(meta, this);
        }

        public bool IsCooledDown(AbilityMeta meta)
        {
            return IsNull() || GetExecutor().IsCooledDown(meta, this);
        }

        public float GetCooldownPercentage(AbilityMeta meta)
        {
            return IsNull() ? 0f : GetExecutor().GetCooldownPercentage(meta, this);
        }

        public void SetCooldownPercentage(AbilityMeta meta, float percentage)
        {
            if (IsNull()) return;
            GetExecutor().SetCooldownPercentage(meta, percentage, this);
        }

        public void CollectData(AbilityMeta meta, AbilityGroupData data)
        {
            if (IsNull()) return;
            GetExecutor().CollectData(meta, data, this);
        }

        public void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
            if (IsNull()) return;
            GetExecutor().OnAttached(owner, meta, this);
        }

        public void OnDetached(AbilityCollector owner, AbilityMeta meta)
        {
            if (IsNull()) return;
            GetExecutor().OnDetached(owner, meta, this);
        }

        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            if (IsNull()) return;
            GetExecutor().UpdateCursor(meta, data, cursorControl, position, hits, hitCount, this);
        }

        public void Interrupted()
        {
            if (IsNull()) return;
            GetExecutor().Interrupted(this);
        }

        public void Failed()
        {
            if (IsNull()) return;
            GetExecutor().Failed(this);
        }

        public void Finished()
        {
            if (IsNull()) return;
            GetExecutor().Finished(this);
        }

        public bool IsExecutor<T>() where T : SerializedAbilityExecutor
        {
            // Compares exact full names, so a subclass of T does not match.
            return typeof (T).FullName == _type;
        }

        public static bool IsSerializableAbilityOfType<T>(IAbility ability) where T : SerializedAbilityExecutor
        {
            var serializableAbility = ability as SerializableAbility;
            return serializableAbility != null && typeof(T).FullName == serializableAbility._type;
        }
    }

    /// <summary>
    /// Concrete executors need a public parameterless constructor because GetExecutor creates them
    /// with Activator.CreateInstance; per-ability data arrives through the SerializableAbility
    /// argument.
    /// </summary>
    public abstract class SerializedAbilityExecutor
    {
        public abstract Icon GetSprite(AbilityMeta meta, SerializableAbility unityObject);
        public abstract string GetLabel(AbilityMeta meta, SerializableAbility unityObject);
        public abstract string GetDescription(AbilityMeta meta, SerializableAbility unityObject);

        public abstract AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializedData);
        public abstract AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializedData);
        public abstract AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializedData);

        protected SerializedAbilityExecutor()
        {
        }

        public virtual string GetIdentifier(SerializableAbility serializableAbility)
        {
            // Null lets SerializableAbility fall back to the stored type name.
            return null;
        }

        public virtual AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return null;
        }

        public virtual bool GetRequiresInput(SerializableAbility serializableAbility)
        {
            return false;
        }

        /// <summary>
        /// The defaults show and allow every ability, weight it 0, and report requisites met and
        /// cooldown complete; executors override these to restrict.
        /// </summary>
        public virtual bool CanShow(AbilityMeta meta, SerializableAbility unityObjec)
        {
            return true;
        }

        public virtual bool CanUse(AbilityMeta meta, SerializableAbility unityObjec)
        {
            return true;
        }

        public virtual int GetWeight(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return 0;
        }

        public virtual void VisualResponse(AbilityCollector owner, ParameterBag bag, SerializableAbility serializableAbility)
        {
        }

        public virtual bool HasRequisites(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return true;
        }

        public virtual bool IsCooledDown(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return true;
        }

        public virtual float GetCooldownPercentage(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return 0f;
        }

        public virtual void SetCooldownPercentage(AbilityMeta meta, float percentage, SerializableAbility serializableAbility)
        {
        }

        public virtual void CollectData(AbilityMeta meta, AbilityGroupData data, SerializableAbility serializableAbility)
        {
        }

        public virtual void OnAttached(AbilityCollector owner, AbilityMeta meta, SerializableAbility serializableAbility)
        {
        }

        public virtual void OnDetached(AbilityCollector owner, AbilityMeta meta, SerializableAbility serializableAbility)
        {
        }

        public virtual void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
        }

        public virtual void Interrupted(SerializableAbility serializableAbility)
        {
        }

        public virtual void Failed(SerializableAbility serializableAbility)
        {
        }

        public virtual void Finished(SerializableAbility serializableAbility)
        {
        }
    }
}
