/*
 * Asset that reports whether an entity's ID matches the ID of any listed product; an empty list
 * gives false.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Configuration.Product;
using Entities;
using UnityEngine;

namespace Abilities.Spells
{
    [CreateAssetMenu(menuName = "Evaluator/Upgrade")]
    public class UpgradeEvaluator : ScriptableObject
    {
        public List<Product> Products;

        public bool Evaluate(Entity entity)
        {
            return Products.Any(p => p.ID == entity.ID);
        }
    }
}
