/*
 * Builds a placeable object's components on the GameObject that the base Create makes. OnCreate
 * reuses or adds a Placeable, confines it to the grid when a size is set, adds a collision base
 * and finally an animation. The collider's shape is chosen from the serialized fields, and
 * PostCreate adds nothing after OnCreate.
 */
using Placeables;
using UnityEngine;
using Utils;
using Animated = Entities.Components.Animated;
using LayerMask = UnityEngine.LayerMask;

namespace Configuration
{
    [CreateAssetMenu(menuName = "Units/PlaceableConfig")]
    public class PlaceableConfig : Configuration
    {
        [SerializeField] 
        public GridConfinedSize GridConfinedSize;
        [SerializeField]
        public bool IsAnimated;
        [SerializeField] 
        public RenderedCollectionConfig RenderedCollectionConfig;
        public Mask ColliderMask;

        public bool HasCollisionBase = true;

        public bool AffectsPathfinding = true;
        public float ColliderWidth = 1;
        public float ColliderHeight = 1;
        public float ColliderRadius = 0.8f;

        public Vector2 ColliderOffset = new Vector2(0, 0);

        protected override void OnCreate(GameObject go, Configuration defaultConfiguration, AssetData assetData)
        {
            var placeable = go.GetComponent<Placeable>();
            if (placeable == null) placeable = go.AddComponent<Placeable>();

            // A zero size means the object takes no grid cells, so no GridConfined component is
            // added.
            if (GridConfinedSize != GridConfinedSize.Zero)
            {
                GridConfined.AddTo(go, GridConfinedSize, Maps.LayerLevel.Object);
            }

            if (HasCollisionBase)
            {
                CreateCollider(go);
            }

            if (!IsAnimated)
            {
                return;
            }

            // This check comes after the collider is built, so a throw here leaves the object with
            // its Placeable and collider already attached.
            if (RenderedCollectionConfig == null)
            {
                throw new System.Exception("There is no rendered collection config");

            }
            Animated.AddTo(placeable, RenderedCollectionConfig.GetConfig());
        }

        protected override void PostCreate(GameObject gameObject, Configuration defaultConfiguration,
            AssetData assetData)
        {
            
        }

        protected virtual void CreateCollider(GameObject go)
        {
            // An existing Base component means a collision base is already set up, so no second
            // collider is added.
            if (go.GetComponent<Base>() != null)
            {
                return;
            }

            // Radius wins over width and height: with the default 0.8 a circle is built, and only
            // a radius of zero or less gives a box of ColliderWidth by ColliderHeight, which is 1
            // by 1 by default.
            if (ColliderRadius > 0)
            {
                var circleCollider2D = go.AddComponent<CircleCollider2D>();
                circleCollider2D.radius = ColliderRadius;
                Debug.Log(circleCollider2D.radius);
                circleCollider2D.offset = ColliderOffset;
            
                CircleBase.AddTo(go, circleCollider2D, ColliderMask, AffectsPathfinding);
            }
            else
            {
                var boxCollider2D = go.AddComponent<BoxCollider2D>();
                boxCollider2D.size = new Vector2(ColliderWidth, ColliderHeight);
                boxCollider2D.offset = ColliderOffset;
            
                SquareBase.AddTo(go, boxCollider2D,ColliderMask, AffectsPathfinding);
            }
        }
    }
}
