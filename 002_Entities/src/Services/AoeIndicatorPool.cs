using System.Collections.Generic;
using UnityEngine;

namespace Services
{
	public class AoeIndicatorPool : MonoBehaviour 
	{
		/// <summary>
		/// There is one indicator per prefab name, so two prefabs with the same name share a single
		/// instance.
		/// </summary>
		private readonly Dictionary<string, AoeIndicator> _indicators = new Dictionary<string, AoeIndicator>();

		private static AoeIndicatorPool _default;

		/// <summary>
		///   <para>Access the AoeIndicatorPool.</para>
		/// </summary>
		public static AoeIndicatorPool Default
		{
			get
			{
				if (_default == null)
				{
					// Falls back to a scene search when Awake has not run yet or the instance was
					// destroyed; returns null if there is none.
					_default = FindObjectOfType<AoeIndicatorPool>();
				}

				return _default;
			}
		}


		/// <summary>
		///   <para>Setup the instance of the AoeIndicatorPool.</para>
		/// </summary>
		public void Awake()
		{
			_default = this;
		}
	
		private void OnDestroy()
		{
			_default = null;
		}


		/// <summary>
		///   <para>Initializes an AoeIndicator game object.</para>
		/// </summary>
		/// <returns>
		///   <para>The built game object.</para>
		/// </returns>
		/// <param name="prefab">The prefab gameobject used to build the AoeIndicator game object.</param>
		private AoeIndicator CreateIndicator(AoeIndicator prefab)
		{
			var go = Instantiate(prefab);
			go.name = prefab.name;
			go.transform.SetParent(transform, false);
			
			return go;
		}
		

		/// <summary>
		/// The same instance is returned on every call, so two callers using one prefab move and
		/// resize the same marker.
		/// </summary>
		public AoeIndicator GetIndicator(AoeIndicator prefab, float size=1f)
		{
			if (!_indicators.ContainsKey(prefab.name))
			{
				_indicators[prefab.name] = CreateIndicator(prefab);
			}

			AoeIndicator indicator = _indicators[prefab.name];
			indicator.Resize(size);
			return indicator;
		}
	}
}
