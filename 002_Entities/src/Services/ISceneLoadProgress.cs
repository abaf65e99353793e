namespace Services
{
    /// <summary>
    /// Callbacks for scene loading: OnInit, then SetProgress calls, then OnComplete.
    /// </summary>
    public interface ISceneLoadProgress
    {
        /// <summary>
        /// When the scene load progress is initiated.
        /// </summary>
        void OnInit();
        
        /// <summary>
        /// Sends progress to be set.
        /// </summary>
        /// <param name="progress"></param>
        void SetProgress(float progress);
        
        /// <summary>
        /// Completes the progress.
        /// </summary>
        void OnComplete();
    }
}
