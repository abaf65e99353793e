using System;
using System.Collections;
using System.Collections.Generic;
using Abilities;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Entities;
using Configuration.Product;
using Effects;
using Entities.Components;
using Entities.Components.Audio;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using Placeables;
using Services;
using UI.BottomPanel.MiniMapPanel;
using UnityEngine;
using Utils;
using Effect = Effects.Effect;

namespace Entities.Buildings {
    public class BuildingConstruction : Building {
        public const string ConstructionEndedNotification = "BuildingConstruction.ConstructionEndedNotification";
        public const string ConstructionProgressUpdateNotification = "BuildingConstruction.ConstructionProgressUpdateNotification";
        /// <summary>
        /// Share of the prefab's modified max hitpoints that the construction starts with; the rest
        /// must be added before it finishes.
        /// </summary>
        private const float StartingHitpointsRatio = 0.1f;

        public override bool InConstruction { get { return true; }}
        private List<Sprite> _constructionSprites;
        private SpriteRenderer _spriteRenderer;

        private Direction _direction;
        public Direction Direction { get { return _direction; } }

        /// <summary>
        /// Hitpoints gained since construction started. Construct compares this with the required
        /// amount to pick the sprite and to decide when it is done.
        /// </summary>
        private int _constructionHpAdded;
        public int ConstructionHpAdded { get { return _constructionHpAdded; } }
        private bool _buildInProgress;
        private bool _buildCompleted;
        private float _buildTime;        

        private EffectConfig _constructionEffectConfig;
        private Effect _constructionEffect;


        /// <summary>
        /// The prefab must carry Building, GridConfined, Animated and Healthy, because these are
        /// read unconditionally. Colored, Base, Minimaped and Selectable are copied only when
        /// present.
        /// </summary>
        public static BuildingConstruction Create(BuildingProduct buildingProduct, Player player, Direction direction) {
            Building building = buildingProduct.Prefab.GetComponent<Building>();
            
            GameObject constructionGameObject = new GameObject($"{buildingProduct.Label} - Construction");
            SpriteRenderer spriteRenderer = constructionGameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sortingLayerName = RenderingLayer.Land.SortingLayerName();
            
            BuildingConstruction constructionBuilding = constructionGameObject.AddComponent<BuildingConstruction>();
            constructionBuilding.ID = buildingProduct.ID;
            constructionBuilding.gameObject.layer = building.gameObject.layer;
            constructionBuilding._buildTime = buildingProduct.BuildTime;
            constructionBuilding.RepairCost = buildingProduct.Cost;
            constructionBuilding.ConstructionClip = buildingProduct.ConstructionClip;
            constructionBuilding.Layer = building.Layer;
            constructionBuilding.Icon = building.Icon;
            constructionBuilding.Name = building.Name;
            constructionBuilding.Armor = building.Armor;
            constructionBuilding.ArmorType = building.ArmorType;
            constructionBuilding._direction = direction;

            GridConfined.AddTo(constructionGameObject, building.GetComponent<GridConfined>().Size, building.GetComponent<GridConfined>().Level);
            
            constructionBuilding._spriteRenderer = spriteRenderer;
            RenderedConfig renderedConfig = building.GetComponent<Animated>().RenderedConfig;
            constructionBuilding._constructionSprites = renderedConfig.GetDirectionSprites("Build", direction);
            constructionBuilding.CollapseEffect = building.CollapseEffect;
            constructionBuilding.FireEffect = building.FireEffect;

            Commanded commanded = Commanded.AddTo( constructionBuilding);

            // Only the active player's construction gets commands: Cancel at slot 0 on Escape, and
            // select-contained at slot 8 on Space.
            if (player.Active) {
                AbilityCollector abilityCollector = constructionBuilding.gameObject.AddComponent<AbilityCollector>();
                commanded.AddAbilityMeta(new AbilityMeta(CommonSerializableAbility.Default.CancelConstructionAbility) {
                        Position = 0,
                        Display = DisplayGroup.Default,
                        Shortcut = KeyCode.Escape,
                        Owner = abilityCollector
                    });
                commanded.AddAbilityMeta(new AbilityMeta(CommonSerializableAbility.Default.SelectContainedEntityAbility) {
                    Position = 8,
                    Display = DisplayGroup.Default,
                    Shortcut = KeyCode.Space,
                    Owner = abilityCollector
                });
            }

            Colored colored = building.GetComponent<Colored>();

            if (colored != null) {
                Loyal loyal = Loyal.AddTo(constructionBuilding, colored.ColorShiftMaterial);
                loyal.SetPlayer(player);
            }

            // Shows the first Build sprite; a direction with no Build sprites throws here.
            constructionBuilding._spriteRenderer.sprite = constructionBuilding._constructionSprites[0];

            Base baseCollider = building.GetComponent<Base>();

            if (baseCollider != null) {
                CircleCollider2D circleCollider = constructionGameObject.AddComponent<CircleCollider2D>();
                circleCollider.radius = baseCollider.CollisionSoftDistance();
                circleCollider.offset = baseCollider.BaseCollider.offset;
                CircleBase.AddTo(constructionGameObject, circleCollider, baseCollider.MaskEnum, baseCollider.AffectsPathfinding);
            }

            AAudible.CreateSource(AudioSourceType.Voice, constructionGameObject);

            Healthy healthyComp = building.GetComponent<Healthy>();
            int maxHitpoints = healthyComp.HealthAttribute.GetModifiedMax();
            // Example: a modified max of 1000 gives 100 starting hitpoints. The int cast below
            // truncates, so a max of 1005 also gives 100.
            float startingHitpoints = maxHitpoints * StartingHitpointsRatio;
            Healthy healthy = building.GetComponent<Healthy>();

            if (healthy != null) {
                float hsbOffset = buildingProduct.BuildingConfig.HealthBarVerticalOffset;
                // The bar is sized by the grid width and uses the prefab's bar sprites and the
                // config's vertical offset.
                Healthy.AddTo(
                                    constructionBuilding,
                                    new Attributes.Health(new Attributes.Health(maxHitpoints, (int)startingHitpoints)), 
                                    building.GetComponent<GridConfined>().Width,
                                    hsbOffset, 
                                    healthy.Bar.ForegroundSprites, healthy.Bar.BackgroundSprite, 0f);
            }

            Minimaped minimaped = building.GetComponentInChildren<Minimaped>();

            if (minimaped != null) {
                Minimaped.AddTo(constructionBuilding.gameObject, minimaped.Sprite);
            }

            // Uses a fixed sight of 3 rather than the prefab's sight value.
            FogOfWarUnit.AddTo(constructionBuilding.gameObject, constructionBuilding.Layer, new Attributes.Sight(3));
            HideAble.AddTo(constructionBuilding).MinFogStrength = 0f;

            Selectable selectable = building.GetComponent<Selectable>();

            if (selectable != null) {
                Selectable.AddTo(
                    constructionBuilding, building.GetComponent<Placeables.Base>().CollisionSoftDistance(),
                    selectable.SelectComponent.Sprite, selectable.SelectComponent.Material);
            }

            constructionBuilding._constructionHpAdded = 0;

            constructionBuilding._constructionEffectConfig = buildingProduct.BuildingConfig.ConstructionEffectConfig;

            return constructionBuilding;
        }


        protected override void Start() {
            base.Start();

            // Zero progress means a fresh start. When SetProgress has set nonzero progress before
            // Start runs, the construction clip is not played.
            if (_constructionHpAdded == 0) {
                AudioSource audioSource = GetComponent<AudioSource>();

                if (audioSource != null && ConstructionClip != null) {
                    audioSource.clip = ConstructionClip;
                    audioSource.Play();
                }
            }

            if (_constructionEffectConfig != null) {
                _constructionEffect = EffectPool.Default.GetEffect(_constructionEffectConfig, transform.position);
                _constructionEffect.Scale(GetComponent<GridConfined>().Size.GetSize() * 0.5f * Vector2.one);
                _constructionEffect.Play();
            }

            StartConstruction();
        }

        /// <summary>
        /// Runs on any destruction, so observers receive Destroyed even after Sucessfull or
        /// Cancelled has already been posted.
        /// </summary>
        protected void OnDestroy() {
            ConstructionComplete(ConstructionEndedResult.Destroyed);

            if (_constructionEffect != null && EffectPool.Default != null) {
                EffectPool.Default.ReturnEffect(_constructionEffect);
            }
        }


        /// <summary>
        /// Sets the progress counter and the current hitpoints directly; Construct's loop reads the
        /// new counter on its next step.
        /// </summary>
        public void SetProgress(int constructionHp, int constructionHpAdded) {
            _constructionHpAdded = constructionHpAdded;
            GetComponent<Healthy>().ChangeHitpoints(constructionHp, true);
        }


        /// <summary>
        /// Stops Construct before it can post Sucessfull, then posts Cancelled.
        /// </summary>
        public void CancelConstruction() {
            StopAllCoroutines();
            ConstructionComplete(ConstructionEndedResult.Cancelled);
        }

        /// <summary>
        /// Clears _buildInProgress so that StartConstruction may start a new Construct run, then
        /// posts the result with this construction as sender.
        /// </summary>
        private void ConstructionComplete(ConstructionEndedResult result) {
            _buildInProgress = false;
            NotificationCenter.Default.PostNotification(ConstructionEndedNotification, this, result);
        }

         
        private void StartConstruction() {
            // Keeps a second Construct coroutine from running alongside the first.
            if (!_buildInProgress) {
                StartCoroutine(Construct());
            }
        }


        /// <summary>
        /// Left empty, so the base class's reaction to crossing a health threshold does not happen
        /// while under construction.
        /// </summary>
        protected override void HealthThresholdChanged(bool below) {
        }


        private IEnumerator Construct() {
            
            Healthy healthy = GetComponent<Healthy>();
            int maxHitpoints = healthy.HealthAttribute.GetModifiedMax();
            float startingHitpoints = maxHitpoints * StartingHitpointsRatio;
            // Example: a max of 1000 leaves 900 to add, and progress is _constructionHpAdded /
            // 900.
            float requiredHitpointsToComplete = maxHitpoints - startingHitpoints;
            float increment = 0f;

            _buildInProgress = true;

            if (_constructionSprites.Count == 0) {
                throw new Exception("There is not construction sprite?!");
            }

            // From here on, every positive hitpoint change counts as construction progress,
            // whether it comes from ChangeHp below or from elsewhere.
            healthy.HitpointsChangedDelegates += OnHpIncrease;

            while (_constructionHpAdded < requiredHitpointsToComplete) {
                // The sprite index scales with progress: 4 sprites at 450 of 900 gives index 2.
                // Near the end, 4 * 0.9 = 3.6 rounds to 4, which the check below skips, so the
                // last sprite stays.
                int activeSprite = Mathf.RoundToInt(_constructionSprites.Count * (_constructionHpAdded / requiredHitpointsToComplete));
                if (activeSprite < _constructionSprites.Count) {
                    _spriteRenderer.sprite = _constructionSprites[activeSprite];
                }

                // Progress accrues as fractional hitpoints per fixed step. With 900 to add over a
                // 30 s build and 0.02 s steps, each step adds 0.6, so a 5-hitpoint step lands
                // about every 9 steps.
                increment += (requiredHitpointsToComplete / _buildTime) * Time.fixedDeltaTime;

                if (increment > 5) {
                    increment -= 5;
                    ChangeHp(5);
                    // The payload is the progress ratio between 0 and 1, for example 0.5 at 450 of
                    // 900.
                    NotificationCenter.Default.PostNotification(ConstructionProgressUpdateNotification, this, _constructionHpAdded/requiredHitpointsToComplete);
                }

                yield return new WaitForFixedUpdate();
            }

            healthy.HitpointsChangedDelegates -= OnHpIncrease;            
            ConstructionComplete(ConstructionEndedResult.Sucessfull);
        }

        /// <summary>
        /// Only positive changes count, so damage taken during construction never lowers progress.
        /// </summary>
        private void OnHpIncrease(int changeValue) {
            if (changeValue <= 0) {
                return;
            }

            _constructionHpAdded += changeValue;
        }
    }
}
