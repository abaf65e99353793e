using UnityEngine;

namespace EventManagement
{
    /// <summary>
    /// Possible states of cut-scene execution.
    /// </summary>
    public enum CutSceneState { 
        /// <summary>
        /// Cut-scene lifecycle, from None through Processing to Done.
        /// </summary>
        None, Processing, Done
    }

    /// <summary>
    /// Defines the causes of starting a flow.
    /// </summary>
    public enum CutSceneTrigger {
        /// <summary>
        /// What starts a cut-scene.
        /// </summary>
        None, Event, LevelStart, LevelEnd, ObjectiveComplete
    }
}
