/*
 * Turns gameplay notifications into audio cues and minimap markers for the Player on the same
 * GameObject. OnEnable subscribes the handlers to the shared notification center only when that
 * player is active, and OnDisable or OnDestroy unsubscribes them. The attack and squad-sending
 * handlers build MiniMapNotification records and keep them in a list for 20 seconds of level time.
 * Visible records are posted as "MiniMap.MinimapMarker", and nearby records suppress repeated
 * alerts. Update prunes the list and lets the Space key cycle the camera through visible markers,
 * while the level-up, construction and production handlers only play sounds, and only for things
 * the player owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets.Requests.Army;
using Configuration;
using Configuration.Product.Upgrades;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;
using UI;
using UnityEngine;
using Utils;

namespace Level.Notifications
{
    [RequireComponent(typeof(Player))]
    public class NotificationManager : MonoBehaviour
    {
        /// <summary>
        /// Fallback marker color, used when neither the attacker nor the attack request supplies a
        /// color.
        /// </summary>
        private static Color DefaultMinimapMarkerColor = (Color)new Color32(255, 186, 0, 255);
        [SerializeField] private Player _player;
        /// <summary>
        /// Recent attack records, both visible and silent; Update drops each one 20 seconds after
        /// its Time, and ShouldNotifyAboutAttack reads them to throttle alerts.
        /// </summary>
        private readonly List<MiniMapNotification> _notifications = new List<MiniMapNotification>();
        /// <summary>
        /// Last marker the Space key moved the camera to; Update clears it once its record is
        /// pruned, so cycling starts again from the first visible marker.
        /// </summary>
        private MiniMapNotification _lastFocusedNotification;

        private void Awake()
        {
            // Overwrites the serialized reference; RequireComponent keeps a Player present, and
            // Awake runs before OnEnable, so the check there sees this value.
            _player = GetComponent<Player>();
        }

        private void OnEnable()
        {
            // Player activity is read only here, so a player that becomes active later receives no
            // events until this component is enabled again.
            if (_player != null && _player.Active)
            {
                Services.NotificationCenter.Default.AddObserver(OnUnderAttackNotification, "Entity.Attacked");
                Services.NotificationCenter.Default.AddObserver(OnProductionCompleteNotification, "Production.ProductionCompletedNotification");
                Services.NotificationCenter.Default.AddObserver(OnBuildingConstructionEndedNotification, "BuildingConstruction.ConstructionEndedNotification");
                Services.NotificationCenter.Default.AddObserver(OnLevelUp, "Experienced.LevelUpNotification");
                Services.NotificationCenter.Default.AddObserver(OnSendingSquadToAttackNotification, "AttackRequest.SendingSquadToAttackNotification");
            }
        }

        private void OnDisable()
        {
            // Removal runs without the Active check, so it covers every subscription OnEnable may
            // have made.
            Services.NotificationCenter.Default.RemoveObserver(OnUnderAttackNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnProductionCompleteNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnBuildingConstructionEndedNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnLevelUp);
            Services.NotificationCenter.Default.RemoveObserver(OnSendingSquadToAttackNotification);
        }

        private void OnDestroy()
        {
            Services.NotificationCenter.Default.RemoveObserver(OnUnderAttackNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnProductionCompleteNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnBuildingConstructionEndedNotification);
            Services.NotificationCenter.Default.RemoveObserver(OnLevelUp);
            Services.NotificationCenter.Default.RemoveObserver(OnSendingSquadToAttackNotification);
        }

        private void Update()
        {
            // Example: at level time 50 a record with Time 29 is dropped (29 < 30) while one with
            // Time 30 stays; null entries go too, so the lambdas below never see them.
            _notifications.RemoveAll(notification => notification == null || notification.Time < Time.timeSinceLevelLoad - 20);
            // Once the focused record has been pruned, focus is reset so that IndexOf below
            // returns -1 and cycling restarts at index 0.
            if (_lastFocusedNotification != null && !_notifications.Contains(_lastFocusedNotification))
            {
                _lastFocusedNotification = null;
            }
            if (InputManager.GetKeyUp(KeyCode.Space))
            {
                var visibleNotifications = _notifications.Where(n => n.VisibleOnMinimap).ToList();
                // IndexOf gives -1 when nothing is focused or the focused record is not visible,
                // so index becomes 0; with three visible markers and the last at index 2, index
                // becomes 3 and wraps to 0 below.
                var index = visibleNotifications.IndexOf(_lastFocusedNotification) + 1;
                if (index >= visibleNotifications.Count)
                {
                    index = 0;
                }
                // Guards the empty case: with no visible markers index is 0 and Count is 0, so the
                // camera stays put.
                if (index < visibleNotifications.Count)
                {
                    _lastFocusedNotification = visibleNotifications[index];
                    MainCamera.Default.SetOnPosition(_lastFocusedNotification.Position, true);
                }
            }
        }

        private void OnLevelUp(Services.Notification notification)
        {
            if (UIOverlay.Default.IsCutSceneActive())
            {
                return;
            }
            var parameters = (LevelUpParameters)notification.UserInfo;
            // Plays only for non-silent level-ups of something this player owns.
            if (!parameters.Silently && _player.IsOwned(parameters.Experienced.GetComponent<Loyal>()))
            {
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.LevelUp, _player.Race);
            }
        }

        private void OnBuildingConstructionEndedNotification(Services.Notification notification)
        {
            // UserInfo carries the construction result; anything other than success plays nothing.
            if ((ConstructionEndedResult)notification.UserInfo != ConstructionEndedResult.Sucessfull)
            {
                return;
            }
            // Sender is the BuildingConstruction; a building without a Loyal component gets no
            // cue.
            var loyal = ((BuildingConstruction)notification.Sender).GetComponent<Loyal>();
            if (loyal != null && _player.IsOwned(loyal))
            {
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.BuildingReady, _player.Race);
            }
        }

        private void OnProductionCompleteNotification(Services.Notification notification)
        {
            var production = (Production)notification.Sender;
            if (!_player.IsOwned(production.GetComponent<Loyal>()))
            {
                return;
            }
            // UserInfo may be a Unit or an UpgradeProduct, each tested separately, and anything
            // else plays no sound; units with a Worker component get the worker clip.
            var unit = notification.UserInfo as Unit;
            if (unit != null)
            {
                GlobalAudio.Default.PlayGlobalAudioClip(unit.GetComponent<Worker>() != null ? GlobalAudioSfxId.WorkerReady : GlobalAudioSfxId.UnitReady, _player.Race);
            }
            var upgrade = notification.UserInfo as UpgradeProduct;
            if (upgrade != null)
            {
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.ResearchComplete, _player.Race);
            }
        }

        private void OnSendingSquadToAttackNotification(Services.Notification notification)
        {
            if (UIOverlay.Default.IsCutSceneActive())
            {
                return;
            }
            // UserInfo must be a Vector2 target point; Vector2.zero is treated as no target and
            // ignored.
            var point = (Vector2)notification.UserInfo;
            if (point == Vector2.zero)
            {
                return;
            }
            Color color = DefaultMinimapMarkerColor;
            // The color comes from the sending AttackRequest when Sender is one, else the default
            // stays.
            var request = notification.Sender as AttackRequest;
            if (request != null)
            {
                color = request.GetPlayerMinimapColor();
            }
            // Unlike NotifyAboutAttack, this marker is always visible and is neither throttled nor
            // checked against the camera, yet while it lives it suppresses attack alerts within 20
            // units.
            var task = new MiniMapNotification
            {
                NotificationType = MiniMapNotificationType.BaseAttack,
                Position = point,
                Color = color,
                Time = Time.timeSinceLevelLoad,
                VisibleOnMinimap = true
            };
            _notifications.Add(task);
            Services.NotificationCenter.Default.PostNotification("MiniMap.MinimapMarker", this, task);
            GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.AllyIsAttacking, _player.Race);
        }

        private void OnUnderAttackNotification(Services.Notification notification)
        {
            if (UIOverlay.Default.IsCutSceneActive())
            {
                return;
            }
            // UserInfo must be an EntityAttacked; only attacks on this player's or an ally's
            // entities go on.
            var entity = ((EntityAttacked)notification.UserInfo).Entity;
            var loyal = entity.GetComponent<Loyal>();
            if (!_player.IsOwnedOrAlly(loyal))
            {
                return;
            }
            var color = DefaultMinimapMarkerColor;
            // The attacker's Loyal color tints the marker; an attacker without Loyal leaves the
            // default color.
            var attacker = ((EntityAttacked)notification.UserInfo).Attacker.GetComponent<Loyal>();
            if (attacker != null)
            {
                color = attacker.GetMinimapColor();
            }
            // The owned flag separates this player's own entities from allied ones when picking
            // the sound clip.
            NotifyAboutAttack(entity.transform.position, entity, _player.IsOwned(loyal), color);
        }

        private void NotifyAboutAttack(Vector2 position, Entity entity, bool owned, Color color)
        {
            // Any entity with a Building component counts as a base attack, everything else as a
            // unit attack.
            var type = entity.GetComponent<Building>() != null ? MiniMapNotificationType.BaseAttack : MiniMapNotificationType.UnitAttack;
            var task = new MiniMapNotification
            {
                NotificationType = type,
                Position = position,
                Color = color,
                Time = Time.timeSinceLevelLoad
            };
            // An attack the camera already looks at is recorded without setting VisibleOnMinimap,
            // with no sound or marker, but it still blocks alerts within 20 units for its
            // 20-second lifetime.
            if (SeesNotification(position))
            {
                _notifications.Add(task);
            }
            else if (!ShouldNotifyAboutAttack(position))
            {
                // An earlier attack record within 20 units suppresses this attack entirely;
                // nothing is stored.
                return;
            }
            else
            {
                // Example: an attack at (100,0) at time 10 alerts; one at (110,0) at time 15 is 10
                // units away and dropped; after the first record is pruned past time 30 the next
                // attack there alerts again. The throttle check runs before this Add, so the
                // record never matches itself.
                task.VisibleOnMinimap = true;
                _notifications.Add(task);
                switch (type)
                {
                    case MiniMapNotificationType.BaseAttack:
                        GlobalAudio.Default.PlayGlobalAudioClip(owned ? GlobalAudioSfxId.BaseAttack : GlobalAudioSfxId.AllyBaseUnderAttack, _player.Race);
                        break;
                    case MiniMapNotificationType.UnitAttack:
                        GlobalAudio.Default.PlayGlobalAudioClip(owned ? GlobalAudioSfxId.UnderAttack : GlobalAudioSfxId.AllyUnderAttack, _player.Race);
                        break;
                }
                // Only this branch posts a minimap marker, in line with the VisibleOnMinimap flag
                // set above.
                Services.NotificationCenter.Default.PostNotification("MiniMap.MinimapMarker", this, task);
            }
        }

        private bool SeesNotification(Vector3 position)
        {
            // The Vector2 argument becomes a Vector3 with z 0, so the camera's z counts in the
            // distance: with the camera at (0,0,-10), an attack at (15,0) is about 18.03 away and
            // counts as seen.
            return (MainCamera.Default.transform.position - position).magnitude < 20;
        }

        private bool ShouldNotifyAboutAttack(Vector2 position)
        {
            // Records of either attack type count, including markers from
            // OnSendingSquadToAttackNotification and silent records the camera saw.
            return !_notifications.Any(notification => (notification.Position - position).magnitude < 20 && (notification.NotificationType == MiniMapNotificationType.BaseAttack || notification.NotificationType == MiniMapNotificationType.UnitAttack));
        }
    }
}
