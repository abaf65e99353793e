/*
 * Describes the footprint a building needs. Grid holds the required BuildableOn kind for each
 * cell, laid out as width columns of Grid.Count / width cells each. CheckBasemapConflicts places
 * the footprint with its corner at onNode and returns every on-map node whose buildable kind
 * differs or that already holds a ground-layer GridConfined object.
 */
namespace Entities.Buildings
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using Maps;
    using MutableContexts;
    using Placeables;
    using UnityEngine;

    [Serializable]
    public class BaseMapConfig
    {
        [SerializeField, UsedImplicitly]
        public List<BuildableOn> Grid;

        public List<Node> CheckBasemapConflicts(int width, Node onNode, Map map)
        {
            List<Node> list = new List<Node>();
            // Integer division: 12 entries with width 3 give 4 rows, and any leftover entries are
            // never read. Width must be positive.
            int num = this.Grid.Count / width;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    // Each i block holds num cells, so the index is i × num + j.
                    BuildableOn wantOn = this.Grid[(i * num) + j];
                    Node node = map.GetNode(i + onNode.X, j + onNode.Y);
                    // Nodes off the map come back null and are skipped rather than reported as
                    // conflicts.
                    if (node != null)
                    {
                        if ((map.GetBuildableOn(node) != wantOn) || node.Has<GridConfined>(Layer.Ground, LayerLevel.Object))
                        {
                            list.Add(node);
                        }
                    }
                }
            }
            return list;
        }
    }
}
