using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities;
using JetBrains.Annotations;
using Maps;
using Placeables;
using Placeables.Components;
using Services;
using Supplies;
using UnityEngine;

namespace Serialization.TaskComponents
{
	/// <summary>
	///   <para>Save for the parameter bag of a behavior task, containing informations about building shadows, products, bases, target objects, corpses etc...</para>
	/// </summary>
	public class ParameterBagSave : IStorable
	{
		/// <summary>
		///   <para>The building shadow identifier, or null.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string BuildingShadowId;

		/// <summary>
		///   <para>The product's identifier, or null.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string Product;

		/// <summary>
		///   <para>The direction as an integer.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public int Direction;

		/// <summary>
		///   <para>The length of the base object's projected position, or -1.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float BaseIdentifier;

		/// <summary>
		///   <para>Null, or the unique identifier of the target object.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string TargetObject;

		/// <summary>
		///   <para>The length of the corpse's transform position, or -1.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float CorpseIdentifier;

		/// <summary>
		///   <para>The length of the extractive's transform position, or -1.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float ExtractiveIdentifier;

		/// <summary>
		///   <para>The length of the interactive's transform position, or -1.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float InteractiveIdentifier;

		/// <summary>
		///   <para>The length of the pickable's transform position, or -1.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float PickableIdentifier;

		/// <summary>
		///   <para>The force boolean.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public bool Force;

		/// <summary>
		///   <para>The position (vector2).</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public Vector2 Position;

		/// <summary>
		///   <para>The unique identifier of the formation anchor or null. If uid is empty, the position will be used. If the position is null, the behavior has to determine a suitable target.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string FormationAnchorIdentifier;

		/// <summary>
		///   <para>Initializes a new instance of the ParameterBagSave for json deserialization.</para>
		/// </summary>
		public ParameterBagSave()
		{
		}

		/// <summary>
		///   <para>Initializes a new instance of the ParameterBagSave with the specified parameterbag.</para>
		/// </summary>
		/// <param name="parameterBag">The parameterbag to initialize the new instance with.</param>
		public ParameterBagSave(ParameterBag parameterBag)
		{
			BuildingShadowId = parameterBag.BuildingShadowId;
			Product = ((parameterBag.Product != null) ? parameterBag.Product.ID : null);
			Direction = (int)parameterBag.Direction;
			// Objects without a uid are stored as the length of their position; -1 means none. Two
			// objects the same distance from the origin get the same key, and loading takes the
			// first match.
			BaseIdentifier = ((parameterBag.BaseObject != null) ? parameterBag.BaseObject.ProjectedPosition.magnitude : -1f);
			TargetObject = ((parameterBag.TargetObject != null) ? parameterBag.TargetObject.Uid : null);
			// The corpse key uses transform.position while the base key uses ProjectedPosition,
			// and loading compares each key with the same kind of position it was saved from.
			CorpseIdentifier = ((parameterBag.Corpse != null) ? parameterBag.Corpse.transform.position.magnitude : -1f);
			ExtractiveIdentifier = ((parameterBag.Extractive != null) ? parameterBag.Extractive.transform.position.magnitude : -1f);
			InteractiveIdentifier = ((parameterBag.InteractiveObject != null) ? parameterBag.InteractiveObject.transform.position.magnitude : -1f);
			PickableIdentifier = ((parameterBag.PickableObject != null) ? parameterBag.PickableObject.transform.position.magnitude : -1f);
			Force = parameterBag.Force;
			Position = parameterBag.Position;
			FormationAnchorIdentifier = parameterBag.FormationAnchorUid;
		}
		public ParameterBag OnAwakeRecreateParameterBag(Map map, IEnumerable<Entity> otherEntities)
		{
			ParameterBag parameterBag = new ParameterBag(Position)
			{
				BuildingShadowId = this.BuildingShadowId, 
				Direction = (Direction)Direction, 
				Force = Force, 
				FormationAnchorUid = FormationAnchorIdentifier
			};
			if (!string.IsNullOrEmpty(Product))
			{
				parameterBag.Product = ZallaraGameAssetProvider.Default.GetProductWithIdentifier(Product);
			}
			// The test is strictly greater than zero, so an object sitting exactly at the origin
			// (length 0) is treated as absent when loading.
			if (BaseIdentifier > 0f)
			{
				// Lengths match within 0.0001. For example, a saved 12.34567 matches an object
				// whose length is between 12.34557 and 12.34577.
				parameterBag.BaseObject = map.GetComponentsInChildren<Base>().FirstOrDefault((Base b) => Math.Abs(b.ProjectedPosition.magnitude - BaseIdentifier) < 0.0001f);
			}
			if (!string.IsNullOrEmpty(TargetObject))
			{
				// The target is only looked up in otherEntities, so it stays null unless its
				// entity is in that collection.
				parameterBag.TargetObject = otherEntities.FirstOrDefault((Entity e) => e.Uid == TargetObject);
			}
			if (CorpseIdentifier > 0f)
			{
				// Corpses are found among the children of the corpse pool rather than the map, so
				// a corpse is only found again if it has been restored into the pool before this
				// runs.
				parameterBag.Corpse = CorpsePool.Default.GetComponentsInChildren<Corpse>().FirstOrDefault((Corpse c) => Math.Abs(c.transform.position.magnitude - CorpseIdentifier) < 0.0001f);
			}
			if (ExtractiveIdentifier > 0f)
			{
				Extractive[] componentsInChildren = map.GetComponentsInChildren<Extractive>();
				parameterBag.Extractive = componentsInChildren.FirstOrDefault((Extractive e) => Math.Abs(e.transform.position.magnitude - ExtractiveIdentifier) < 0.0001f);
			}
			if (InteractiveIdentifier > 0f)
			{
				parameterBag.InteractiveObject = map.GetComponentsInChildren<Interactive>().FirstOrDefault((Interactive i) => Math.Abs(i.transform.position.magnitude - InteractiveIdentifier) < 0.0001f);
			}
			if (PickableIdentifier > 0f)
			{
				parameterBag.PickableObject = map.GetComponentsInChildren<Pickable>().FirstOrDefault((Pickable p) => Math.Abs(p.transform.position.magnitude - PickableIdentifier) < 0.0001f);
			}
			return parameterBag;
		}

		/// <summary>
		/// Deserialization callback.
		/// </summary>
		public void OnDeserialized()
		{
		}
	}
}
