using System;

namespace Torrovio.Shared.Remoting.Common
{
    /// <summary>
    /// Represents a pass by referenced parameter class used to return a modified value from the remote host.
    /// </summary>
    public class OutParamInfo
    {
        /// <summary>
        /// Index is the position in the caller's argument array that receives the returned value.
        /// </summary>
        public int Index { get; set; }

        public string? Name { get; set; }

        public ObjectInfo ValueInfo { get; set; } = null!;

        /// <summary>
        /// This constructor is parameterless to support referencing of DLL using dynamic
        /// </summary>
        public OutParamInfo() { }

        /// <summary>
        /// Requires a non-blank name and a non-null value, while the public constructor checks
        /// neither.
        /// </summary>
        internal OutParamInfo( int index, string name, ObjectInfo valueInfo )
        {
            if ( string.IsNullOrWhiteSpace( name ) )
            {
                throw new ArgumentNullException( nameof( name ) );
            }

            this.Index = index;
            this.Name = name;
            this.ValueInfo = valueInfo ?? throw new ArgumentNullException( nameof( valueInfo ) );
        }
    }
}
