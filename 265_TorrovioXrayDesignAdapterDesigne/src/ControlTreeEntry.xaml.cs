/*
 * A tree view item that shows one ghost: a name line, a check icon when the ghost has a live
 * instance, and an icon chosen by the ghost's target type. The constructor first fills a shared
 * static cache with the icon for the ghost's type, then SetImage stores the ghost and turns that
 * cached drawing image into a WPF bitmap, while the root ghost gets a packaged process icon
 * instead. PopulateDisplayText builds the label from an override, the root check, the bound
 * Control or the ghost's own label and type, and EnsureVisible expands every ancestor item.
 */
using System.IO;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IText = System.Windows.Controls.ItemsControl;
using IImage = System.Drawing.Image;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public partial class ControlTreeEntry
    {
        /// <summary>
        /// Shared fallback icon for all entries, loaded once by EnsureContainerImageLoaded and used
        /// whenever no type-specific image is cached.
        /// </summary>
        private static IImage mContainerImage;
        private bool mIsHighlighted;

        /// <summary>
        /// Gets or sets whether or not this node should be displayed with NEW status.
        /// </summary>
        /// <returns>True if this node should be displayed with a NEW marker, otherwise false.</returns>
        public bool IsNew
        {
            // NEW status is not stored separately; it is read back from the name's font weight, so
            // anything else that sets txtName's weight changes this value too.
            get { return txtName.FontWeight == FontWeights.DemiBold; }
            set
            {
                if (value)
                {
                    txtName.FontWeight = FontWeights.DemiBold;
                }
                else
                {
                    txtName.FontWeight = FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Gets or sets the control object to which this tree data is bound.
        /// </summary>
        /// <returns>
        /// A <see cref="T:RaltaRix.Adapters.MatchControl" />'s whose information is being displayed in this tree data.
        /// </returns>
        public MatchControl Control { get; set; }

        /// <summary>
        /// Gets a value whether or not this node is matching against an instance in the form being managed.
        /// </summary>
        /// <returns>True if this node is matching against an instance in the form being managed, otherwise false.</returns>
        public bool IsMatching
        {
            // Reflects the check icon's visibility, which only SetImage sets, so it stays as
            // computed when the entry was constructed.
            get { return imgCheck.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Gets the ghost being displayed by this tree entry.
        /// </summary>
        /// <returns>A <see cref="T:Torrovio.Xray.Design.AdapterDesignerTab.Ghost" /> being represented by this tree entry.</returns>
        public Ghost Ghost { get; private set; }

        /// <summary>
        /// Gets or sets the text being displayed next to this tree entry.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> being displayed next to this tree entry.</returns>
        public string Text
        {
            get => txtName.Text;
            private set => txtName.Text = value;
        }

        /// <summary>
        /// Gets or sets whether or not this node should be highlighted with a yellow back ground.
        /// </summary>
        /// <returns>True if this node should be highlighted, otherwise false.</returns>
        public bool IsHighlighted
        {
            get { return mIsHighlighted; }
            set 
            {
                // Returning early on an unchanged value avoids reassigning the background brush.
                if (value == mIsHighlighted)
                {
                    return;
                }
                mIsHighlighted = value;
                pnlHeader.Background = mIsHighlighted ? Brushes.Yellow : Brushes.Transparent;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="ghost">The ghost that this tree data will be bound to.</param>
        /// <param name="isProcessAlive">Indication of whether the Java/.Net process is active or not. If it isn't, this will not display the icon indicating a ghost is being matched.</param>
        public ControlTreeEntry(Ghost ghost, bool isProcessAlive)
        {
            InitializeComponent();
            // Order matters: the icon must be in the static cache before SetImage looks it up,
            // otherwise the lookup finds nothing and the icon stays empty.
            EnsureGhostImageLoaded(ghost);
            // SetImage also assigns Ghost, so PopulateDisplayText can only run after this call.
            SetImage(ghost, isProcessAlive);
        }
        
        /// <summary>
        /// Constructor that takes explicit name for tree data.
        /// </summary>
        /// <param name="ghost">The ghost that this tree data will be bound to.</param>
        /// <param name="text">The name to display on the tree entry.</param>
        public ControlTreeEntry(Ghost ghost, string text) : this(ghost,false)
        {       
            // This constructor passes false for isProcessAlive, so entries made this way never
            // show the check icon, and the given text replaces the computed label.
            PopulateDisplayText(text);
        }

        /// <summary>
        /// Recursively ensures that all parent tree entries on the hierarchy of this tree entry are visible.
        /// </summary>
        public void EnsureVisible()
        {
            // Starts at this entry itself, so this entry is expanded as well as its parents.
            EnsureVisible(this);
        }

        /// <summary>
        /// Builds the label in priority order: a non-null override wins, then the root ghost shows
        /// [ROOT], then a bound Control's name, otherwise the ghost's default label and short type
        /// name; for example label "OK" with type "A.B.Button" ends in "OK; Button".
        /// </summary>
        public void PopulateDisplayText(string overrideText = null)
        {
            if (overrideText != null)
            {
                Text = overrideText;
                return;
            }

            // Relies on Ghost having been set by SetImage during construction.
            var itm = Ghost;
            if (GhostList.IsRoot(itm))
            {
                Text = "[ROOT]";
                return;
            }

            // The id prefix is shared by both non-root branches below.
            var torrovioSegment = $"TorrovioId: {itm.TorrovioId}; ";

            //if this is a matching control, just use that as the display text
            if (Control != null)
            {
                // A bound Control replaces the label and type segments entirely.
                Text = torrovioSegment + Control.Name;
                return;
            }

            //otherwise use the label/typename
            var labelSegment = itm.DefaultLabel + "; ";
            // Keeps only the text after the last dot; a name without dots is used whole.
            var typeSegment = itm.RealTypeName.Split('.').Last();

            Text = torrovioSegment + labelSegment + typeSegment;
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Walks up through Parent while it is a TreeViewItem; the recursion stops at the first
        /// parent that is not one, such as the TreeView itself.
        /// </summary>
        private void EnsureVisible(TreeViewItem item)
        {
            if (item == null)
            {
                return;
            }
            item.IsExpanded = true;
            EnsureVisible(item.Parent as TreeViewItem);
        }

        /// <summary>
        /// Stores the ghost, sets the check icon's visibility, and picks the icon: the cached type
        /// image for normal ghosts, or the packaged process icon for the root.
        /// </summary>
        private void SetImage(Ghost ghost, bool isProcessAlive)
        {
            Ghost = ghost;

            var imageContent = string.Empty;
            // The check is hidden when the ghost has no current instance URI or the process is not
            // alive; Hidden keeps its layout space so the name does not shift.
            imgCheck.Visibility = string.IsNullOrWhiteSpace(ghost.CurrentInstanceUri) || !isProcessAlive ?
                Visibility.Hidden : Visibility.Visible;

            // The root is detected by comparing references with the ghost the list returns for the
            // root id.
            if (ghost != GhostList.GetGhost(TorrovioIdGenerator.RootId))
            {
                var img = GetGhostImage(ghost);

                // With no cached image, the icon is simply left unset.
                if (img != null)
                {
                    var bmpImage = new BitmapImage();
                    using (var ms = new System.IO.MemoryStream())
                    {
                        // A System.Drawing image cannot be shown by WPF directly, so it is
                        // re-encoded as PNG into memory and decoded into a BitmapImage.
                        img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        // Rewinds the stream so the decoder reads the PNG from its start.
                        ms.Position = 0;
                        bmpImage.BeginInit();
                        bmpImage.StreamSource = ms;
                        // OnLoad makes the bitmap decode fully during EndInit, so the memory
                        // stream can be disposed when the using block ends.
                        bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                        bmpImage.EndInit();
                    }
                    imgIcon.Source = bmpImage;
                    return;
                }
            }

            else            //must be the process node, which we draw differently
            {
                imageContent = "ProcessIcon.png";

                var imageLocation = @"pack://application:,,,/Torrovio.Product;component//265_TorrovioXrayDesignAdapterDesigne/src/Images/" + imageContent;
                var processImage = new BitmapImage();
                var resourceStreamInfo = Application.GetResourceStream(new Uri(imageLocation));
                using (Stream s = resourceStreamInfo?.Stream)
                {
                    processImage.BeginInit();
                    // OnLoad again lets the resource stream be disposed right after EndInit.
                    processImage.CacheOption = BitmapCacheOption.OnLoad;
                    processImage.StreamSource = s;
                    processImage.EndInit();
                }
                imgIcon.Source = processImage;
            }
        }

        /// <summary>
        /// Target type names and their associated images.
        /// </summary>
        private static readonly Dictionary<string, IImage> mTargetTypeImages = new Dictionary<string, IImage>();

        /// <summary>
        /// Reads the cache filled by EnsureGhostImageLoaded; blank or uncached type names fall back
        /// to the container image.
        /// </summary>
        private static IImage GetGhostImage(Ghost ghost)
        {
            var imgToReturn = string.IsNullOrWhiteSpace(ghost.TargetTypeName) ||
                              !mTargetTypeImages.ContainsKey(ghost.TargetTypeName)
                                  ? mContainerImage
                                  : mTargetTypeImages[ghost.TargetTypeName];
            return imgToReturn;
        }

        /// <summary>
        /// Loads the container icon at most once for all entries.
        /// </summary>
        private void EnsureContainerImageLoaded()
        {
            if (mContainerImage != null)
            {
                return;
            }
            var imageLocation = @"pack://application:,,,/Torrovio.Product;component//265_TorrovioXrayDesignAdapterDesigne/src/Images/" + "ContainerIcon.png";
            using (Stream s = Application.GetResourceStream(new Uri(imageLocation))?.Stream)
            using (var loadedImage = IImage.FromStream(s))
            {
                // Copying into a new Bitmap detaches the image from the stream, which
                // System.Drawing would otherwise need kept open after the using block disposes it.
                mContainerImage = new System.Drawing.Bitmap(loadedImage);
            }
        }

        /// <summary>
        /// Fills the per-type cache at most once per type name; every failure path stores the
        /// container image under that name so the type is not resolved again, and blank names only
        /// ensure the container image.
        /// </summary>
        private void EnsureGhostImageLoaded(Ghost ghost)
        {
            var typeName = ghost.TargetTypeName;
            if (string.IsNullOrWhiteSpace(typeName))
            {
                EnsureContainerImageLoaded();
                return;
            }

            if (mTargetTypeImages.ContainsKey(typeName))
            {
                return;
            }

            Type targetType;
            try
            {
                // Type.GetType returns null when the type cannot be found and can throw for
                // malformed names; both cases fall back to the container image.
                targetType = Type.GetType(typeName);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError("Exception when attempting to retrieve type for type name: " + typeName + ".");
                Diagnostic.PublishException(ex);
                EnsureContainerImageLoaded();
                mTargetTypeImages.Add(typeName, mContainerImage);
                return;
            }

            if (targetType == null)
            {
                EnsureContainerImageLoaded();
                mTargetTypeImages.Add(typeName, mContainerImage);
                return;
            }

            // A null result from the type's attribute also falls back to the container image.
            var imgToReturn = ImageHelper.GetSmallImageFromAttribute(targetType);
            if (imgToReturn == null)
            {
                EnsureContainerImageLoaded();
                mTargetTypeImages.Add(typeName, mContainerImage);
                return;
            }

            mTargetTypeImages.Add(typeName, imgToReturn);
        }
    }
}
