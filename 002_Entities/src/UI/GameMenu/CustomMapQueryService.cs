/*
 * A process-wide service for browsing and subscribing to custom maps that hands each call to one
 * workshop query handler. The handler is picked once, in SetBuildConfig, from the build
 * configuration and created by reflection from a class name. SetBuildConfig must therefore run
 * before QueryItems or SubscribeToItem.
 */
using System;
using System.Collections.Generic;
using Assemblies.Common;
using Configuration;
using UnityEngine;

namespace UI.GameMenu
{
    public class CustomMapQueryService
    {
        /// <summary>
        /// Volatile so that the unlocked first check in Default sees a fully built instance.
        /// </summary>
        private volatile static CustomMapQueryService _default;
        private static readonly object GlobalLock = new object();
        
        private IWorkshopQueryHandler _workshopQueryHandler;
        
        public static CustomMapQueryService Default
        {
            get
            {
                if (_default != null) return _default;
                // Double-checked locking: the second check inside the lock stops two threads that
                // both saw null from each creating an instance.
                lock (GlobalLock)
                {
                    if (_default == null) _default = new CustomMapQueryService();
                }
                return _default;
            }
        }
        
        public void SetBuildConfig(BuildConfig buildConfig)
        {
            // Do not override if it is already set
            if (_workshopQueryHandler != null)
                return;
            
            // A null config takes the else branch and gets the non-Steam handler.
            if (buildConfig && buildConfig.SteamManagerEnabled)
            {
                // The Steam handler is found by name in a separately loaded assembly, so this code
                // holds no compile-time reference to that type.
                _workshopQueryHandler = InstantiateQueryHandler("Assemblies.Steam.SteamQueryHandler", "SteamAssembly");
            }
            else
            {
                _workshopQueryHandler =InstantiateQueryHandler("UI.GameMenu.CustomQueryHandler");
            }
        }
        
        public void QueryItems(MonoBehaviour caller, uint page, Action<bool, string, List<MapItem>> resultAction)
        {
            _workshopQueryHandler.QueryItems(caller, page, resultAction);
        }

        public void SubscribeToItem(MonoBehaviour caller, string identifier, Action<CustomMapData> successAction)
        {
            _workshopQueryHandler.SubscribeToItem(caller, identifier, successAction);
        }

        private IWorkshopQueryHandler InstantiateQueryHandler(string fullClassName)
        {
            Type type = Type.GetType(fullClassName);
            // Returns null when the type is not found or does not implement IWorkshopQueryHandler.
            // Without an assembly name, the type is looked up in the calling assembly and the core
            // library.
            return type == null ? null : Activator.CreateInstance(type) as IWorkshopQueryHandler;
        }
        
        private IWorkshopQueryHandler InstantiateQueryHandler(string fullClassName, string assemblyName)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(assemblyName);

            Type type = assembly?.GetType(fullClassName);

            return type == null ? null : Activator.CreateInstance(type) as IWorkshopQueryHandler;
        }
    }
}
