/*
 * Places an elevated sprite on a map layer, gives it a unique id created on first read, and on
 * Start sets the sprite's sorting order from its position and elevation.
 */
using UnityEngine;

public class Placeable : Elevated, IIdentifiable
{
    public Maps.Layer Layer;
    public int SortingOffset;

    private string _uid;

    public string Uid
    {
        // A new id is generated only when none has been assigned, and it is kept for later reads.
        get => _uid ?? (_uid = Pathfinding.Util.Guid.NewGuid().ToString());
        set => _uid = value;
    }

    protected virtual void Start()
    {
        UpdateSortingOrder();
    }

    public virtual int UpdateSortingOrder()
    {
        CalculateElevation();
        var sprite = GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            // Example: position (0,0), sprite size (1,1), offset 0, elevation 0 gives -(0-0.5)*200
            // + (0+0.5)*10 = 105, plus 24000 = 24105. A lower bottom edge sorts higher, and each
            // elevation step adds 600.
            sprite.sortingOrder = (int) (-(transform.position.y - sprite.bounds.size.y / 2) * 200
                + ((transform.position.x + sprite.bounds.size.x / 2) * 10
                   + SortingOffset + Elevation * 600)) + 24000;

            return sprite.sortingOrder;
        }

        return 0;
    }
}
