// Stand-in for the Unity engine: UnityEngine.SocialPlatforms.Range, a span of ranks (first and count).
namespace UnityEngine.SocialPlatforms
{
    public struct Range
    {
        public int from;
        public int count;

        public Range(int fromValue, int valueCount)
        {
            from = fromValue;
            count = valueCount;
        }
    }
}
