/*
 * Places a processing indicator window of fixed size, 500 by 100 by default, centred over its
 * owner. InitializeDialog stores the owner's screen position and size, and LoadedCommand later
 * computes Left and Top from them, so the dialog must be initialised before it loads. Width and
 * Height are plain properties without change notification, while Left and Top notify on every set.
 */
using System;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;

namespace Torrovio.Core.UI.ViewModels
{
    /// <summary>
    /// Define Processing Indicator View Model.
    /// </summary>
    public class ProcessingIndicatorViewModel : BindableBase, IDialogInitializer
    {
        /// <summary>
        /// Gets or sets the width for the indicator window.
        /// </summary>
        public double Width { get; set; } = 500;

        /// <summary>
        /// Gets or sets the height for the indicator window.
        /// </summary>
        public double Height { get; set; } = 100;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingIndicatorViewModel" /> class.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public ProcessingIndicatorViewModel()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessingIndicatorViewModel" /> class.
        /// </summary>
        /// <param name="commandFactory">Command Factory service implementation.</param>
        public ProcessingIndicatorViewModel(IDIProvider diProvider, ICommandFactory commandFactory) : base(diProvider)
        {
            // Only this constructor creates LoadedCommand; the parameterless constructor leaves it
            // null.
            LoadedCommand = commandFactory.CreateCommand(LoadedExecute);
        }

        /// <summary>
        /// Gets or sets the value of the windows size of owner control.
        /// </summary>
        public WindowSize OwnerSize { get; set; }

        /// <summary>
        /// Gets or sets the value of top position for the indicator window.
        /// </summary>
        private double mTop;
        public double Top
        {
            get => mTop;

            set
            {
                mTop = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the value of left position for the indicator window.
        /// </summary>
        private double mLeft;
        public double Left
        {
            get => mLeft;

            set
            {
                mLeft = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the value of loaded event command.
        /// </summary>
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Performs Dialog pre-opening operation.
        /// </summary>
        /// <param name="argument">An object that contain additional arguments, if any.</param>
        public void InitializeDialog(object argument = null)
        {
            // Any argument that is not a WindowSize, including null, throws, and OwnerSize is left
            // unchanged.
            if (!(argument is WindowSize))
            {
                throw new ArgumentException($"{nameof(argument)} must contain {typeof(WindowSize)} value.");
            }
            OwnerSize = (WindowSize)argument;
        }

        /// <summary>
        /// Executes the loaded event command.s
        /// </summary>
        /// <param name="parameter">Command Parameter</param>
        protected internal void LoadedExecute(object parameter)
        {
            // Centres the window horizontally and clamps the offset at zero, so the indicator
            // never starts left of the owner. With ScreenLeft 100, owner Width 1200 and Width 500,
            // Left is 100 + 350 = 450. With owner Width 400 the offset is max(0, -50) = 0, so Left
            // is 100.
            Left = OwnerSize.ScreenLeft + Math.Max(0, (OwnerSize.Width - Width) / 2);
            // Applies the same rule vertically: owner ScreenTop 50 and Height 300 with Height 100
            // give Top 50 + 100 = 150.
            Top = OwnerSize.ScreenTop + Math.Max(0, (OwnerSize.Height - Height) / 2);
        }
    }
}
