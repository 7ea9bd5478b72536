namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines the INFO type that Torrovio Agent will provide.
    /// </summary>
    public enum InfoType
    {
        /// <summary>
        /// Member Details.
        /// </summary>
        MemberDetails,

        /// <summary>
        /// Instance Name
        /// </summary>
        InstanceName,

        /// <summary>
        /// Instance Unique ID
        /// </summary>
        InstanceUniqueId,
        
        /// <summary>
        /// Type prototype for the member.
        /// </summary>
        MemberPrototype
    }
}
