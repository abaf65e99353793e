namespace Entities.Components.Attack.Configs
{
    /// <summary>
    /// Types different attacks can aim at.
    /// </summary>
    public enum AttackEntityType {
        /// <summary>
        /// Which entity kind an attack may target.
        /// </summary>
        All, Unit, Building
    }
}
