/*
 * Rebuilds a grid of baked tiles under a parent object from a serialized list of tile data. It
 * creates one instance per entry through a delegate supplied by the caller.
 */
using Configuration.Tiles;
using MutableContexts;
using UnityEngine;

namespace Maps
{
    [RequireComponent(typeof(Map))]
    public class BakeMap : MonoBehaviour
    {
        [SerializeField] private GameObject _bakeParentGameObject;

        [SerializeField] public int Columns;
        [SerializeField] public int Rows;
        [SerializeField] public int BakeSize;
        [SerializeField] public BakedSprite[] BakeSprites = new BakedSprite[0];
        
        public void Init(MutableMap.CreateAContextMutableInstanceDelegate createAContextMutableInstanceDelegate, EnvironmentConfig environmentConfig)
        {
            // Existing baked children are removed first so repeated calls do not stack copies.
            Clear();
            for(var index = 0; index < BakeSprites.Length; index++)
            {
                var bakeSprite = BakeSprites[index];
                // Entries fill each column before moving to the next: with Rows 4 and BakeSize 8,
                // index 5 gives column 1, row 1 and a centre of (12, 12).
                var col = Mathf.Floor(index / Rows);
                var row = index % Rows;
                var position = new Vector2(col * BakeSize, row * BakeSize) + new Vector2(BakeSize / 2f, BakeSize / 2f);
                var obj = createAContextMutableInstanceDelegate(position, environmentConfig);
                var bake = obj.GetComponent<AContextMutable>();
                bake.transform.position = position;
                bake.transform.SetParent(_bakeParentGameObject.transform);
                bake.SetData(bakeSprite.TileData, null, false);
            }
        }

        public void Clear()
        {
            while (_bakeParentGameObject.transform.childCount > 0)
            {
                // DestroyImmediate removes the child now; a deferred Destroy would leave
                // childCount unchanged and this loop would never end.
                DestroyImmediate(_bakeParentGameObject.transform.GetChild(0).gameObject);
            }
        }
    }
}
