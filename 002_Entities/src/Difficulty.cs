/// <summary>
/// Three difficulty levels with default ordinals zero to two, declared from Easy to Hard.
/// </summary>
public enum Difficulty { Easy, Medium, Hard }
