namespace Torrovio.Upgrade.Services
{
    #region Aliases

    using System;
    using System.Collections.Generic;
    using System.Xml.Xsl;

    #endregion

    /// <summary>
    /// The Transformation service interface.
    /// </summary>
    public interface ITransformationService
    {
        #region Other methods

        /// <summary>
        /// This methods collects all available transformations versions.
        /// </summary>
        /// <returns>
        /// Collection of versions.
        /// </returns>
        IEnumerable<Version> GetTransformationVersions();

        /// <summary>
        /// This methods returns latest available transformation.
        /// </summary>
        /// <returns>
        /// A transformation.
        /// </returns>
        Version GetTransformationVersion();

        /// <summary>
        /// This method returns a transformations for given version.
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// A transformation.
        /// </returns>
        XslCompiledTransform GetTransformation(Version version);

        /// <summary>
        /// Transforms file up to specified version.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// Transformed file contents.
        /// </returns>
        string TransformFile(string path, Version version);

        /// <summary>
        /// Transforms file contents up to specified version.
        /// </summary>
        /// <param name="contents">
        /// The contents.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// Transformed file contents.
        /// </returns>
        string TransformContents(string contents, Version version);

        #endregion
    }
}
