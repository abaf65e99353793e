namespace MapEditor.Configuration
{
    /// <summary>
    /// Values of SkirmishPlayer.Intelligence that the editor's test play gives its players:
    /// 0 is the human player, 1 and above a computer player (1 easy, 2 medium, 3 hard) and -1 an
    /// empty slot.
    /// </summary>
    public static class Intelligence
    {
        public const int None = -1;
        public const int Human = 0;
        public const int Bot = 1;
    }
}
