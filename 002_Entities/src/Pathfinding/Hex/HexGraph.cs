/*
 * Searches a graph of hex nodes, reached through a scene singleton. GetReachable spreads outward
 * from a start node, adds up the MovementObstruction of each node it enters, and stops once the
 * total exceeds a budget. GetPath runs a best-first search with a step cost of 1 and a
 * straight-line estimate to the goal, and tints searched tiles green until it returns. Both
 * methods reuse the public openSet and closedSet lists, and GetPath also writes G and F onto the
 * nodes, so each call overwrites the previous call's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GS.GSMap;
using UnityEngine;



namespace Pathfinding.Hex {

	public class HexGraph : MonoBehaviour {
		static HexGraph _default;
		public static HexGraph Default {
			get {
				// Falls back to a scene search when no instance has been cached.
				if (_default == null) {
					_default = FindObjectOfType<HexGraph>();
				}
				return _default;
			}
		}

		[SerializeField]
		protected List<HexNode> m_Nodes = new List<HexNode>();
		
		public virtual List<HexNode> Nodes {
			get {
				return this.m_Nodes;
			}
		}

		public List<HexNode> closedSet = new List<HexNode>();
		public List<HexNode> openSet = new List<HexNode>();
        public List<HexNode> floodSet = new List<HexNode>();
        public Dictionary<HexNode, float> distances = new Dictionary<HexNode, float>();

        /// <summary>
        /// Returns closedSet itself, which includes start and is cleared by the next GetReachable
        /// or GetPath call.
        /// </summary>
        public virtual List<HexNode> GetReachable(HexNode start, int maxDistance) {
			closedSet.Clear();
			openSet.Clear();
            floodSet.Clear();
            distances.Clear();
			if (start == null) {
				throw new System.ArgumentNullException();
			}
			

            openSet.Add(start);
            distances.Add(start, 0);

            int i = 0;
			while ( openSet.Count > 0 ) {
                // Expands the cheapest open node first; the whole list is re-sorted on each pass.
                openSet.Sort((node, hexNode) => distances[node].CompareTo(distances[hexNode]));
                var current = openSet.First();
                var currentDistance = distances[current];

                openSet.Remove(current);
                closedSet.Add(current);

                foreach (var hexNode in current.Connections) {
                    if (closedSet.Contains(hexNode)) {
                        continue;
                    }

                    // A node keeps the cost it got when first found; a cheaper route found later
                    // does not replace it.
                    if (openSet.Contains(hexNode)) {
                        continue;
                    }

                    if (hexNode.IsBlocked(null)) {
                        continue;
                    }


                    // The cost adds the obstruction of the node being entered: with obstruction 1
                    // on every node and maxDistance 3, nodes up to three steps away are kept.
                    var distance = currentDistance + hexNode.MovementObstruction();
                    if (distance > maxDistance) {
                        continue;
                    }

                    distances.Add(hexNode, distance);
                    openSet.Add(hexNode);
                }
            }
			return closedSet;
		}

		public virtual HexPath GetPath (HexNode start, HexNode end) {

			closedSet.Clear();
			openSet.Clear();
			if (start == null || end == null) {
				throw new System.ArgumentNullException();
			}

			HexPath p = new HexPath();

			// When start and end are the same node, a one-node path is returned at once.
			if (start == end) {
				p.nodes.Add(start);
				return p;
			}

			openSet.Add(start);

			// Only start's scores are reset here; other nodes get G and F when this call first
			// reaches them.
			start.G = 0;
			start.F = 0;

			Dictionary<HexNode, HexNode> dad = new Dictionary<HexNode, HexNode>();
			Dictionary<SpriteRenderer, Color> tinted = new Dictionary<SpriteRenderer, Color>();
			
			int i = 0;
			while ( openSet.Count > 0) {
				i++;
				// Stops after 5000 expansions and returns the path as it stands, which is empty
				// when the goal was not reached.
				if (i > 5000) {
					Debug.Log("Too many. there is cycle somewhere");
					break;
				}
				
				openSet.Sort((node, hexNode) => node.F.CompareTo(hexNode.F));
				var current = openSet.First();
				openSet.Remove(current);
				closedSet.Add(current);
				
				if( current == end ) {
					// Walks parent links back from end, inserting each node at the front; start
					// has no parent entry, so the path runs from the node after start up to end.
					while (dad.ContainsKey(current)) {
						p.nodes.Insert(0, current);
						if (dad[current] == current) {
							break;
						}
						current = dad[current];
					}
					break;
				}

				foreach (var node in current.Connections) {
					if (node.IsBlocked(null)) {
						continue;
					}
					if (closedSet.Contains(node)) {
						continue;
					}

					// Every move costs 1 regardless of terrain.
					var tentative_g = current.G + 1f;

					if (!openSet.Contains(node)) {
						openSet.Add(node);
					} else {
						// The node is already open with an equal or lower G, so its existing
						// parent is kept.
						if (tentative_g >= node.G) {
							continue;
						}
					}

					dad[node] = current;
					// Tints the parent's tile, storing its colour from the first time it is seen
					// so the loop after the search can restore it.
					var tintRenderer = dad[node].Tile.GetComponent<SpriteRenderer>();
					if (!tinted.ContainsKey(tintRenderer)) {
						tinted[tintRenderer] = tintRenderer.color;
					}
					tintRenderer.color = Color.green;

					node.G = tentative_g;
					// F = G + straight-line distance to end; for example, G 2 and a goal 3 units
					// away give F 5.
					node.F = node.G + Vector2.Distance(node.Position, end.Position);
				}
			}
			
			foreach (var entry in tinted) {
				entry.Key.color = entry.Value;
			}
			return p;
		}

    }

    public class HexPath
    {
		protected float m_Length;
        protected List<HexNode> m_Nodes = new List<HexNode>();
		private List<Vector2> _points = new List<Vector2>();
		
        public virtual List<HexNode> nodes {
			get {
				return this.m_Nodes;
			}
		}

        public List<Vector2> Points {
            get {
				// Points are built from nodes only while the cached list is empty, so nodes added
				// after the first read are not included.
				if (this._points.Count == 0)
					foreach (var node in this.nodes) {
						this._points.Add(node.Position);
					}

                return this._points;
            }
        }
		
		public virtual float Length {
			get {
				return this.m_Length;
			}
		}
	}
}
