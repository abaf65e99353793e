/*
 * Contract for publishing a map: register refresh, progress and completion callbacks, request a
 * create or update, and call Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assemblies.Common
{
    public interface IMapPublisher
    {
        void SetupCallback(Action updateSerializedDataAction, Action<string, float> progressCallback, Action<bool> doneCallback);

        void CreateOrUpdateMap(MonoBehaviour caller, PublishedMetadata meta, string contentFolderPath, string previewImagePath, IList<string> tags);

        void Update();
    }
}
