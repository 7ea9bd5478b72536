using System;

namespace RaltaRix.Transform
{
    /// <summary>
    /// The extension object the legacy upgrade hands its xsl transformations (as http://www.raltarix.com).
    /// It holds the service provider of the upgrade.
    /// </summary>
    public class TransformationExtensionObject
    {
        private readonly IServiceProvider mServiceProvider;

        public TransformationExtensionObject(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
        }
    }
}
