/// <summary>
/// Contract exposing a read-only string identifier named Uid.
/// </summary>
public interface IIdentifiable
{
    string Uid { get; }
}
