/*
 * Backs the naming rules options page. Initialize loads the maximum name length, invalid character
 * mappings and type prefixes from the loader service into observable collections wrapped for
 * display. Each OptionsChanged builds a new model from the edited values and saves it. The naming
 * rules service is reloaded only after a successful save, so a failed save leaves the rules it
 * already holds in use. The subscription is made in the constructor and removed by Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Options.Models;
using Torrovio.Options.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof (NamingRulesOptionsViewModel), ServiceType.Shared, SupportedContainers.ToolWindow)]
	public class NamingRulesOptionsViewModel : InputValidationProviderBindableBase, IStartupInitialization, IDisposable
	{
		private readonly   INamingRulesOptionsLoaderService mNamingRulesOptionsLoaderService;
		private readonly   INamingRulesService              mNamingRulesService;
		private            CollectionViewSource mInvalidCharacters;
		private            CollectionViewSource mTypePrefixes;
		private            ObservableCollection<InvalidCharacterModel> mInvalidCharactersModel;
		private            ObservableCollection<TypePrefixModel>       mTypePrefixesModel;
		private            IOptionsService                             mOptionsService;
		private int mMaxNameLength;

		/// <summary>
		/// Constructor for WPF designer support.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public NamingRulesOptionsViewModel()
		{
			mInvalidCharactersModel = new() { new("&", "1"), new("?", "2") };
			mInvalidCharacters      = new() { Source = mInvalidCharactersModel };

			mTypePrefixesModel = new() { new("type1", "t1"), new("type2", "t2") };
			mTypePrefixes      = new() { Source = mTypePrefixesModel };
		}

		public NamingRulesOptionsViewModel(INamingRulesOptionsLoaderService namingRulesOptionsLoaderService,
		                                   INamingRulesService              namingRulesService,
		                                   IOptionsService                  optionsService)
		{
			mNamingRulesOptionsLoaderService = namingRulesOptionsLoaderService;
			mNamingRulesService              = namingRulesService;
			mOptionsService                  = optionsService;

			mOptionsService.OptionsChanged += OptionsService_OptionsChanged;
		}

		public int MaxNameLength
		{
			get => mMaxNameLength;
			set
			{
				mMaxNameLength = value;
				RaisePropertyChanged(nameof(MaxNameLength));
			}
		}

		/// <summary>
		/// Null until Initialize or the designer constructor sets the view sources.
		/// </summary>
		public ICollectionView InvalidCharacters => mInvalidCharacters?.View;

		public ICollectionView TypePrefixes => mTypePrefixes?.View;

		public void Initialize()
		{
			NamingRulesOptionsModel model = mNamingRulesOptionsLoaderService.GetModel();

			MaxNameLength = model.MaxNameLength;

			// The loaded lists are copied, so edits go to these collections. New view sources are
			// built on each call, which is why the two notifications follow.
			mInvalidCharactersModel = new(model.InvalidCharacters);
			mInvalidCharacters      = new() { Source = mInvalidCharactersModel };

			mTypePrefixesModel = new(model.TypePrefixes);
			mTypePrefixes      = new() { Source = mTypePrefixesModel };

			RaisePropertyChanged(nameof(InvalidCharacters));
			RaisePropertyChanged(nameof(TypePrefixes));
		}

		public void Dispose()
		{
			if (mOptionsService != null)
			{
				mOptionsService.OptionsChanged -= OptionsService_OptionsChanged;
				mOptionsService                =  null;
			}
		}

		protected internal void OptionsService_OptionsChanged(object sender, System.EventArgs e)
		{
			// New collections are copied from the edited ones, so the saved model holds its own
			// collections rather than the ones bound to the view.
			NamingRulesOptionsModel model = new NamingRulesOptionsModel
			{
				MaxNameLength = MaxNameLength,
				InvalidCharacters = new(mInvalidCharactersModel),
				TypePrefixes = new(mTypePrefixesModel)
			};

			if (mNamingRulesOptionsLoaderService.Save(model))
			{
				mNamingRulesService.Reload();
			}
		}

		public override bool Validate()
		{
			// Valid only when this object has no errors and no type prefix has errors; the invalid
			// character entries aren't consulted.
			return !HasErrors && !mTypePrefixesModel.Any(t => t.HasErrors);
		}
	}
}
