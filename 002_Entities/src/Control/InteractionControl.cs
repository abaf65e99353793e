/*
 * Turns mouse, keyboard and minimap input into ability execution for the current selection. Each
 * LateUpdate maps Left Shift to stacked or single perform mode and Alt to a bar visibility
 * refresh. A mouse release calls Interact at the cursor, with the button chosen by whether the
 * ability manager is in its default setup. Every interaction ends in AbilityGroupManager.Perform
 * with a map node and the 2D colliders along a ray.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Maps;
using Services;
using UnityEngine;

namespace Control
{
  public class InteractionControl : MonoBehaviour
  {
    private Camera _camera;

    public void Awake()
    {
      _camera = GetComponent<Camera>();
    }

    public void Start()
    {
      NotificationCenter.Default.AddObserver(OnMinimapClickNotification, UI.BottomPanel.MiniMapPanel.MiniMap.MinimapClickNotification);
    }

    private void OnDestroy()
    {
      NotificationCenter.Default.RemoveObserver(OnMinimapClickNotification);
    }

    public void LateUpdate()
    {
      if (Utils.InputManager.GetKeyDown(KeyCode.LeftShift))
      {
        NotificationCenter.Default.PostNotification(AbilityGroupManager.PerformModeChangeNotification, this, PerformMode.Stack);
      }
      if (Utils.InputManager.GetKeyUp(KeyCode.LeftShift))
      {
        NotificationCenter.Default.PostNotification(AbilityGroupManager.PerformModeChangeNotification, this, PerformMode.Single);
      }

      if (Utils.InputManager.GetKeyDown(KeyCode.LeftAlt) || Utils.InputManager.GetKeyUp(KeyCode.LeftAlt))
      {
        NotificationCenter.Default.PostNotification(Entities.Components.Bars.BarableBase.RefreshBarVisibilityNotification);
      }

      // Right button while in the default setup, left button otherwise.
      int mouseButton = AbilityGroupManager.Default.IsDefaultSetup() ? 1 : 0;
      Utils.InputManager.GetMouseButtonDown(mouseButton, Utils.InputControlTaken.Game);
      if (Utils.InputManager.GetMouseButtonUp(mouseButton, Utils.InputControlTaken.Game) && SelectionManager.Default.CurrentSelection.HasControl)
      {
        Interact(SelectionManager.Default.CurrentSelection, _camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1)),
          _camera.ScreenPointToRay(Input.mousePosition));
      }

      if (!AbilityGroupManager.Default.IsDefaultSetup())
      {
        // Outside the default setup, a right-button release over either the UI or the game posts a
        // reset.
        if (Utils.InputManager.GetMouseButtonUp(1, Utils.InputControlTaken.UI) || Utils.InputManager.GetMouseButtonUp(1, Utils.InputControlTaken.Game))
        {
          NotificationCenter.Default.PostNotification(AbilityGroupManager.ResetNotification);
        }
      }
    }

    private void OnMinimapClickNotification(Notification notification)
    {
      if (SelectionManager.Default.CurrentSelection.HasControl)
      {
        var position = (Vector2) notification.UserInfo;
        // The minimap reports a normalized position, scaled here to map cells; for example, (0.5,
        // 0.25) on a 64 by 32 map gives (32, 8), with the ray starting at z -9 and pointing along
        // +z.
        var v = new Vector3(position.x * Map.Default.Columns, position.y * Map.Default.Rows, -9f);
        var ray = new Ray(v, Vector3.forward);
        Interact(SelectionManager.Default.CurrentSelection, v, ray);
      }
    }

    public void Interact(Entities.Components.Selectable selectable)
    {
      Vector3 v = selectable.transform.position + new Vector3(0f, 0f, 0.1f);
      Vector3 heading = v - selectable.transform.position;
      var ray = new Ray(v, heading);
      // The Vector3 position converts to the Vector2 parameter here, dropping z.
      Interact(SelectionManager.Default.CurrentSelection, selectable.transform.position, ray);
    }

    private void Interact(Selection selected, Vector2 position, Ray ray)
    {
      // Positions outside the map bounds are ignored before any node lookup or raycast.
      if (!Map.Default.Bounds.Contains(position))
      {
        return;
      }
      Node node = Map.Default.GetNode(position);
      RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);

      AbilityGroupManager.Default.Perform(position, node, hits, hits.Length, selected);
    }
  }
}
