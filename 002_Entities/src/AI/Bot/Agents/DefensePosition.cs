/*
 * Marks a defense point whose Severity is the count of enemies within 10 units, clamped to 3
 * through 15: none gives 3, twenty give 15.
 */
using System.Linq;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using UnityEngine;

namespace AI.Bot.Agents {
  public class DefensePosition {
    public Vector2 Position;
    public int Severity;

    public DefensePosition (Vector2 position) => Position = position;

    public void CalculateSeverity(Player player) {
      Severity = Mathf.Clamp(AIUtils.GetEnemiesInRadius(player, Position, 10).Count(), 3, 15);
    }
  }
}
