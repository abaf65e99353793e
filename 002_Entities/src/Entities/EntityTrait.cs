namespace Entities
{
    /// <summary>
    /// List of common traits.
    /// </summary>
    public enum EntityTrait
    {
        /// <summary>
        /// Traits checked against attack types such as Demonic and Holy.
        /// </summary>
        MagicImmune, Demon, Holy
    }
}
