/*
 * Uses a RenderingLayer member's identifier text as the sorting layer name.
 */
namespace Utils {
    public static class RenderingLayerExtensions {
        public static string SortingLayerName(this RenderingLayer enumValue) {
            return enumValue.ToString();
        }
    }
}
