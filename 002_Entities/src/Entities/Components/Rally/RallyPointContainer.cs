/*
 * Picks one rally behavior for a producer from a click and turns it into tasks for newly produced
 * units. Populate offers the click position and raycast hits to each rally kind in list order and
 * stops at the first that reports Active. Position, BaseObject and GetTask then all read the first
 * active kind. Each kind keeps its target between calls and may drop it inside GetTask when the
 * target is gone, which hands precedence to the next active kind in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using Entities.Elements;
using Services;
using Placeables;
using Supplies;
using UnityEngine;

namespace Entities.Components.Rally
{
    public class RallyPointContainer
    {
        /// <summary>
        /// List order is the priority order for both Populate and GetActiveRallyPoint.
        /// </summary>
        readonly List<RallyPoint> _rallyPoints = new List<RallyPoint>();

        public RallyPointContainer()
        {
            // Follow is tried first and Area last; Area accepts any position, so it catches a
            // click the other kinds pass over unless that click lies within 0.1 of the origin.
            _rallyPoints.Add(new FollowRallyPoint());
            _rallyPoints.Add(new ChopRallyPoint());
            _rallyPoints.Add(new MineRallyPoint());
            _rallyPoints.Add(new AttackRallyPoint());
            _rallyPoints.Add(new AreaRallyPoint());
        }

        public Vector2 Position
        {
            get
            {
                RallyPoint rp = GetActiveRallyPoint();
                // Zero when no kind is active.
                return rp?.Position ?? Vector2.zero;
            }
        }

        public Base BaseObject
        {
            get
            {
                RallyPoint rp = GetActiveRallyPoint();
                // Null when no kind is active or the active kind has no base; Area and Chop always
                // return null here.
                return rp?.GetRallyBase();
            }
        }

        public void Populate(Loyal loyal, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            foreach (RallyPoint rallyPoint in _rallyPoints)
            {
                // Each kind is asked to claim the click, then checked; stopping here keeps later
                // kinds from taking the same hits. Example: clicking a hostile unit with no
                // resource under it passes Follow, Chop and Mine, then Attack stores the unit and
                // the loop ends, unless an earlier kind was already active from a previous call.
                rallyPoint.Activate(loyal, position, hits, hitCount);
                if (rallyPoint.Active)
                {
                    break;
                }
            }
        }

        public RallyPoint GetRallyPointOfType(Type type)
        {
            // Matches the exact runtime type, so a subclass instance does not match; null when
            // absent.
            return _rallyPoints.FirstOrDefault(rp => rp.GetType() == type);
        }

        public RallyPoint GetActiveRallyPoint()
        {
            // When several kinds are active, the earliest in the list wins.
            return _rallyPoints.FirstOrDefault(rp => rp.Active);
        }

        public BehaviorTask GetTask(Units.Unit newUnit)
        {
            RallyPoint rp = GetActiveRallyPoint();
            // Null when nothing is active or the active kind cannot build a task for this unit.
            return rp?.GetTask(newUnit);
        }
    }

    /// <summary>
    /// Each kind stores its own target: Activate inspects a click and may set it, Active reports
    /// whether it is set, and GetTask turns it into a BehaviorTask or null.
    /// </summary>
    public abstract class RallyPoint
    {
        public abstract bool Active { get; }
        public Vector2 Position { get; set; }
        public abstract Base GetRallyBase();

        public abstract void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount);

        public abstract BehaviorTask GetTask(Units.Unit newUnit);
    }

    public class FollowRallyPoint : RallyPoint
    {
        public Entity FollowEntity;
        /// <summary>
        /// Set only for heroes; it lets GetTask find the hero again through HeroManager when
        /// FollowEntity is missing or inactive.
        /// </summary>
        public string FollowHeroId;

        public override bool Active
        {
            get
            {
                // Entity is a Unity component, so a destroyed FollowEntity also compares equal to
                // null; the point then stays active only while some managed hero has the stored
                // ID.
                return (FollowEntity != null) || ((!string.IsNullOrEmpty(FollowHeroId)) &&
                                                    HeroManager.Default.GetManagedEntities().Any(h =>
                                                        h.GetEntity().ID == FollowHeroId));
            }
        }

        public override Base GetRallyBase()
        {
            // Only reached through the container when Active is true. With only a hero ID set,
            // FollowEntity may be null and no base is returned.
            if (FollowEntity == null)
            {
                return null;
            }
            return FollowEntity.GetComponent<Base>();
        }

        public override void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                // For each hit, the Loyal is taken from the collider, or through a Select
                // element's Selectable; a Select that leads to no Loyal skips the hit.
                Loyal rallyee = hits[i].collider.GetComponent<Loyal>();
                if (rallyee == null && hits[i].collider.GetComponent<Select>() != null)
                {
                    rallyee = hits[i].collider.GetComponent<Select>().Selectable.GetComponent<Loyal>();
                    if (rallyee == null)
                    {
                        continue;
                    }
                }
                if (rallyee == null)
                {
                    // A hit with neither a Loyal nor a Select ends the scan, so hits after it are
                    // not examined.
                    return;
                }

                // Units that are not owned or allied are passed over; the first owned or allied
                // one becomes the target.
                if (loyal.IsOwnedOrAlly(rallyee))
                {
                    FollowEntity = rallyee.GetEntity();
                    Heroic heroAttr = rallyee.GetComponent<Heroic>();
                    // Non-heroes leave FollowHeroId at whatever it held before.
                    if (heroAttr)
                    {
                        FollowHeroId = heroAttr.GetComponent<Entity>().ID;
                    }
                    break;
                }
            }
        }

        public override BehaviorTask GetTask(Units.Unit newUnit)
        {
            // A missing or inactive target is re-resolved from the stored hero ID and written
            // back; with no hero ID, or no managed hero with that ID, there is no task.
            if (FollowEntity == null || !FollowEntity.Active)
            {
                if (!string.IsNullOrEmpty(FollowHeroId))
                {
                    Heroic hero = HeroManager.Default.GetManagedEntities().FirstOrDefault(heroic =>
                        heroic.GetComponent<Entity>().ID == FollowHeroId);
                    if (hero == null)
                    {
                        return null;
                    }
                    FollowEntity = hero.GetComponent<Entity>();
                }
                else
                {
                    return null;
                }
            }

            // The unit must carry a Commanded component; one without a FollowBehavior gets no
            // task.
            if (newUnit.GetComponent<Entities.Components.Control.Commanded>().HasBehavior<AI.Behaviors.Move.FollowBehavior>() == false)
            {
                return null;
            }

            AI.Behaviors.ABehavior behavior = newUnit.GetComponent<Entities.Components.Control.Commanded>().GetBehavior<AI.Behaviors.Move.FollowBehavior>();
            return new BehaviorTask(behavior, new AI.ParameterBag { TargetObject = FollowEntity });
        }
    }

    public class AttackRallyPoint : RallyPoint
    {
        public Entity AttackObject;

        public override bool Active
        {
            get { return AttackObject != null; }
        }

        public override Base GetRallyBase()
        {
            // Through the container this runs only while Active, so AttackObject is set here.
            return AttackObject.GetComponent<Base>();
        }

        public override void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                // Hits without a Loyal are skipped here, unlike in FollowRallyPoint; the first
                // hostile one becomes the target.
                Loyal other = hits[i].collider.GetComponent<Loyal>();
                if (other != null && loyal.IsHostile(other))
                {
                    AttackObject = other.GetEntity();
                    break;
                }
            }
        }

        public override BehaviorTask GetTask(Units.Unit newUnit)
        {
            if (AttackObject == null || !AttackObject.Active)
            {
                // Clearing the target makes this kind inactive, so the container falls back to the
                // next active kind on later calls.
                AttackObject = null;
                return null;
            }

            if (newUnit.GetComponent<Entities.Components.Control.Commanded>().HasBehavior<AI.Behaviors.Attack.AttackTargetBehavior>() == false)
            {
                return null;
            }

            AI.Behaviors.ABehavior behavior = newUnit.GetComponent<Entities.Components.Control.Commanded>().GetBehavior<AI.Behaviors.Attack.AttackTargetBehavior>();
            return new BehaviorTask(behavior, new AI.ParameterBag { TargetObject = AttackObject });
        }
    }

    public class AreaRallyPoint : RallyPoint
    {
        public override bool Active
        {
            // The origin stands for unset: a click at (0.05, 0.05) has magnitude about 0.07 and
            // leaves the point inactive.
            get { return Position.magnitude > 0.1f; }
        }

        public override Base GetRallyBase()
        {
            return null;
        }

        public override void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount)
        {
            // No hit checks: every click position is stored.
            Position = position;
        }

        public override BehaviorTask GetTask(Units.Unit newUnit)
        {
            if (Position.magnitude < 0.1f)
            {
                return null;
            }

            if (newUnit.GetComponent<Entities.Components.Control.Commanded>().HasBehavior<AI.Behaviors.Move.MoveBehavior>() == false)
            {
                return null;
            }

            AI.Behaviors.ABehavior behavior = newUnit.GetComponent<Entities.Components.Control.Commanded>().GetBehavior<AI.Behaviors.Move.MoveBehavior>();
            return new BehaviorTask(behavior, new AI.ParameterBag { Position = Position });
        }
    }

    public class ChopRallyPoint : RallyPoint
    {
        public override bool Active
        {
            // Active from the stored position, with the same 0.1 threshold as AreaRallyPoint.
            get { return Position.magnitude > 0.1f; }
        }

        public override Base GetRallyBase()
        {
            return null;
        }

        public override void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                Extractive other = hits[i].collider.GetComponent<Extractive>();
                if (other != null && other.ResourceType == EResourceType.Wood)
                {
                    // Stores the click point, not the tree, when any hit is a wood Extractive.
                    Position = position;
                    break;
                }
            }
        }

        public override BehaviorTask GetTask(Units.Unit newUnit)
        {

            if (!newUnit.GetComponent<Entities.Components.Control.Commanded>().HasBehavior(typeof(AI.Behaviors.ExtractResource.ExtractWoodBehavior)))
            {
                return null;
            }

            Vector3 direction = (Vector3)Position - newUnit.transform.position;
            // The nearest wood is searched from 90% of the way between the unit and the rally
            // point. Example: unit at (0, 0) and rally at (10, 0) give a search point of (9, 0).
            Extractive extractive = AI.Bot.Utils.ResourceSearch.WoodSearch.FindClosest( newUnit.transform.position + (direction*0.9f) );
            if (extractive == null)
            {
                // With no wood found near there, the position is reset, which deactivates this
                // kind.
                Position = Vector2.zero;
                return null;
            }

            AI.Behaviors.ABehavior behavior = newUnit.GetComponent<Entities.Components.Control.Commanded>().GetBehavior<AI.Behaviors.ExtractResource.ExtractWoodBehavior>();
            return new BehaviorTask(behavior, new AI.ParameterBag { Extractive = extractive });
        }
    }

    public class MineRallyPoint : RallyPoint
    {
        /// <summary>
        /// The gold Extractive that was clicked; its presence is what makes this kind active.
        /// </summary>
        public Extractive Extrative;

        public override bool Active
        {
            get { return Extrative != null; }
        }

        public override Base GetRallyBase()
        {
            if (Extrative == null)
            {
                return null;
            }
            return Extrative.GetComponent<Base>();
        }

        public override void Activate(Loyal loyal, Vector2 position,
            RaycastHit2D[] hits, int hitCount)
        {
            for (int i = 0; i < hitCount; i++)
            {
                Extractive extrative = hits[i].collider.GetComponent<Extractive>();
                if (extrative != null && extrative.ResourceType == EResourceType.Gold)
                {
                    Extrative = extrative;
                    break;
                }
            }
        }

        public override BehaviorTask GetTask(Units.Unit newUnit)
        {
            Entities.Components.Control.Commanded commanded = newUnit.GetComponent<Entities.Components.Control.Commanded>();
            // A missing or inactive mine clears the field, deactivating this kind for later calls.
            if (Extrative == null || !Extrative.GetComponent<Entity>().Active)
            {
                Extrative = null;
                return null;
            }

            if (!commanded.HasBehavior(typeof(AI.Behaviors.ExtractResource.ExtractGoldBehavior)))
            {
                return null;
            }

            AI.Behaviors.ABehavior behavior = newUnit.GetComponent<Entities.Components.Control.Commanded>().GetBehavior<AI.Behaviors.ExtractResource.ExtractGoldBehavior>();
            return new BehaviorTask(behavior, new AI.ParameterBag { Extractive = Extrative });
        }
    }
}
