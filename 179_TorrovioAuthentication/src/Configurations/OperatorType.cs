namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// The operator a configuration is kept for; one configuration per authentication type and operator.
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// The signed-in user or robot.
        /// </summary>
        Regular,

        /// <summary>
        /// The RPA service operator.
        /// </summary>
        RpaService,

        /// <summary>
        /// The operator that registers robots.
        /// </summary>
        Registration
    }
}
