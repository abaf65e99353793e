namespace Abilities
{
    /// <summary>
    /// Types of voice responses.
    /// </summary>
	public enum VoiceResponse { Command, Attack }
}
