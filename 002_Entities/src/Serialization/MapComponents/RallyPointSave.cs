/*
 * Saves a production's rally point as its concrete type, its position and one target reference,
 * and rebuilds it into a new rally point container on load. Follow, attack and mine points all
 * share the single EntityUid field, so the restored subtype decides how that id is read back. On
 * load the target is looked up by Uid among the supplied entities. The container is handed to the
 * production only when it yields a rally point of the saved type.
 */
using System.Linq;
using System.Collections.Generic;
using Entities;
using Entities.Components;
using Entities.Components.Rally;
using Entities.Units;
using JetBrains.Annotations;
using Supplies;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class RallyPointSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public TypeSave Type;

        [Store]
        [UsedImplicitly]
        public Vector2 Position;

        [Store]
        [UsedImplicitly]
        public string EntityUid;

        [Store]
        [UsedImplicitly]
        public string HeroIdentifier;

        public RallyPointSave()
        {
        }

        public RallyPointSave(RallyPoint rallyPoint)
        {
            // A null rally point leaves Type null, and OnAwakeSetupRallyPoint then skips this save
            // entirely.
            if (rallyPoint == null) return;

            Type = new TypeSave(rallyPoint.GetType());
            Position = rallyPoint.Position;

            var followPoint = rallyPoint as FollowRallyPoint;
            if (followPoint != null)
            {
                this.EntityUid = followPoint.FollowEntity != null ? followPoint.FollowEntity.Uid : null;
                this.HeroIdentifier = followPoint.FollowHeroId;
            }

            var attackPoint = rallyPoint as AttackRallyPoint;
            if (attackPoint != null && attackPoint.AttackObject != null)
            {
                this.EntityUid = attackPoint.AttackObject.Uid;
            }

            var minePoint = rallyPoint as MineRallyPoint;
            if (minePoint != null && minePoint.Extrative != null)
            {
                // A mine target is saved through the Entity component on the same object as the
                // Extractive. It is restored the other way, through GetComponent<Extractive> on
                // the matched entity.
                this.EntityUid = minePoint.Extrative.GetComponent<Entity>().Uid;
            }
        }

        public void OnAwakeSetupRallyPoint(Production production, List<Entity> otherEntities)
        {
            if (Type == null) return;

            var container = new RallyPointContainer();
            var rallyPoint = container.GetRallyPointOfType(Type.Type);

            if (rallyPoint != null)
            {
                rallyPoint.Position = Position;

                var followPoint = rallyPoint as FollowRallyPoint;
                if (followPoint != null)
                {
                    // Follow and attack targets become null when the id is empty or no entity has
                    // it. The mine branch below assigns only when a match exists.
                    followPoint.FollowEntity = string.IsNullOrEmpty(EntityUid) ? null : otherEntities.FirstOrDefault(e => e.Uid == EntityUid);
                    followPoint.FollowHeroId = HeroIdentifier;
                }

                var attackPoint = rallyPoint as AttackRallyPoint;
                if (attackPoint != null)
                {
                    attackPoint.AttackObject = string.IsNullOrEmpty(EntityUid) ? null : otherEntities.FirstOrDefault(e => e.Uid == EntityUid);
                }

                var minePoint = rallyPoint as MineRallyPoint;
                if (minePoint != null)
                {
                    var e = string.IsNullOrEmpty(EntityUid) ? null : otherEntities.FirstOrDefault(e1 => e1.Uid == EntityUid);
                    if (e != null)
                    {
                        minePoint.Extrative = e.GetComponent<Extractive>();
                    }
                }

                // The container is added only inside this branch, so an unrecognised type adds
                // nothing to the production.
                production.AddRallyPointContainer(container);
            }
        }
    }
}
