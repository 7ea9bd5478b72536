/*
 * Fitting block that shows the fixed image of an ImageFitting in place of the usual text label.
 * Initialize swaps the label for a non-editable image that drags the node. Layout then sizes the
 * block around the image, with ports on either side. Collapsing removes the image and zeroes the
 * height; expanding restores both.
 */
using Northwoods.Go;
using System;
using System.Drawing;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class ImageFittingBlock : FittingBlock
    {
        private Northwoods.Go.GoImage mImage = new GoImage();

        /// <summary>
        /// Layout does nothing until Initialize has added the image, so layout calls before that
        /// point are ignored.
        /// </summary>
        private bool mInitialized;

        public ImageFittingBlock()
        {

        }

        public Image Image
        {
            get 
            {
                return mImage.Image;
            }
            set
            {
                mImage.Image = value;
            }
        }

        public override void Initialize(BaseFitting fitting, IConnectableHost connectableHost, IServiceProvider serviceProvider)
        {
            base.Initialize(fitting, connectableHost, serviceProvider);

            ImageFitting imageFitting = fitting as ImageFitting;
            // Any fitting that is not an ImageFitting is rejected with an InvalidCastException.
            if(imageFitting == null)
                throw new InvalidCastException("Fitting must be of type ImageFitting.");

            Remove(mLabel);

            mImage.Image = imageFitting.Image;

            mImage.Editable = false;
            mImage.Reshapable = false;
            mImage.Resizable = false;
            mImage.DragsNode = true;
            mImage.Selectable = false;
            mImage.AutoRescales = false;

            Add(mImage);

            mInitialized = true;

            Layout();
        }

        public override void Layout(float width)
        {
            if (Collapsed || !mInitialized)
                return;

            int columnHeight = ThemeService.PortSpacing;
            int imageTopMargin = columnHeight + 2;

            // Height is the image plus a top margin of PortSpacing + 2 and a bottom gap of
            // PortSpacing; for example, a spacing of 8 and a 16 pixel image give 16 + 10 + 8 = 34.
            mRect.SetSizeKeepingLocation(new SizeF(width, mImage.Height + imageTopMargin + columnHeight ));

            if (InPort != null)
            {
                // A port shorter than the image is offset from the block top by half the height
                // difference; otherwise it sits at the top.
                if (mImage.Height > ConcreteInPort.Height)
                {
                    ConcreteInPort.Top = mRect.Top + (mImage.Height - ConcreteInPort.Height) / 2;
                }
                else
                {
                    ConcreteInPort.Top = mRect.Top;
                }
                ConcreteInPort.Left = mRect.Left +LeftPortMargin;                
            }

            mImage.Top = mRect.Top + imageTopMargin;
            mImage.Left = mRect.Left + (mRect.Width /2 - mImage.Width/2);

            if (OutPort != null)
            {
                if (mImage.Height > ConcreteOutPort.Height)
                {
                    ConcreteOutPort.Top = mRect.Top + (mImage.Height - ConcreteOutPort.Height) / 2;
                }
                else
                {
                    ConcreteOutPort.Top = mRect.Top;
                }
                ConcreteOutPort.Right = mRect.Right - RightPortMargin;                         
            }
        }

        /// <summary>
        /// Leaves a port column and the general padding on each side of the image.
        /// </summary>
        public override float GetBestWidth()
        {
            return mImage.Width + ColumnWidth*2 + ThemeService.GeneralPadding*2;
        }

        public override void Collapse()
        {
            Remove(mImage);
            base.Collapse();
            mRect.Height = 0;
        }

        public override void Expand()
        {
            Add(mImage);
            base.Expand();
            Layout();
        }

    }
}
