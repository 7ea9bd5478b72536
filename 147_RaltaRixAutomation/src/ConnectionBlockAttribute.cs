/*
 * Marks a class, method, property or event with the block type a designer should create for an
 * explicit connection, plus a default display name and whether users may edit it. Constructors
 * taking a Type store it directly after a null check. Constructors taking a type name and an
 * assembly name resolve the Type only while the design environment flag is set, and otherwise
 * leave BlockType null. Shorter overloads chain into the longest ones, supplying an empty name and
 * false for the flags. All state is fixed at construction and exposed through read-only
 * properties.
 */
using System;

namespace RaltaRix.Automation
{
    /// <summary>
    /// <para>When designers explicity create connections as apposed to those listed as allowed connections on a <see cref="BlockAttribute"/>, they
    /// will use this attribute to guide them in locating a <see cref="BlockBase"/> to create.</para>
    /// <para>The default behavior of a ConnectionBlockAttribute without any arguments specifying either BlockType or AssemblyName assumes 
    /// that a block is to be created that matches the <see cref="BlockAttribute"/> of an equivalent 'Type' based on 
    /// namespace, type name and assembly name.</para>
    /// <para>Because this use of the attribute is most common, a number of shortcut constructors are provided to handle this 
    /// use. If a BlockType is passed as the first argument, this indicates that a different block type is to be used. If changes
    /// to the method definition are necessary after the initial creation, it is possible that a new anonymous type may result. In these cases
    /// one must use either of the constructors that specify a AssemblyName (and BlockType) in order to locate the correct block type. If no changes
    /// have been made to the flow method post creation, one should use a constructor that specifies a BlockType first.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class ConnectionBlockAttribute : Attribute
    {
        /// <summary>
        /// Stays null for the parameterless constructor, and for the string-based constructors when
        /// they run outside the design environment; readers of BlockType must expect null.
        /// </summary>
        private Type mBlockType;
        /// <summary>
        /// Set only by the string-based constructors; the Type-based ones leave it false.
        /// </summary>
        private bool mUseSerializedBlockType;
        /// <summary>
        /// False unless a constructor that takes canEditDisplayName receives true; every shorter
        /// overload passes false.
        /// </summary>
        private bool mCanEditDisplayName;
        /// <summary>
        /// Starts as an empty string so the parameterless constructor still exposes a non-null
        /// name; the other constructors overwrite it with whatever defaultName they receive,
        /// including null.
        /// </summary>
        private string mDefaultName = string.Empty;

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type'</para>
        /// </summary>
        public ConnectionBlockAttribute()
        {
        }
        /// <summary>
        /// Exposed Constructor.  No AssemblyName is required as it is the same as the containing design.
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="defaultName">The initial default name for this connection block. Use GetName and SetName to obtain the current name.</param>
        /// <param name="canEditDisplayName">Indicates whether the designer will let users set the name of this connection.</param>
        public ConnectionBlockAttribute(Type blockType, string defaultName, bool canEditDisplayName)
        {
            // Only the Type-based path rejects a null type; the string-based constructors accept
            // any blockType and assemblyName without checking them.
            if (blockType == null)
            {
                throw new ArgumentNullException("blockType");
            }

            // The Type is kept as given, with no lookup by name, so this path does not depend on
            // the design environment flag.
            mBlockType = blockType;

            // The two shorter Type-based overloads reach here with String.Empty and false, so a
            // bare ConnectionBlockAttribute(someType) yields an empty DefaultName and
            // CanEditDisplayName of false.
            mDefaultName = defaultName;
            mCanEditDisplayName = canEditDisplayName;
        }

        /// <summary>
        /// Exposed Constructor. No AssemblyName is required as it is the same as the containing design.
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="defaultName">The initial default name for this connection block. Use GetName and SetName to obtain the current name.</param>
        public ConnectionBlockAttribute(Type blockType, string defaultName) : this(blockType, defaultName, false)
        {
        }

        /// <summary>
        /// Exposed Constructor.  No AssemblyName is required as it is the same as the containing design.
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        public ConnectionBlockAttribute(Type blockType) : this(blockType, String.Empty, false)
        {
        }

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type', AssemblyName and DisplayText.</para>
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="assemblyName">The name of the assembly to locate the methods block type in</param>
        /// <param name="defaultName">The initial default name for this connection block. Use GetName and SetName to obtain the current name.</param>
        /// <param name="canEditDisplayName">Indicates whether the designer will let users set the name of this connection.</param>
        public ConnectionBlockAttribute(string blockType, string assemblyName, string defaultName, bool canEditDisplayName) :
            this(blockType, assemblyName, defaultName, canEditDisplayName, false)
        {
        }

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type', AssemblyName and DisplayText.</para>
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="assemblyName">The name of the assembly to locate the methods block type in</param>
        /// <param name="defaultName">The initial default name for this connection block. Use GetName and SetName to obtain the current name.</param>
        /// <param name="canEditDisplayName">Indicates whether the designer will let users set the name of this connection.</param>
        /// <param name="useSerializedBlockType">Indicates whether to look for the .NET Type based on the block type being serialized - otherwise looks for the .NET Type directly, useful for when the .NET Type name is a .NET keyword - e.g RunBlock</param>
        public ConnectionBlockAttribute(string blockType, string assemblyName, string defaultName, bool canEditDisplayName, bool useSerializedBlockType)
        {  
            // Resolution is skipped when the flag is false, so BlockType stays null while the name
            // and flag fields below are still assigned.
            if (EnvironmentProperties.DesignEnvironment)
            {
                // The assembly name is passed before the type name, the reverse of this
                // constructor's parameter order. The result is stored without a null check, so a
                // failed lookup leaves BlockType null.
                mBlockType = TypeManagement.TypeResolutionHelper.GetType(assemblyName, blockType, false, true);
            }

            // Assigned whether or not the lookup above ran, so DefaultName and CanEditDisplayName
            // do not depend on the environment.
            mDefaultName = defaultName;
            mCanEditDisplayName = canEditDisplayName;
            // Stored only for callers to read through UseSerializedBlockType; it plays no part in
            // the lookup above. For example, ConnectionBlockAttribute(blockType, assemblyName,
            // true) chains here with String.Empty, false and true.
            mUseSerializedBlockType = useSerializedBlockType;
        }

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type', AssemblyName and DisplayText.</para>
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="assemblyName">The name of the assembly to locate the methods block type in</param>
        /// <param name="defaultName">The initial default name for this connection block. Use GetName and SetName to obtain the current name.</param>
        public ConnectionBlockAttribute(string blockType, string assemblyName, string defaultName) : this(blockType, assemblyName, defaultName, false)
        {
        }

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type', AssemblyName and DisplayText.</para>
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="assemblyName">The name of the assembly to locate the methods block type in</param>
        public ConnectionBlockAttribute(string blockType, string assemblyName) : this(blockType, assemblyName, String.Empty, false)
        {
        }

        /// <summary>
        /// <para>Creates a ConnectionBlockAttribute the signals a connection to a <see cref="BlockBase"/> that matches the <see cref="BlockAttribute"/> 
        /// based on the 'Type', AssemblyName and DisplayText.</para>
        /// </summary>
        /// <param name="blockType">The BlockType to connect to.</param>
        /// <param name="assemblyName">The name of the assembly to locate the methods block type in</param>
        /// <param name="useSerializedBlockType">Indicates whether to look for the .NET Type based on the block type being serialized - otherwise looks for the .NET Type directly, useful for when the .NET Type name is a .NET keyword - e.g RunBlock</param>
        public ConnectionBlockAttribute(string blockType, string assemblyName, bool useSerializedBlockType) : this(blockType, assemblyName, String.Empty, false, useSerializedBlockType)
        {
        }

        /// <summary>
        /// <para>Gets the type of block the attribute designates.</para>
        /// </summary>
        public Type BlockType
        {
            // Returns the field unchanged; null means either the parameterless constructor was
            // used or no name-based lookup was done.
            get
            {
                return this.mBlockType;
            }
        }

        /// <summary>
        /// Reports whether a string-based constructor asked that the .NET Type be found through the
        /// serialized block type name rather than directly.
        /// </summary>
        public bool UseSerializedBlockType
        {
            get
            {
                // For example, ConnectionBlockAttribute(blockType, assemblyName) goes through the
                // four-argument overload into the five-argument one with false, so this returns
                // false.
                return mUseSerializedBlockType;
            }
        }

        /// <summary>
        /// <para>Gets default name set with the attribute.</para>
        /// </summary>
        public string DefaultName
        {
            // May return null when a constructor was given a null defaultName, since no
            // constructor replaces null with an empty string.
            get
            {
                return mDefaultName;
            }
        }

        /// <summary>
        /// <para>Gets whether designers for Microsoft .NET automation are allowed
        /// to change that passed in on this attribute.</para>
        /// </summary>
        public bool CanEditDisplayName
        {
            // Returns true only when true was passed explicitly to one of the two constructors
            // that take canEditDisplayName.
            get
            {
                return this.mCanEditDisplayName;
            }
        }

    }
}
