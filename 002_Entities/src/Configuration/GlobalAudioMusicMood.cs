namespace Configuration
{
    /// <summary>
    /// The mood of the world.
    /// </summary>
    public enum GlobalAudioMusicMood
    {
        /// <summary>
        /// Members are stored by position, so new moods go at the end.
        /// </summary>
        Generic,
        Basebuilding,
        Dungeon,
        Tension,
        Defense,
        Attack,
        Ambush,
        Boss
    }
}
