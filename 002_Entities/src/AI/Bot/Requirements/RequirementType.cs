using Abilities;

namespace AI.Bot.Requirements
{
    /// <summary>
    /// Defines the type of product.
    /// </summary>
    public enum RequirementType
    {
        /// <summary>
        /// The type for production that results in resources
        /// that are used for unit creation.
        /// </summary>
        Unit,
        
        /// <summary>
        /// The type for production that results in resources
        /// that are used for worker creation.
        /// </summary>
        Worker,

        /// <summary>
        /// The type for production that results in resources
        /// that are used for building creation.
        /// </summary>
        Production,

        /// <summary>
        /// The type for any production that weights
        /// down the bot so it has to cope with individual
        /// dependencies that have to be met before product 
        /// can be created.
        /// </summary>
        Dependency,
        
        /// <summary>
        /// The type for the position requirement.
        /// 
        /// Requires worker to go to certain position.
        /// </summary>
        Position,

        /// <summary>
        /// The type for the cost requirement.
        /// 
        /// Requires cost payment.
        /// </summary>
        Cost,
        
        /// <summary>
        /// The type for the squad requirement.
        /// 
        /// Requires CLUSTER of units (i.e. a squad) to attack target.
        /// </summary>
        Squad,

        /// <summary>
        /// The type for the population requirement.
        /// 
        /// Requires population placeholders because we still do
        /// not have distributed population bonus sources but instead
        /// a collective strength in single building.
        /// </summary>
        Population,
        
        /// <summary>
        /// The type for production that results in 
        /// placing/construction of new building.
        /// </summary>
        Placement,

        /// <summary>
        /// The type for the depository requirement.
        /// 
        /// Requires worker to find resource and build depository on it.
        /// </summary>
        Depository,
        
        /// <summary>
        /// The type for the extractive requirement.
        /// 
        /// Requires worker to go to depository and extract resource.
        /// </summary>
        Extractive
    }
}
