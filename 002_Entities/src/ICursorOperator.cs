/*
 * Contract for objects that set the cursor from a pointer position and a buffer of raycast hits.
 */
using UnityEngine;

public interface ICursorOperator
{
    void UpdateCursor(CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits,int hitCount);
}
