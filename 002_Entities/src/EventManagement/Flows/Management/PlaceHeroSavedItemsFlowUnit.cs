/*
 * Recreates a hero's saved backpack items on the ground around a placeholder. It loads the current
 * campaign save and finds the saved entity for the chosen level whose name matches the hero
 * product label. For each backpack item, it spawns the item prefab and puts it at the first ring
 * position where it fits. GetPositionOnCircle supplies the candidate ring. Used positions are
 * removed so items never share one, and an item with no fitting position is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Inventory.Configs;
using Maps;
using Placeables;
using Serialization;
using Services;
using UnityEngine;
using Utils;
using LevelEntitySave = Serialization.LevelEntitySave;

namespace EventManagement.Flows.Management
{
    public class PlaceHeroSavedItemsFlowUnit : FlowUnit
    {
        [SerializeField]
        private HeroProduct _heroProduct;

        [SerializeField]
        private int _level;

        [SerializeField]
        private FlowPlaceholder _placeholder;

        /// <summary>
        /// This is the ring distance beyond the item size; values under 0.1 are raised to 0.1
        /// inside GetPositionOnCircle.
        /// </summary>
        [SerializeField]
        private float _distance = 0.5f;

        protected override void OnExecute()
        {
            if (_heroProduct != null && _placeholder != null)
            {
                CampaignSave save = CampaignSave.LoadCurrent();

                // With no save, an empty list stands in and no items are placed.
                List<LevelEntitySave> saveds = save != null ? save.GetLevelSavedEntities(_level) : new List<LevelEntitySave>();

                LevelEntitySave heroSaved = saveds.FirstOrDefault(es => es.Name == _heroProduct.Label);

                if (heroSaved != null)
                {
                    List<Vector2> positionsOnCircle = GetPositionOnCircle(0.3f, _placeholder.transform.position, _distance, 0f);

                    foreach (string itemName in heroSaved.BackpackItems)
                    {
                        // Item names with no matching config are skipped.
                        ItemConfig itemConfig = ZallaraGameAssetProvider.Default.GetItemConfigNamed(itemName);

                        if (itemConfig == null)
                            continue;

                        Placeable placeable = UnityEngine.Object.Instantiate(itemConfig.ItemPrefab).GetComponent<Placeable>();
                        // The instance takes the prefab's name instead of Unity's
                        // "(Clone)"-suffixed instance name.
                        placeable.name = itemConfig.ItemPrefab.name;

                        // FirstOrDefault returns Vector2.zero when no position fits, so zero is
                        // read as "no room".
                        Vector2 position = positionsOnCircle.FirstOrDefault(p => placeable.GetComponent<Base>().FitsOnPosition(p, Mask.Item.GetMask(), 0f));

                        if (position != Vector2.zero)
                        {
                            Map.Default.Place(placeable, position);
                            // Takes the used point off the list so the next item looks elsewhere.
                            positionsOnCircle.RemoveAll(p => p == position);
                        }
                        else
                        {
                            // The unplaced instance is destroyed so no stray object is left
                            // behind.
                            UnityEngine.Object.Destroy(placeable.gameObject);
                        }
                    }
                }
            }

            Started();
            Ended();
        }

        /// <summary>
        /// Builds candidate points on a circle of radius size plus distance around center, stepping
        /// alternately to either side of fromAngle. Example: size 0.3 and distance 0.5 give d = 0.8
        /// and a step of 57.29578 × sin(0.375) ≈ 21 degrees. The loop runs while c &lt; 360/21 ≈
        /// 17.1, producing 18 points at angles −21, +42, −63, +84 and so on.
        /// </summary>
        private static List<Vector2> GetPositionOnCircle(float size, Vector2 center, float distance, float fromAngle)
        {
            List<Vector2> vectors = new List<Vector2>();
            int c = 0;
            int direction = 1;
            var d = size + Mathf.Max(0.1f, distance);
            float angleBetweenUnits = 57.29578f * Mathf.Sin(size / d);

            while (c < 360f / angleBetweenUnits)
            {
                direction *= -1;
                c++;
                float angle = fromAngle + c * angleBetweenUnits * direction;
                // The angle is measured from +y, with sine on x and cosine on y, so 0 degrees
                // points straight up and 90 degrees points along +x.
                var pos = new Vector2(center.x + d * Mathf.Sin(angle * Mathf.Deg2Rad), center.y + d * Mathf.Cos(angle * Mathf.Deg2Rad));
                vectors.Add(pos);
            }

            return vectors;
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            return _heroProduct != null && _placeholder != null;
        }
    }
}
