/*
 * Exception carrying the names that could not be mapped to dispatch IDs. Names returns the array
 * passed in, or null when the parameterless constructor was used.
 */
using System;
using Torrovio.Exceptions;

namespace RaltaRix.Common.Utils;

/// <summary>
///  Exception thrown when the input Name cannot be translated into a Dispatch
///  ID if it is not purely numeric.
/// </summary>
[Serializable()]
public class UnknownNameDispIdException : Torrovio.Exceptions.BaseApplicationException
{
    /// <summary>
    /// Stored as given, not copied, so later changes the caller makes to the array show through
    /// Names.
    /// </summary>
    private readonly string[] mNames;

    public UnknownNameDispIdException()
    {
    }

    public UnknownNameDispIdException(string[] names)
    {
        mNames = names;
    }

    public UnknownNameDispIdException(string[] names, string msg)
        : base(msg)
    {
        mNames = names;
    }

    public string[] Names
    {
        get
        {
            return mNames;
        }
    }
}
