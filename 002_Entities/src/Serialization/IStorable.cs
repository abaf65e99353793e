namespace Serialization
{
    /// <summary>
    /// Marks a class whose members marked with StoreAttribute are saved by ES2Storable.
    /// </summary>
    public interface IStorable
    {
    }
}
