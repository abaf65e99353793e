/*
 * On construction, registers Extracted as the extraction callback on the Extractive of every
 * GameObject tagged Mine. GetControlledMines returns a new empty list on each call.
 */
using System.Collections.Generic;
using Supplies;
using UnityEngine;

namespace AI.Bot.Utils
{
    public class ResourceMap
    {
        private List<Extractive> _mines;

        public ResourceMap(Player player)
        {
            var mines = GameObject.FindGameObjectsWithTag("Mine");
            foreach (var mine in mines)
            {
                mine.GetComponent<Extractive>().AddExtractedDelegate(Extracted);
            }
        }

        public List<Extractive> GetControlledMines()
        {
            return new List<Extractive>();
        }

        private void _addMine()
        {
        }

        public void Extracted(Extractive extractive)
        {
        }
    }
}
