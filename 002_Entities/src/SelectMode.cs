/// <summary>
/// Defines which mode select should be applied. 
/// </summary>
public enum SelectMode
{
    /// <summary>
    /// Indicates addition of selection.
    /// </summary>
    Additive,

    /// <summary>
    /// Indicates clean selection.
    /// </summary>
    Clean, 

    /// <summary>
    /// Indicates subtraction of selection.
    /// </summary>
    Subtractive
}
