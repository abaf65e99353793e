namespace Entities
{
    /// <summary>
    /// Called when production of a producable is completed.
    /// </summary>
    public delegate void ProgressCompleted(IProducable producable);

    /// <summary>
    /// Defines common methods of everything able to produce producables.
    /// </summary>
    public interface IProduction
    {
        /// <summary>
        /// Only one producable is in progress at a time; CompleteProgress raises
        /// ProgressCompletedDelegates.
        /// </summary>
        void StartProgress(IProducable producable);
        void CompleteProgress(IProducable producable);
        /// <summary>
        /// Progress of the current build, while IsInProgress is true.
        /// </summary>
        float GetProgress();
        bool IsInProgress();
        IProducable GetBuildable();

        event ProgressCompleted ProgressCompletedDelegates;

        /// <summary>
        /// Explicit subscribe and unsubscribe for the completion event; unsubscribe to avoid
        /// callbacks to destroyed objects.
        /// </summary>
        void AddProgressCompletedDelegate(ProgressCompleted subscriber);
        void RemoveProgressCompletedDelegate(ProgressCompleted subscriber);
    }
}
