using System.Collections.Generic;
using Pathfinding.Hex;

namespace GS.GSActions
{
    /// <summary>
    /// Moves the entity along the shortest hex path to a free hex within its reach (GSMovable's
    /// Distance, 3 hexes by default). While selected, the hexes in reach are highlighted.
    /// </summary>
    public class GSMoveAction : GSAction
    {
        private readonly List<GSMap.Hex> _highlighted = new List<GSMap.Hex>();

        private GSMovable Movable => GetComponent<GSMovable>();

        private GSPlaceable Placeable => GetComponent<GSPlaceable>();

        public override bool CanSelect()
        {
            return Movable != null && Placeable != null && Placeable.Node != null;
        }

        public override void OnSelected()
        {
            ClearHighlight();
            if (!CanSelect())
            {
                return;
            }

            _highlighted.AddRange(Movable.GetReachable());
            foreach (var hex in _highlighted)
            {
                hex.SetHighlighted(true);
            }
        }

        public override void OnCanceled()
        {
            ClearHighlight();
        }

        /// <summary>
        /// The hex must be free, other than the one the entity stands on, and within reach.
        /// </summary>
        public override bool Validate(GSMap.HexNode hexNode)
        {
            if (hexNode == null || !CanSelect() || hexNode == Placeable.Node || hexNode.IsBlocked(null))
            {
                return false;
            }

            return HexGraph.Default.GetReachable(Placeable.Node, Movable.Distance).Contains(hexNode);
        }

        public override void OnPerform(GSMap.HexNode hexNode)
        {
            var path = HexGraph.Default.GetPath(Placeable.Node, hexNode);
            if (path.nodes.Count > 0)
            {
                Movable.SetPath(path);
            }

            Done();
        }

        public override void Done()
        {
            ClearHighlight();
        }

        private void ClearHighlight()
        {
            foreach (var hex in _highlighted)
            {
                if (hex != null)
                {
                    hex.SetHighlighted(false);
                }
            }

            _highlighted.Clear();
        }
    }
}
