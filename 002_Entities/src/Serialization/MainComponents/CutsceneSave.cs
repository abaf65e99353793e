/*
 * Saves a cutscene's playback state under its GameObject name. On load, it writes that state back
 * to the first cutscene in the given set that has the same name.
 */
using System.Collections.Generic;
using System.Linq;
using EventManagement;
using JetBrains.Annotations;

namespace Serialization.MainComponents
{
    public class CutsceneSave : IStorable
    {
        [Store, UsedImplicitly]
        public string ObjectIdentifier;

        [Store, UsedImplicitly]
        public int State;

        public CutsceneSave()
        {
        }

        public CutsceneSave(CutScene cutscene)
        {
            ObjectIdentifier = cutscene.gameObject.name;
            State = (int)cutscene.State;
        }


        /// <summary>
        /// State is stored as the int value of CutSceneState and cast back here; if no name
        /// matches, nothing changes.
        /// </summary>
        public void OnAwakeSetupCutscene(IEnumerable<CutScene> cutscenes)
        {
            var foundCutsceneScene = cutscenes.FirstOrDefault(i => i.gameObject.name == ObjectIdentifier);
            if (foundCutsceneScene != null)
            {
                foundCutsceneScene.State = (CutSceneState)State;
            }
        }

        public void OnDeserialized()
        {
        }
    }
}
