using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels {
    /// <summary>Processing indicator view model.</summary>
    public class ProcessingIndicatorViewModel : BindableBase, IDialogInitializer {
        /// <summary>The top value.</summary>
        private double mTop;

        /// <summary>The left value.</summary>
        private double mLeft;

        /// <summary>Gets or sets the dialog width.</summary>
        /// <value>The dialog width.</value>
        public double Width { get; set; } = 500d;

        /// <summary>Gets or sets the dialog height.</summary>
        /// <value>The dialog height.</value>
        public double Height { get; set; } = 100d;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingIndicatorViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ProcessingIndicatorViewModel() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingIndicatorViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        public ProcessingIndicatorViewModel(ICommandFactory commandFactory) {
            // Parameterless constructor leaves LoadedCommand null.
            LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
        }

        #endregion Constructors

        #region IDialogInitializer Implementation
        
        /// <summary>Initializes the dialog control.</summary>
        /// <param name="argument">The arguments passed from the dialog service code.</param>
        public void InitializeDialog(object argument = null) {
            // A non-WindowSize argument, including null, is rejected before OwnerSize is set,
            // because LoadedExecute reads it without a check.
            if (!(argument is WindowSize)) {
                throw new ArgumentException($"{nameof(argument)} must contain {typeof(WindowSize)} value.");
            }
            OwnerSize = (WindowSize)argument;
        }
        #endregion IDialogInitializer Implementation

        #region Commands

        /// <summary>Gets the loaded command.</summary>
        /// <value>The loaded command.</value>
        public ICommand LoadedCommand { get; }
        #endregion Commands

        #region Properties
        
        /// <summary>Gets or sets the window size of the dialog owner.</summary>
        /// <value>The owner size.</value>
        public WindowSize OwnerSize { get; set; }

        /// <summary>Gets or sets the top value for the dialog window.</summary>
        /// <value>The top.</value>
        public double Top { 
            get => mTop; 
            set { 
                mTop = value; 
                RaisePropertyChanged(nameof(Top)); 
            } 
        }

        /// <summary>Gets or sets the left value for the dialog window.</summary>
        /// <value>The left.</value>
        public double Left { 
            get => mLeft; 
            set { 
                mLeft = value; 
                RaisePropertyChanged(nameof(Left)); 
            } 
        }
        #endregion Properties

        #region Methods

        /// <summary>Executes the loaded event on the dialog.</summary>
        /// <param name="parameter">The parameter.</param>
        protected internal void LoadedExecute(object parameter) {
            // Centres the indicator over the owner in screen coordinates, but never left of or
            // above the owner's corner. For example an owner 1200 wide at ScreenLeft 100 gives
            // Left = 100 + (1200 - 500) / 2 = 450; an owner 400 wide gives Left = 100.
            Left = OwnerSize.ScreenLeft + Math.Max(0, ((OwnerSize.Width - Width) / 2));
            Top = OwnerSize.ScreenTop + Math.Max(0, ((OwnerSize.Height - Height) / 2));
        }
        #endregion Methods
    }
}
