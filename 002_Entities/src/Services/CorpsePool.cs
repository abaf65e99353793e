using System.Collections.Generic;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities.Units;
using UnityEngine;
using Assert = UnityEngine.Assertions.Assert;

namespace Services
{
	/// <summary>
	///   <para>A pool for corpses.</para>
	/// </summary>
	public class CorpsePool : MonoBehaviour
	{
		[SerializeField]
		private int _initialPoolSize = 5;

		[SerializeField]
		private Material _colorShiftMaterial;
		
		/// <summary>
		/// A queue, so the corpse that has been idle longest is reused first.
		/// </summary>
		private readonly Queue<Corpse> _corpses = new Queue<Corpse>(10);

		private static CorpsePool _default;
		private GameObject _tmpCorpse;
		private int _corpseCount;


		/// <summary>
		///   <para>Access the CorpsePool.</para>
		/// </summary>
		public static CorpsePool Default
		{
			get
			{
				if (_default == null)
				{
					_default = FindObjectOfType<CorpsePool>();
				}

				return _default;
			}
		}


		/// <summary>
		///   <para>Setup the singleton instance of the CorpsePool.</para>
		/// </summary>
		public void Awake()
		{
			_default = this;

			// A pool that already has children, such as one from a loaded scene, is not filled up
			// again.
			if (transform.childCount != 0)
			{
				return;
			}

			for (int i = 0; i < _initialPoolSize; i++)
			{
				// New corpses go through Return, so they begin inactive and reset, the same as
				// recycled ones.
				Return(_createCorpse());
			}
		}

		private void OnDestroy()
		{
			_default = null;
		}


		/// <summary>
		///   <para>Initializes a Corpse game object.</para>
		/// </summary>
		/// <returns>
		///   <para>The built game object.</para>
		/// </returns>
		private Corpse _createCorpse()
		{
			_tmpCorpse = new GameObject
			{
				name = ("Corpse" + _corpseCount.ToString())
			};
			_tmpCorpse.transform.SetParent(transform);
			_corpseCount++;

			return Corpse.AddTo(_tmpCorpse, this._colorShiftMaterial);
		}

		/// <summary>
		///   <para>Returns a corpse for the specified unit.</para>
		/// </summary>
		public Corpse GetCorpse(Unit unit, bool leaveCorpse = true)
		{
			Corpse corpse = FetchCorpse();
			corpse.Init(unit, leaveCorpse);
			
			return corpse;
		}

		/// <summary>
		///   <para>Fetch a corpse from the pool, initializing one if necessary.</para>
		/// </summary>
		/// <returns>
		///   <para>A corpse fetched from the pool.</para>
		/// </returns>
		private Corpse FetchCorpse()
		{
			// An empty pool makes a new corpse, so the pool grows and is never reduced.
			return _corpses.Count == 0 ? _createCorpse() : _corpses.Dequeue();
		}

		/// <summary>
		///   <para>Returns the given corpse to the pool, ready for reuse.</para>
		/// </summary>
		/// <param name="corpse">The corpse to return to the pool.</param>
		public void Return(Corpse corpse)
		{
			// Nothing prevents adding the same corpse twice, which would let it be handed out
			// twice.
			_corpses.Enqueue(corpse);
			corpse.gameObject.SetActive(false);
			corpse.Deactivate();

		}
	}
}
