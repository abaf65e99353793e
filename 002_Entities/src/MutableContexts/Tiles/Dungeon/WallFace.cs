/*
 * When Start runs, Layer becomes Ground regardless of the serialized value.
 */
using Maps;

namespace MutableContexts.Tiles.Dungeon {
	public class WallFace : Tile {
		public void Start() {
			Layer = Layer.Ground;
		}
	}
}
