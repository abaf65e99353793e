/*
 * Plain data holder for one minimap notification: its type, position, color, time, and whether it
 * is visible.
 */
using UnityEngine;

namespace Level.Notifications
{
    public class MiniMapNotification {
        public MiniMapNotificationType NotificationType;
        public Vector2 Position;
        public Color Color;
        public float Time;
        public bool VisibleOnMinimap;
    }
}
