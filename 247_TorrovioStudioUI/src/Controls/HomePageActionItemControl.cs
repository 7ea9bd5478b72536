/*
 * A ContentControl that holds the four values for one home-page action entry: a title, a
 * description, a Geometry used as its picture, and a command. It has no logic of its own, and all
 * four properties default to null, so styles, templates or bindings decide how they are used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Controls
{
    public class HomePageActionItemControl : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register("Title", typeof(string), typeof(HomePageActionItemControl), null);
        public static readonly DependencyProperty DescriptionProperty =
          DependencyProperty.Register("Description", typeof(string), typeof(HomePageActionItemControl), null);
        /// <summary>
        /// The property is named ImageSource, but its type is Geometry, so bindings must supply
        /// path data or a Geometry object rather than an image source.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
           DependencyProperty.Register("ImageSource", typeof(Geometry), typeof(HomePageActionItemControl), null);
        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register("Command", typeof(ICommand), typeof(HomePageActionItemControl), null);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public Geometry ImageSource
        {
            get { return (Geometry)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
