namespace Supplies
{
    /// <summary>
    /// Resources extractable from entities..
    /// </summary>
    public enum EResourceType
    {
        /// <summary>
        /// Values start at 1, so 0 is not a valid type.
        /// </summary>
        Wood = 1, Gold = 2, Population = 3
    }

    /// <summary>
    /// Raised when an extractive is extracted from.
    /// </summary>
    public delegate void Extracted(Extractive extractive);
    
    /// <summary>
    /// An interface common for all extractives.
    /// </summary>
    public interface IExtractive
    {
        /// <summary>
        /// Extractive source of one resource type.
        /// </summary>
        EResourceType GetResourceType();

        void AddExtractedDelegate(Extracted extracted);
        void RemoveExtractedDelegate(Extracted extracted);

        event Extracted ExtractedDelegates;
    }
}
