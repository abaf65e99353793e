/*
 * A Unity asset, created from the AI/AttackGroups menu, that holds a tech tree reference and the
 * list of squad templates, and enumerates those templates directly.
 */
using System.Collections;
using System.Collections.Generic;
using Dependencies;
using UnityEngine;
using Utils.PropertyAttributes;

namespace AI.Bot.Configs {
    [CreateAssetMenu(menuName = "AI/AttackGroups")]
    public class SquadTemplates : ScriptableObject, IEnumerable<SquadTemplate> {
        public TechTree TechTree;

        [SquadTemplate]
        public List<SquadTemplate> Templates = new List<SquadTemplate>();

        public IEnumerator<SquadTemplate> GetEnumerator() {
            return Templates.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
