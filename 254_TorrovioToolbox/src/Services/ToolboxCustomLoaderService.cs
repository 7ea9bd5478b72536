/*
 * Loads, edits and saves the user's custom toolbox layout, which is a configuration of named
 * categories that each hold settings items. LoadModel runs lazily from GetCategories and GetItems
 * and caches the model in ToolboxCustom, so AddItems, RemoveItems and Save rely on one of those
 * getters having run first. If loading throws, the user is asked whether to replace the file. No
 * sets ToolboxCustomDisabled and leaves the model null. Yes moves the bad file aside, then builds
 * and saves a default with three categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services
{
	[Service ( typeof(IToolboxCustomLoaderService), ServiceType.InstanceService, SupportedContainers.RaltaRixStudio )]
	public class ToolboxCustomLoaderService : IToolboxCustomLoaderService
	{
		private readonly IConfigurationService mConfigurationService;
		private readonly IFileService mFileService;
		private readonly IKnownFolderService mKnownFolderService;
		private readonly IMessageService mMessageService;

		#region Fields

		/// <summary>
		/// Used only to build the path shown to the user and the path that is moved aside, because
		/// the Load call here takes no path.
		/// </summary>
		private const string TOOLBOX_CUSTOM = "ToolboxCustom.json";

		#endregion

		public ToolboxCustomLoaderService ( IConfigurationService configService, IFileService fileService, IKnownFolderService knownFolderService, IMessageService messageService )
		{
			mConfigurationService = configService;
			mFileService = fileService;
			mKnownFolderService = knownFolderService;
			mMessageService = messageService;
		}

		public bool ToolboxCustomDisabled { get; set; }

		public IEnumerable<ToolboxSettingsCategory> GetCategories ( )
		{
			LoadModel();
			// Null when the user declined to replace a corrupt file, since LoadModel then leaves
			// the model unset.
			return ToolboxCustom?.Items;
		}

		public IEnumerable<ToolboxSettingsItem> GetItems ( string categoryName )
		{
			if (string.IsNullOrEmpty( categoryName )) throw new ArgumentNullException( "categoryName" );

			LoadModel();
			// First throws InvalidOperationException when no category has the name, while AddItems
			// and RemoveItems throw ApplicationException in that case.
			return ToolboxCustom.Items.First( i => i.Name == categoryName ).Items;
		}

		public void AddItems ( IEnumerable<ToolboxSettingsItem> items, string categoryName )
		{
			if (items == null) throw new ArgumentNullException( "items" );
			if (string.IsNullOrEmpty( categoryName )) throw new ArgumentNullException( "categoryName" );

			var category = ToolboxCustom.Items.FirstOrDefault( i => i.Name == categoryName );
			if (category == null) throw new ApplicationException( "Category not found: " + categoryName + "." );
			// Items are appended with no duplicate check, so adding the same item twice stores it
			// twice; nothing is written until Save.
			category.Items.AddRange( items );
		}

		public void RemoveItems ( IEnumerable<ToolboxSettingsItem> items, string categoryName )
		{
			if (items == null) throw new ArgumentNullException( "items" );
			if (string.IsNullOrEmpty( categoryName )) throw new ArgumentNullException( "categoryName" );

			var category = ToolboxCustom.Items.FirstOrDefault( i => i.Name == categoryName );	
			if (category == null) throw new ApplicationException( "Category not found: " + categoryName + "." );
			// Remove drops the first equal entry for each item, and items that aren't present are
			// ignored.
			foreach (var item in items) category.Items.Remove( item );
		}

		public void Save ( )
		{
			mConfigurationService.Save( ToolboxCustom );
		}

		protected internal ToolboxCustomConfiguration ToolboxCustom { get; set; }

		protected internal void LoadModel ( )
		{
			// Returns at once after a model is cached, so a successful load happens at most once
			// per instance.
			if (ToolboxCustom != null) return;

			try {
				// When Load returns false without throwing, control falls through to the default
				// model below with no prompt.
				if (mConfigurationService.Load( out ToolboxCustomConfiguration model )) {

					// Add filters to the "User components" category
					var userComponentsCategory = model.Items.FirstOrDefault( c => c.Name == "User components" );
					// A stored User components category without the Macro flag gets it added and
					// the file is saved at once; a category that already has the flag causes no
					// write.
					if ((userComponentsCategory != null) && !userComponentsCategory.Filter.HasFlag( ToolboxCategoryFilter.Macro )) {
						userComponentsCategory.Filter = userComponentsCategory.Filter | ToolboxCategoryFilter.Macro;
						mConfigurationService.Save( model );
					}

					ToolboxCustom = model;

					return;
				}
			}
			catch {
				// The catch covers any exception from Load, from the Macro update or from its
				// save.
				string corruptFilePath = Path.Combine(mKnownFolderService.AppDataFolder, TOOLBOX_CUSTOM);
				//message according to pnm style guide: TA-2430
				bool confirm = mMessageService.ShowMessageConfirmation($"The \"{TOOLBOX_CUSTOM}\" file at the following path is corrupt:\n{corruptFilePath}\n\n" +
													"Replacing this file will clear all User components or Static members on the Toolbox. In order to proceed, this file will need to be replaced." + 
													"\n\nChoose Yes to replace the file or No to disable the Toolbox for this session.");

				// Declining leaves ToolboxCustom null, so a later LoadModel call tries to load
				// again and may prompt again.
				if (!confirm) {
					ToolboxCustomDisabled = true;
					return;
				}

				// PDSTUD-2978: The file may already exist, delete it since you can't overwrite it.
				var bakFile = "ToolboxCustom.json.invalid";
				// The corrupt file is kept under one fixed backup name, so only the latest corrupt
				// copy survives.
				string bakFilePath = Path.Combine( mKnownFolderService.AppDataFolder, bakFile );

				if (mFileService.FileExists( bakFilePath )) {
					mFileService.DeleteFile( bakFilePath );
				}

				mFileService.MoveFile(corruptFilePath, bakFilePath);
			}

			// Create default.
			ToolboxCustom = new ToolboxCustomConfiguration( );
			// User components and Static members share the UserComponent, ContainerScoped and
			// StaticMemberScoped flags. Only User components also gets DataBindingScoped and
			// Macro, which matches the Macro flag added during loading above.
			ToolboxCustom.Items.Add( new ToolboxSettingsCategory { Name = "User components", Filter = ToolboxCategoryFilter.UserComponent | ToolboxCategoryFilter.ContainerScoped | ToolboxCategoryFilter.StaticMemberScoped | ToolboxCategoryFilter.DataBindingScoped | ToolboxCategoryFilter.Macro } );
			ToolboxCustom.Items.Add( new ToolboxSettingsCategory { Name = "Static members", Filter = ToolboxCategoryFilter.UserComponent | ToolboxCategoryFilter.ContainerScoped | ToolboxCategoryFilter.StaticMemberScoped } );
			ToolboxCustom.Items.Add( new ToolboxSettingsCategory { Name = "User controls", Filter = ToolboxCategoryFilter.UserControl } );
			// Saved right away so that the next load finds a valid file.
			mConfigurationService.Save( ToolboxCustom );
		}
	}
}
