/*
 * An abstract entity for buildings that tracks the entities held inside it and shows a fire effect
 * while health is below a threshold. On death it releases its occupants, removes the selection
 * child and plays a collapse effect. Production callbacks route tier upgrade tasks to StartTier
 * and CancelTier, which subclasses override along with FinishTier and OnEntityContainmentChange.
 * Start brings the fire effect in line with the current health threshold state.
 */
namespace Entities.Buildings
{
    using System.Collections.Generic;
    using Abilities.Response;
    using Components.Audio;
    using Components.Bars;
    using Configuration.Product.Upgrades;
    using Effects;
    using Elements;
    using JetBrains.Annotations;
    using Maps;
    using Placeables;
    using UnityEngine;
    using Utils;

    public abstract class Building : Entity
    {
        /// <summary>
        /// Kept free of duplicates by ContainEntity.
        /// </summary>
        [SerializeField]
        public List<Entity> ContainedEntities = new List<Entity>();
        /// <summary>
        /// A pooled fire effect that is set only while health is below the threshold; it goes back
        /// to the pool when health recovers or the building dies.
        /// </summary>
        private Effect _fire;
        protected string CurrentTier;
        [SerializeField]
        public EffectConfig FireEffect;
        protected string InProgressTier;
        [SerializeField]
        public AudioClip ConstructionClip;
        [SerializeField]
        public EffectConfig CollapseEffect;
        /// <summary>
        /// Unscaled time of the last successful ContainEntity, so time scale does not affect it.
        /// </summary>
        private float _lastEntityEnterTimestamp;

        protected Building()
        {
        }

        public void ContainEntity(Entity entity)
        {
            // A duplicate entity is ignored and neither updates the timestamp nor triggers a
            // notification.
            if (!this.ContainsEntity(entity))
            {
                this._lastEntityEnterTimestamp = Time.unscaledTime;
                this.ContainedEntities.Add(entity);
                this.OnEntityContainmentChange();
            }
        }

        public bool ContainsEntity(Entity entity)
        {
            return this.ContainedEntities.Contains(entity);
        }

        public virtual void FinishTier()
        {
        }

        /// <summary>
        /// Receives true when health is below the threshold and false otherwise; Start also calls
        /// it with the current state.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        protected virtual void HealthThresholdChanged(bool below)
        {
            if (below)
            {
                // Already burning, so a repeated below signal does not start a second effect.
                if (this._fire != null)
                {
                    return;
                }
                this._fire = EffectPool.Default.GetEffect(this.FireEffect, this.transform.position, false);
                this._fire.transform.SetParent(this.transform, true);
                // The fire is scaled to half the footprint's x size on all axes, so a size of 4
                // gives a scale of 2.
                float x = base.GetComponent<GridConfined>().Size.GetSize().x / 2f;
                this._fire.Scale(new Vector3(x, x, x));
                this._fire.Play();
                return;
            }
            if (this._fire == null)
            {
                return;
            }
            EffectPool.Default.ReturnEffect(this._fire);
            this._fire = null;
        }

        [JetBrains.Annotations.UsedImplicitly]
        public virtual void OnCancelledProductionTask(ProductionTask productionTask)
        {
            // Only tier upgrade products cancel the tier; other products are ignored.
            if (productionTask.Product is TierUpgradeProduct)
            {
                this.CancelTier();
            }
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnStartedProductionTask(ProductionTask productionTask)
        {
            TierUpgradeProduct product = productionTask.Product as TierUpgradeProduct;
            if (product != null)
            {
                this.StartTier(product.Tier);
            }
        }

        protected override void OnDie()
        {
            // Occupants leave before the Died and audio messages are sent and before the collapse
            // effect starts.
            this.ReleaseAllEntities();
            base.gameObject.SendMessage("Died", SendMessageOptions.DontRequireReceiver);
            base.gameObject.SendMessage("AudioTrigger", new AudioClipTrigger { Group = "Die", Name = "Collapse" }, SendMessageOptions.DontRequireReceiver);
            if (this._fire != null)
            {
                EffectPool.Default.ReturnEffect(this._fire);
                this._fire = null;
            }
            // Destroys the game object of the first Select component found among the children, if
            // there is one.
            Select componentInChildren = base.GetComponentInChildren<Select>();
            if (componentInChildren != null)
            {
                Destroy(componentInChildren.gameObject);
            }
            Effect effect = EffectPool.Default.GetEffect(this.CollapseEffect, base.transform.position, false);
            // The collapse effect is scaled to half the footprint size on each axis.
            effect.Scale(base.GetComponent<GridConfined>().Size.GetSize() / 2f);
            BuildingCollapse component = effect.GetComponent<BuildingCollapse>();
            // A collapse effect with a BuildingCollapse component is handed the building;
            // otherwise the building is deleted from the map at once.
            if (component != null)
            {
                component.SetCollapsingBuilding(this);
            }
            else
            {
                Map.Default.Delete(base.GetComponent<GridConfined>());
            }
            effect.Play();
        }

        public void ReleaseEntity(Entity entity)
        {
            if (this.ContainedEntities.Contains(entity))
            {
                this.ContainedEntities.Remove(entity);
                // Notifies only when an entity was actually removed.
                this.OnEntityContainmentChange();
            }
        }

        private void ReleaseAllEntities()
        {
            // Loops over a copy so the loop is unaffected if ExitBuilding changes
            // ContainedEntities, for example through ReleaseEntity.
            List<Entity> list = new List<Entity>(this.ContainedEntities);
            foreach (Entity entity in list)
            {
                // Each occupant is passed as its Unit component.
                BuildingUtils.ExitBuilding(this, entity.GetComponent<Entities.Units.Unit>());
            }
        }

        public virtual void StartTier(string tier)
        {
        }

        public virtual void CancelTier()
        {
        }

        public virtual bool InConstruction
        {
            get
            {
                return false;
            }
        }

        public float LastEntityEnterTimestamp
        {
            get
            {
                return this._lastEntityEnterTimestamp;
            }
        }

        protected override void Start()
        {
            base.Start();
            // A building without a Healthy component skips this step and shows no fire from Start.
            Healthy component = base.GetComponent<Healthy>();
            if (component != null)
            {
                // Lets a building that starts out already below the threshold show fire right
                // away.
                this.HealthThresholdChanged(component.IsBelowThreshold());
            }
        }

        public virtual void OnEntityContainmentChange()
        {
        }
    }
}
