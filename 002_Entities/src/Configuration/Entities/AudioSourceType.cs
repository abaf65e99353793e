namespace Configuration.Entities
{
    /// <summary>
    /// Defines type of audio source an attack clip is played with.
    /// </summary>
    public enum AudioSourceType
    {
        /// <summary>
        /// Indicates that the attack clip should be played
        /// with attack-related source.
        /// </summary>
        Attack,

        /// <summary>
        /// Indicates that the attack clip should be played
        /// with impact-related source.
        /// </summary>
        Impact,

        /// <summary>
        /// Indicates that the attack clip should be played
        /// with voice-related source.
        /// </summary>
        Voice
    }
}
