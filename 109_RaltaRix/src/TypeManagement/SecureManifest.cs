using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Utils;


namespace RaltaRix.TypeManagement
{
	/// <summary>
	/// Implements the manifest for a lightweight persistence store to be used in association with a project.
	/// </summary>
	public class SecureManifest : Manifest
	{
		// Constants
		protected const string DATA_PROTECTION_SCOPE_ATTRIBUTE = "dataProtectionScope";

		// State
		private DataProtectionScope mScope;

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureManifest"/> class.
		/// </summary>								
		public SecureManifest( IServiceProvider serviceProvider, ManifestFile file, string fileName, DataProtectionScope scope ) : base( serviceProvider, file, fileName )
		{			
			mScope = scope;
		}		

		public SecureManifest( IServiceProvider serviceProvider, ManifestFile file, string fileName ) : this( serviceProvider, file, fileName, DataProtectionScope.LocalMachine )
		{			
		}

		/// <summary>
		/// Gets or sets the data protection scope.
		/// </summary>
		/// <value>The scope.</value>
		public DataProtectionScope Scope
		{
			get { return mScope; }
			set { mScope = value; }
		}
		
		/// <summary>
		/// Load from file or content
		/// </summary>
		private void Load()
		{
			if (mLoaded)
				return;
			
			mDocument = new XmlDocument {XmlResolver = null};
			var filename = this.FileName;
			if (File.Exists( filename ))
			{
				CheckManifestRead();

				// ToByteArray reutnrs the 16 bytes of the GUID in a little-endian format, 
				// no matter the system's endianess. This way, the encrypted data is portable.
				var guid = new Guid("9DBA2E2E-4F3C-4a89-BC18-F978C2498BED");
				var entropy = guid.ToByteArray();

				var sr = new StreamReader( this.FileName );
				var xml = sr.ReadToEnd();
				sr.Close();
				
				mDocument.LoadXml( xml );
				if (mDocument.DocumentElement != null && !string.IsNullOrEmpty( mDocument.DocumentElement.InnerXml ))
				{
					// Try and get the data protection scope that the manifest was persisted under.
					XmlAttribute scope = mDocument.DocumentElement.Attributes[DATA_PROTECTION_SCOPE_ATTRIBUTE];
					var useScope = this.mScope;
					if (scope != null)
					{
						try
						{
							useScope = (DataProtectionScope) Enum.Parse( typeof (DataProtectionScope), scope.Value, true );
						}
						catch
						{
						}

						//Make sure it has been parsed correctly
						this.mScope = useScope;
					}

					try
					{
						//Proper way to serialize to str is to first serialize to a byte array, and then to encode that in Base64
						var encryptedBytes = System.Convert.FromBase64String( mDocument.DocumentElement.InnerXml );
						var unprotectedBytes = ProtectedData.Unprotect( encryptedBytes, entropy, useScope );
						var unprotectedXml = Encoding.Unicode.GetString( unprotectedBytes );
						mDocument.DocumentElement.InnerXml = unprotectedXml;
						Diagnostic.TraceVerbose( TraceCategory.MANIFEST, string.Format( FILE_LOADED, filename ) );
					}
					catch
					{
						// Something b0rked ?  Define our own blank manifest to avoid crashes.
						mDocument.LoadXml( "<manifest />" );
						Diagnostic.TraceInfo( TraceCategory.MANIFEST, FILE_INACCESSIBLE );
					}
						
				}
			}
			else
			{
				Diagnostic.TraceInfo( TraceCategory.MANIFEST, string.Format( FILE_NOT_FOUND, filename ) );
				mDocument.LoadXml( "<manifest />" );
			}

			mLoaded = true;
		}

		/// <summary>
		/// Persists to disk the actual manifest data.
		/// </summary>
		protected override void Save()
		{
			if (mDocument != null)
			{
				if (!this.CheckManifestWrite())
					return;

				if (mUpdateCount != 0)
				{
					mUpdatePending = true;
					return;
				}
				else
				{
					// ensure the most updated data protection scope is being used whenever saving
					XmlElement rootElement = mDocument.DocumentElement;
					if (rootElement != null)
					{
						XmlAttribute scope = rootElement.Attributes[DATA_PROTECTION_SCOPE_ATTRIBUTE];
						if (scope == null)
						{
							scope = mDocument.CreateAttribute(DATA_PROTECTION_SCOPE_ATTRIBUTE);
							rootElement.Attributes.Append(scope);
						}
						scope.Value = mScope.ToString();
					}

					if (mDocument.DocumentElement != null && !string.IsNullOrEmpty( mDocument.DocumentElement.InnerXml ))
					{
						// ToByteArray reutnrs the 16 bytes of the GUID in a little-endian format, 
						// no matter the system's endianess. This way, the encrypted data is portable.
						var guid = new Guid("9DBA2E2E-4F3C-4a89-BC18-F978C2498BED");
						var entropy = guid.ToByteArray();

						var xmlBeforeEncryption = mDocument.DocumentElement.InnerXml;
						var xmlBytes = Encoding.Unicode.GetBytes( mDocument.DocumentElement.InnerXml );
						var protectedXmlBytes = ProtectedData.Protect( xmlBytes, entropy, mScope );
						
						//Proper way to serialize to str is to first serialize to a byte array, and then to encode that in Base64
						string encryptedXml = System.Convert.ToBase64String( protectedXmlBytes ); 
						mDocument.DocumentElement.InnerXml = encryptedXml;

						string filename = this.FileName;
						mDocument.Save( filename );
						FileIOHelper.MakeFileWritable( filename );
						mDocument.DocumentElement.InnerXml = xmlBeforeEncryption;

						Diagnostic.TraceVerbose( TraceCategory.MANIFEST, string.Format( FILE_SAVED, filename ) );
					}
				}
			}

			mUpdatePending = false;
		}


		#region Manifest Members

		/// <summary>
		/// Gets the name of the file on disk.
		/// </summary>
		public override string FileName { get { return this.mFileName; } }

		/// <summary>
		/// Loads the state of an object from the manifest.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		/// <param name="obj">The object.</param>
		public override void LoadState( string name, ICustomSerialization obj )
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException( "name" );
			if (obj == null)
				throw new ArgumentNullException( "obj" );
			
			if (!mLoaded)
				Load();

			mLoading = true;
			try
			{
				string path = "//" + name;
				XmlElement data = mDocument.SelectSingleNode(path) as XmlElement;
				if (data != null)
					obj.Deserialize( data.CreateNavigator(), mServiceProvider );
			}
			finally
			{
				mLoading = false;
			}
		}

		/// <summary>
		/// Persists the state of an object in to the manifest file.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		/// <param name="obj">The object.</param>
		public override void SaveState( string name, ICustomSerialization obj )
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException( "name" );
			if (obj == null)
				throw new ArgumentNullException( "obj" );

			if (mLoading)
				return;

			if (!mLoaded)
				Load();

			XmlElement data = obj.Serialize( mDocument, name, mServiceProvider );
			if (data != null)
			{
				
				string path = "//" + name;
				XmlElement old = mDocument.SelectSingleNode(path) as XmlElement;
				if (old != null)
				{
					old.ParentNode.ReplaceChild( data, old );
				}
				else
				{
					if (mDocument != null && mDocument.DocumentElement != null)
						mDocument.DocumentElement.AppendChild(data);
				}
				
				Save();
			}
		}

		#endregion
	}
}
