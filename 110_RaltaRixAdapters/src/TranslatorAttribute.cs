/*
 * Marks a class as a translator and records, fixed at compile time, the factory type that builds
 * it, the name it goes by, and the native type it serves. It also records the mode used to compare
 * that native type and any files deployed alongside it. Because several of these attributes may
 * sit on one class, a single translator can declare more than one native type or name. The class
 * only stores these values and exposes them through read-only properties to whatever code reads
 * the attributes.
 */
using System;
using System.Linq;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Indicates that the class is a translator whose instances are created by a factory type
    /// that derives from <see cref="ITranslatorFactory"/>
    /// </summary>
    /// <remarks>
    ///		<para>
    ///			This class is <b>Inherited=false</b> meaning that this attribute is
    ///			not inherited from derived classes.  
    ///		</para>
    ///		<para>
    ///			This class is <b>AllowMultiple=true</b> meaning that more than one
    ///			attribute can be attached to the class.
    ///		</para>
    ///	</remarks>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=false)]
	public class TranslatorAttribute : Attribute
	{
		/// <summary>
		/// All fields are readonly and are assigned once in the longer constructor, which the
		/// shorter constructor reaches through this(...).
		/// </summary>
		private readonly string mName;
        private readonly string mNativeType;
        private readonly Type mFactory;
        /// <summary>
        /// Holds TextMatchMode.Simple whenever the shorter constructor is used.
        /// </summary>
        private readonly TextMatchMode mNativeTypeMatchMode;
        /// <summary>
        /// Because the constructors take the files as params, leaving the files out yields an empty
        /// array rather than null; null is stored only when passed explicitly.
        /// </summary>
        private readonly string[] mDeployedFiles;

		/// <summary>
		/// Creates an instance of <see cref="TranslatorAttribute"/> class.
		/// </summary>
		/// <param name="factory">The factory type that creates the translator</param>
		/// <param name="name">The name to give this translator</param>
		/// <param name="nativeType">The native type for which this translator applies</param>
		/// <param name="files">The files deployed with the translator</param>
		public TranslatorAttribute(Type factory, string name, string nativeType, params string[] files)
            : this(factory, name, nativeType, TextMatchMode.Simple, files)
        {
        }
        /// <summary>
        /// Creates an instance of <see cref="TranslatorAttribute"/> class.
        /// </summary>
        /// <param name="factory">The factory type that creates the translator</param>
        /// <param name="name">The name to give this translator</param>
        /// <param name="nativeType">The native type for which this translator applies</param>
        /// <param name="nativeTypeMatchMode">The match mode used when comparing the native type</param>
        /// <param name="deployedFiles">The files deployed with the translator</param>
        public TranslatorAttribute(Type factory, string name, string nativeType, TextMatchMode nativeTypeMatchMode, params string[] deployedFiles)
        {
            // No check is made that factory implements ITranslatorFactory or that the strings are
            // non-empty; every value is stored exactly as given.
            mFactory = factory;
            mName = name;
            mNativeType = nativeType;
            mNativeTypeMatchMode = nativeTypeMatchMode;
            mDeployedFiles = deployedFiles;
        }

        /// <summary>
        /// Returns the factory type whose <see cref="ITranslatorFactory.CreateTranslator"/> can be used to create a new instance
        /// of the translator that this attribute has been applied to.
        /// </summary>
        public Type Factory
        {
            get { return mFactory; }
        }

		/// <summary>
		/// Returns the name to give to this translator
		/// </summary>
		public string Name
		{
			get { return mName; }
		}
        /// <summary>
        /// Returns the native type for which this translator applies
        /// </summary>
        public string NativeType
        {
            get { return mNativeType; }
        }
        /// <summary>
        /// Returns the type of match that should be performed when comparing this translator's
        /// native type against a type passed to a translator factory.
        /// </summary>
        public TextMatchMode NativeTypeMatchMode
        {
            get { return mNativeTypeMatchMode; }
        }
        /// <summary>
        /// Gets the assembly file(s) which contain the types that support the translator such as the config.
        /// </summary>
        public string[] DeployedFiles
        {
            // Returns the stored array itself, so its elements are shared with every reader of
            // this attribute instance.
            get { return mDeployedFiles; }
        }
	}
}
