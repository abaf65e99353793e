/*
 * Builds and manages the translucent placement preview of a building. Create makes a bare
 * GameObject with the prefab's footprint and its Idle sprite for a random supported direction; the
 * overload then swaps in a chosen direction and its sprite. Start tints the shadow green and
 * subscribes to RemoveNotification, and OnDestroy unsubscribes. ChangeState recolours it for
 * clear, preview or conflict, and any RemoveNotification whose payload equals the shadow's Uid
 * destroys it.
 */
using System;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Entities.Components;
using Placeables;
using Services;
using UnityEngine;
using Utils;

namespace Entities.Buildings {
    public class BuildingShadow : Placeable {
        public const string RemoveNotification = "BuildingShadow.RemoveNotification";

        public Direction Direction { get; private set; }

        public static BuildingShadow Create(BuildingProduct product) {
            Building building = product.Prefab.GetComponent<Building>();

            GameObject shadowGameObject = new GameObject("BuildingShadow") {
                layer = ObjectLayer.Building.GetGameObjectLayer()
            };
            SpriteRenderer spriteRenderer = shadowGameObject.AddComponent<SpriteRenderer>();
            BuildingShadow shadow = shadowGameObject.AddComponent<BuildingShadow>();

            // Always placed on the Object level, whatever level the finished building's grid uses.
            GridConfined.AddTo(shadowGameObject, building.GetComponent<GridConfined>().Size, Maps.LayerLevel.Object);

            RenderedConfig renderedConfig = building.GetComponent<Animated>().RenderedConfig;
            spriteRenderer.sortingLayerName = RenderingLayer.Land.SortingLayerName();
            Direction[] supportedDirections = renderedConfig.SupportedDirections.ToArray();
            // Random.Range with ints excludes its upper bound, so every supported direction can be
            // picked. With no supported directions, the indexing throws.
            shadow.Direction = supportedDirections[UnityEngine.Random.Range(0, supportedDirections.Length)];
            spriteRenderer.sprite = renderedConfig.GetDirectionSprite("Default", shadow.Direction, "Idle");
            
            return shadow;
        }

        public static BuildingShadow Create(BuildingProduct product, Direction direction) {
            BuildingShadow shadow = Create(product);
            
            // Both Direction and the sprite replace the random pick, so the two match the
            // requested direction.
            shadow.Direction = direction;

            Sprite sprite = product.Prefab.GetComponent<Building>()
                                         .GetComponent<Animated>()
                                         .RenderedConfig
                                         .GetDirectionSprite("Default", direction, "Idle");

            shadow.GetComponent<SpriteRenderer>().sprite = sprite;
            return shadow;
        }

        protected override void Start() {
            base.Start();

            // A new shadow starts green until ChangeState recolours it.
            ChangeState(BuildingShadowState.Clear);
            NotificationCenter.Default.AddObserver(OnRemoveNotification, RemoveNotification);
        }

        protected void OnDestroy() {
            NotificationCenter.Default.RemoveObserver(OnRemoveNotification);
        }

        public void ChangeState(BuildingShadowState state) {        
            // Each state keeps half alpha and changes only the tint; an undefined enum value
            // throws.
            switch(state) {
                case BuildingShadowState.Clear: GetComponent<SpriteRenderer>().color = new Color(0f, 1f, 0f, 0.5f); break;
                case BuildingShadowState.Preview: GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f); break;
                case BuildingShadowState.Conflict: GetComponent<SpriteRenderer>().color = new Color(1f, 0f, 0f, 0.5f); break;
                default: throw new ArgumentOutOfRangeException("state", state, null);
            }
        }


        public void Remove() {
            Destroy(gameObject);
        }

        private void OnRemoveNotification(Notification notification) {
            // A payload that is not a string becomes null and matches no shadow unless Uid is
            // itself null.
            string uid = notification.UserInfo as string;
            if (Uid == uid) {
                Remove();
            }
        }
    }
}
