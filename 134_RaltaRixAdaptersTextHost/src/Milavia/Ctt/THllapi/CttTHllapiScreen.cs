/*
 * Supplies CTT THLLAPI field discovery on top of the WinHllapi screen. FindNextField locates the
 * next field after a position, measures it, fetches its attribute bytes through
 * QueryFieldAttributes and wraps everything in a CttTHllapiField. The position is passed back by
 * reference so the caller can step through the screen field by field. QueryFieldAttributes makes
 * one WinHLLAPI call on the owning session and turns each non-success return code into a
 * NativeException.
 */
using System;

namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
    /// <summary>
    /// Represents a CttTHllapi RaltaRix.Adapters.Text.NativeClasses.NativeScreen.
    /// </summary>
    public class CttTHllapiScreen : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiScreen
    {
        #region Constructors

        /// <summary>
        /// Initialize a new instance of the CttTHllapiScreen.
        /// </summary>
        public CttTHllapiScreen(RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiSession session)
            : base(session)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Finds the next field in the screen based on a startingPosition and returns that field.
        /// </summary>
        /// <param name="startingPosition"></param>
        /// <returns>RaltaRix.Adapters.Text.Native.Interfaces.IO.NativeField</returns>
        public override RaltaRix.Adapters.Text.NativeClasses.NativeField FindNextField(ref int startingPosition)
        {
            Host.WinHllapi.FindFieldOptions findOption;
            // With FastFieldQuery on (CttTHllapiAdapter turns it on), protected fields are skipped
            // entirely, so only unprotected fields come back.
            if (this.mSession.FastFieldQuery)
            {
                findOption = Host.WinHllapi.FindFieldOptions.NextUnprotected;
            }
            else
            {
                findOption = Host.WinHllapi.FindFieldOptions.Next;
            }
            int fieldPosition = FindFieldPosition(startingPosition, findOption);
            
            // Positions outside 1..Length end the scan: null tells the caller there is no further
            // field.
            if (fieldPosition <= 0 || fieldPosition > mSession.Length)
            {
                return null;
            }

            // The length lookup uses Current, so it measures the field just found and not the one
            // after it.
            int fieldLength = FindFieldLength(fieldPosition, Host.WinHllapi.FindFieldOptions.Current);
            byte[] fieldAttributesData = (byte[])QueryFieldAttributes(fieldPosition);

            // Moved forward only when a field was found. Left unchanged when null is returned.
            startingPosition = fieldPosition;
            return new CttTHllapiField(fieldPosition, fieldLength, this, fieldAttributesData);
        }

        /// <summary>
        /// Queries attributes for field at specified position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public byte[] QueryFieldAttributes(int position)
        {
            // Reads Connected only for the getter's effect, and the value is discarded.
            _ = mSession.Connected;

            // In the call, rc carries the function number and returnStatus goes in holding the
            // position and comes back holding the return code.
            short rc = (short)Host.WinHllapi.WinHllapiFunctions.QueryFieldAttribute;
            string area = "";
            short attributeByte = 0;
            short returnStatus = (short)position;
            ((Host.WinHllapi.WinHllapiSession)mSession).WinHLLAPI(ref rc, area, ref attributeByte, ref returnStatus);

            // The status values from the WinHLLAPI call are compared with WinHllapiReturnCodes.
            // Only Successful returns data.
            switch (returnStatus)
            {
                case (int)Host.WinHllapi.WinHllapiReturnCodes.InvalidPSPositionValue:
                    throw new RaltaRix.Adapters.Text.NativeInterfaces.NativeException(
                        returnStatus,
                        "PS Position value specified is invalid.");
                case (int)Host.WinHllapi.WinHllapiReturnCodes.SystemError:
                    throw new RaltaRix.Adapters.Text.NativeInterfaces.NativeException(
                        returnStatus,
                        "The function failed due to a system error.");
                case (int)Host.WinHllapi.WinHllapiReturnCodes.UnformattedPresentationSpace:
                    throw new RaltaRix.Adapters.Text.NativeInterfaces.NativeException(
                        returnStatus,
                        "Field attribute not found due to unformatted Host session presentation space.");
                case (int)Host.WinHllapi.WinHllapiReturnCodes.Successful:
                    // GetBytes on a short always gives two bytes, so the result passes
                    // Parse6530Attributes' length check. On a little-endian machine, index 0 holds
                    // the low byte.
                    return BitConverter.GetBytes(attributeByte);
                case (int)Host.WinHllapi.WinHllapiReturnCodes.NotConnected:
                    throw new RaltaRix.Adapters.Text.NativeInterfaces.NativeException(
                        returnStatus, 
                        "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                // Any code not listed above, including any success variant, is treated as an
                // error.
                default:
                    throw new RaltaRix.Adapters.Text.NativeInterfaces.NativeException(
                        returnStatus, 
                        "Unknown error.");
            }
        }

        #endregion
    }
}
