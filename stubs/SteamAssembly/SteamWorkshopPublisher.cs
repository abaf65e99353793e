// Stand-in for the game's Steam assembly: the workshop publisher, which fails because Steam is not available.
using System;
using System.Collections.Generic;
using Assemblies.Common;
using UnityEngine;

namespace Assemblies.Steam
{
    public class SteamWorkshopPublisher : IMapPublisher
    {
        private Action _updateSerializedDataAction;
        private Action<string, float> _progressCallback;
        private Action<bool> _doneCallback;

        public void SetupCallback(Action updateSerializedDataAction, Action<string, float> progressCallback, Action<bool> doneCallback)
        {
            _updateSerializedDataAction = updateSerializedDataAction;
            _progressCallback = progressCallback;
            _doneCallback = doneCallback;
        }

        /// <summary>
        /// Reports the failure through the progress and done callbacks at once.
        /// </summary>
        public void CreateOrUpdateMap(MonoBehaviour caller, PublishedMetadata meta, string contentFolderPath, string previewImagePath, IList<string> tags)
        {
            if (_progressCallback != null)
            {
                _progressCallback(SteamQueryHandler.NotAvailableMessage, 1f);
            }

            if (_doneCallback != null)
            {
                _doneCallback(false);
            }
        }

        public void Update()
        {
        }
    }
}
