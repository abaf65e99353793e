/*
 * A concrete tile type that uses the AContextMutable behaviour without any changes.
 */
namespace MutableContexts.Tiles {
	public class Tile : AContextMutable {
	}
}
