/*
 * Placeable decoration whose sprite sorting order is either recomputed every frame and on weight
 * changes, or fixed to Sorting when BlockSorting is set.
 */
using UnityEngine;

public class Decoration : Placeable
{
    public int Weight;
    public int Sorting;
    public bool BlockSorting;

    protected override void Start()
    {
        base.Start();
        // Weight always restarts at zero when the object starts.
        Weight = 0;
        if (!BlockSorting)
        {
            UpdateSortingOrder();
        }
        if (BlockSorting)
        {
            GetComponent<SpriteRenderer>().sortingOrder = Sorting;
        }
    }

    public virtual void Update()
    {
        if (!BlockSorting)
		{
			UpdateSortingOrder();
		}
    }

    public void SetWeight(int weight)
    {
        Weight = weight;
        if (!BlockSorting)
        {
            UpdateSortingOrder();
        }
    }
}
