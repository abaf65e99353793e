/*
 * Sends one publish request to every available IMapPublisher and merges their outcomes into a
 * single callback. Awake creates the publishers by reflection: the custom web publisher is always
 * tried, and the Steam one only when the build config enables Steam. A type that can't be found is
 * simply left out. Callers run SetupCallback and then CreateOrUpdateMap; each publisher receives
 * this component to host its coroutines and reports back through OnSinglePublisherDone, which
 * counts the publishers down to zero.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assemblies.Common;
using Configuration;
using JetBrains.Annotations;
using UnityEngine;

namespace MapEditor.Publishing
{
	public class MapPublisher : MonoBehaviour
	{
		[SerializeField] private BuildConfig _buildConfig;
		
		private static MapPublisher _default;
		private readonly List<IMapPublisher> _publishers = new();
		private int _publishersPublishing;
		private bool _publishingSuccessful;
		private Action<bool> _doneCallback;
		private float _nextProgressTimestamp;

		/// <summary>
		/// Finds the first MapPublisher in the scene lazily and caches it; if the cached object was
		/// destroyed, Unity's null check fails and the scene is searched again.
		/// </summary>
		public static MapPublisher Default => _default = _default != null ? _default : FindObjectOfType<MapPublisher>();

		private void Awake()
		{
			_publishers.Clear();
			
			IMapPublisher crowflow = InstantiatePublisher("MapEditor.Publishing.CustomMapPublisher");
			if (crowflow != null) _publishers.Add(crowflow);
			if (_buildConfig != null && _buildConfig.SteamManagerEnabled)
			{
				IMapPublisher steam = InstantiatePublisher("Assemblies.Steam.SteamWorkshopPublisher", "SteamAssembly");
				if (steam != null) _publishers.Add(steam);
			}
		}

		public void SetupCallback(Action updateSerializedDataAction, Action<string, float> progressCallback,
			Action<bool> doneCallback)
		{
			_doneCallback = doneCallback;
			foreach (IMapPublisher publisher in _publishers)
			{
				publisher.SetupCallback(updateSerializedDataAction, progressCallback, OnSinglePublisherDone);
			}
		}

		public void CreateOrUpdateMap(PublishedMetadata meta, string contentFolderPath, string previewImagePath,
			IList<string> tags)
		{
			// The counter is reset for each publish; with no publishers it starts at 0, so the
			// combined done callback is never reached.
			_publishersPublishing = _publishers.Count;
			_publishingSuccessful = true;
			
			foreach (IMapPublisher publisher in _publishers)
			{
				publisher.CreateOrUpdateMap(this, meta, contentFolderPath, previewImagePath, tags);
			}
		}

		private void Update()
		{
			if (_nextProgressTimestamp > Time.time) return;
			_nextProgressTimestamp = Time.time + 1;
			
			foreach (IMapPublisher publisher in _publishers)
			{
				publisher.Update();
			}
		}

		
		private void OnSinglePublisherDone(bool success)
		{
			// One failure makes the whole run fail; with two publishers reporting true and then
			// false, the result is false once the second one reports.
			_publishingSuccessful = _publishingSuccessful && success;
			_publishersPublishing--;

			// The combined callback fires only when the last publisher reports.
			if (_publishersPublishing == 0 && _doneCallback != null)
			{
				_doneCallback(_publishingSuccessful);
			}
		}
		
		private static IMapPublisher InstantiatePublisher(string fullClassName)
		{
			// Type.GetType with a bare name searches only the calling assembly and the core
			// library; the as-cast gives null for a type that does not implement IMapPublisher.
			Type type = Type.GetType(fullClassName);
			return type != null ? Activator.CreateInstance(type) as IMapPublisher : null;
		}
		
		private IMapPublisher InstantiatePublisher(string fullClassName, string assemblyName)
		{
			Assembly assembly = Assembly.Load(assemblyName);
			Type type = assembly != null ? assembly.GetType(fullClassName) : null;
			return type != null ? Activator.CreateInstance(type) as IMapPublisher : null;
		}
	}
}
