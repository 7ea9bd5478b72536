using System;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Interface defining control HWND mapping behavior
    /// </summary>
    public interface IControlHwndMap
    {
        /// <summary>
        /// Whether the map contains the given control id
        /// </summary>
        /// <param name="controlId">The control id to search for</param>
        /// <returns>Whether the id is found</returns>
        bool Contains(ulong controlId);

        /// <summary>
        /// The hwnd related to the given control id in the map or IntPtr.Zero if it
        /// cannot be found
        /// </summary>
        /// <param name="controlId">The control id to obtain the hwnd for</param>
        /// <returns>The hwnd for the given control id or IntPtr.Zero</returns>
        IntPtr GetHwnd(ulong controlId);

        /// <summary>
        /// Removes the given control id from the map
        /// </summary>
        /// <param name="controlId">The control id to remove</param>
        /// <returns>Whether the control id was removed</returns>
        bool Remove(ulong controlId);

        /// <summary>
        /// Adds the given id and hwnd if it doesn't already exist
        /// or updates the hwnd if it does
        /// </summary>
        /// <param name="controlId">The control id to add or update</param>
        /// <param name="hwnd">The hwnd of the control to add or update</param>
        void AddOrUpdate(ulong controlId, IntPtr hwnd);
    }
}
