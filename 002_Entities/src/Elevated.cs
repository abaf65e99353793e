/*
 * Base component whose subclasses call CalculateElevation to set Elevation from the default map's
 * elevation map at the object's position. With no default map, Elevation keeps its previous value.
 */
using Maps;
using UnityEngine;

public class Elevated : MonoBehaviour
{
    public int Elevation;

    protected virtual void CalculateElevation()
    {
        if (Map.Default != null)
        {
            if (Map.Default.ElevationMap == null)
            {
                this.Elevation = 0;
            }
            else
            {
                this.Elevation = Map.Default.ElevationMap.GetElevation(transform.position);
            }
        }
    }
}
