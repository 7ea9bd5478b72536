/*
 * Holds project settings shown in a property grid, where the Category, DisplayName and
 * DefaultValue attributes set grouping, labels and reset behaviour. The Editor and TypeConverter
 * attributes attach the editors and converters in this folder. Only DeploymentVersion raises
 * PropertyChanged; the other properties change without notification.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.Plugin.Imports.Data
{
	public class ProjectPropertiesObject : BindableBase
	{
		/// <summary>
		/// Starts at 1.0, so a new object offers 1.0 as the next deployment version.
		/// </summary>
		private Version mDeploymentVersion = new Version ( 1 , 0 );

		#region Deployment

		/// <summary>
		/// The initializer and the DefaultValue attribute both give true, so the grid shows a new
		/// object's value as unchanged.
		/// </summary>
		[Category("Deployment")]
		[DisplayName("Increment version")]
		[DefaultValue(true)]
		public bool IncrementVersion { get ; set ; } = true ;

		[Category("Deployment")]
		[DisplayName("Next version")]
		[TypeConverter(typeof(ProjectVersionConverter))]
		[Editor(typeof(ProjectVersionEditor), typeof(UITypeEditor))]
		public Version DeploymentVersion
		{
			get => this.mDeploymentVersion;
			// No check is made; null is stored as given.
			set
			{
				this.mDeploymentVersion = value;
				this.RaisePropertyChanged ( nameof( DeploymentVersion ) );
			}
		}

		#endregion Deployment

		#region TorrovioPlatformIntegration

		[Category("Torrovio platform integration")]
		[DefaultValue ( true )]
		public bool ASO { get ; set ; }

		[Category("Torrovio platform integration")]
		[DisplayName("ASO queue")]
		[DefaultValue ( true )]
		public bool ASOQueue { get ; set ; }

		[Category("Torrovio platform integration")]
		[DisplayName("Start my day")]
		[DefaultValue ( true )]
		public bool StartMyDay { get ; set ; }

		[Category("Torrovio platform integration")]
		[DisplayName("Start my day queue")]
		[DefaultValue ( true )]
		public bool StartMyDayQueue { get ; set ; }

		#endregion TorrovioPlatformIntegration

		#region Project

		[Category("Project")]
		[DisplayName("Agile desktop")]
		public bool AgileDesktop { get ; set ; }

		/// <summary>
		/// Excluded from designer code serialization; ReferencesEditor opens a reference dialog and
		/// always hands back null.
		/// </summary>
		[Category("Project")]
		[Editor(typeof(ReferencesEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string References { get ; set ; }

		#endregion Project

		#region Runtime

		/// <summary>
		/// Browsable(false) keeps it out of the property grid even though EnvironmentOverrideEditor
		/// is attached.
		/// </summary>
		[Category("Runtime")]
		[Editor(typeof(EnvironmentOverrideEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[Browsable(false)]
		public string Environment { get ; set ; }

		/// <summary>
		/// Edited through MessageManifestEditor and displayed through MessageManifestDataConverter;
		/// excluded from designer code serialization.
		/// </summary>
		[Category("Runtime")]
		[DisplayName("Message definitions")]
		[Editor(typeof(MessageManifestEditor), typeof(UITypeEditor))]
		[DefaultValue(null)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility ( DesignerSerializationVisibility.Hidden )]
		[TypeConverter(typeof(MessageManifestDataConverter))]
		public string MessageManifest { get ; set ; }

		#endregion Runtime

		#region UnitTests

		[Category("Unit tests")]
		[DisplayName("Suppress ProjectStarted")]
		[DefaultValue(false)]
		public bool SuppressProjectStarted { get ; set ; }

		#endregion UnitTests

		#region WebApplications

		[Category("Web Applications")]
		[DefaultValue ( false )]
		[DisplayName("Use browser profiles")]
		public bool MultiProfileEnabled { get ; set ; }

		#endregion WebApplications

		#region Citrix

		[Category("Citrix")]
		[DefaultValue ( false )]
		[DisplayName ( "Force preload" )]
		public bool ContextForcePreload { get ; set ; }

		#endregion Citrix
	}
}
