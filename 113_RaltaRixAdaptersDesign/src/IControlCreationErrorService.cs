using System;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for managing the errors encountered when creating
    ///   <see cref="IControl"/> instances on an <see cref="ITargetDesignerContainer"/>.
    /// </summary>
    public interface IControlCreationErrorService {
        /// <summary>
        ///   Adds an error for the specified <see cref="IControl"/>.
        /// </summary>
        /// <param name="control">
        ///   The <see cref="IControl"/> for which the error 
        ///   is added.
        /// </param>
        /// <param name="error">The error to add.</param>
        void AddError(IControl control, string error);

        /// <summary>
        ///   Replaces the errors for the specified <see cref="IControl"/>.
        /// </summary>
        /// <param name="control">
        ///   The <see cref="IControl"/> for which the error 
        ///   is added.
        /// </param>
        /// <param name="error">The error to add.</param>
        /// <exception cref="ArgumentNullException">
        ///   Thrown when the <paramref name="error"/> parameter is null.
        /// </exception>
        void SetError(IControl control, string error);
    }
}
