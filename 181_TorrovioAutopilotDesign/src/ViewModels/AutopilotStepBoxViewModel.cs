using System.Drawing;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using MediaBrush = System.Windows.Media.SolidColorBrush;
using MediaColor = System.Windows.Media.Color;

namespace Torrovio.Autopilot.Design.ViewModels
{
    /// <summary>
    /// The box the step highlighter draws around the control of one autopilot step, with the step number.
    /// Its dialog arguments are the rectangle to draw, the step number, the highlight color and the text color.
    /// </summary>
    [Service(typeof(AutopilotStepBoxViewModel), ServiceType.Transient)]
    public class AutopilotStepBoxViewModel : ModelBindableBase, IDialogInitializer
    {
        private int mRectangleX;
        private int mRectangleY;
        private int mRectangleWidth;
        private int mRectangleHeight;
        private string mStepNumber;
        private MediaBrush mHighlightBrush;
        private MediaBrush mTextBrush;

        public AutopilotStepBoxViewModel(IDIProvider diProvider) : base(diProvider)
        {
        }

        public int RectangleX { get => mRectangleX; set => SetProperty(ref mRectangleX, value); }
        public int RectangleY { get => mRectangleY; set => SetProperty(ref mRectangleY, value); }
        public int RectangleWidth { get => mRectangleWidth; set => SetProperty(ref mRectangleWidth, value); }
        public int RectangleHeight { get => mRectangleHeight; set => SetProperty(ref mRectangleHeight, value); }
        public string StepNumber { get => mStepNumber; set => SetProperty(ref mStepNumber, value); }
        public MediaBrush HighlightBrush { get => mHighlightBrush; set => SetProperty(ref mHighlightBrush, value); }
        public MediaBrush TextBrush { get => mTextBrush; set => SetProperty(ref mTextBrush, value); }

        public void InitializeDialog(object arguments = null)
        {
            if (arguments is not object[] { Length: 4 } values || values[0] is not Rectangle rectangle)
            {
                throw new System.ArgumentException("Expected the rectangle, step number, highlight color and text color.", nameof(arguments));
            }

            RectangleX = rectangle.X;
            RectangleY = rectangle.Y;
            RectangleWidth = rectangle.Width;
            RectangleHeight = rectangle.Height;
            StepNumber = values[1]?.ToString();
            HighlightBrush = ToBrush(values[2] is Color highlight ? highlight : Color.Red);
            TextBrush = ToBrush(values[3] is Color text ? text : Color.White);
        }

        private static MediaBrush ToBrush(Color color) => new MediaBrush(MediaColor.FromArgb(color.A, color.R, color.G, color.B));
    }
}
