/*
 * Serializable inspector data pairing an animation Name with a FinishPauseSeconds value, both read
 * implicitly elsewhere.
 */
using System;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using UnityEngine;

namespace Entities.Components.Attack
{
    [Serializable]
    public class AttackMethodAnimation
    {
        [SerializeField] [UsedImplicitly] public string Name;

        [SerializeField] [UsedImplicitly] public float FinishPauseSeconds;
    }
}
