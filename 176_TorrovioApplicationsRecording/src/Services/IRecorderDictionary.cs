using System;
using System.Collections.Generic;
using Torrovio.Applications.Recording.Recorders;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// A collection of recorders.
    /// </summary>
    public interface IRecorderDictionary
    {
        /// <summary>
        /// Gets a collection of recorders that support the specified target type.
        /// </summary>
        /// <param name="targetType">The type of target to get recorders for.</param>
        /// <returns>The collection of recorders for the target.</returns>
        IEnumerable<ITargetRecorder> GetRecorders(Type targetType);

        /// <summary>
        /// Is the specified type a currently recordable type?
        /// </summary>
        /// <param name="targetType">The type of target (control) to check for recording.</param>
        /// <returns>True, if it has recorders for the type. False, otherwise.</returns>
        bool IsRecordable(Type targetType);

        /// <summary>
        /// Is the specified type a currently recordable type for actions?
        /// </summary>
        /// <param name="targetType">The type of target (control) to check for recording.</param>
        /// <returns>True, if it has recorders for the type. False, otherwise.</returns>
        bool IsRecordableAction(Type targetType);
    }
}
