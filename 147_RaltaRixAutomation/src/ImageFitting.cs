/*
 * Defines a data fitting that also carries an image and uses the image fitting block type for its
 * display.
 */
using RaltaRix.Design;
using System;
using System.Reflection;

namespace RaltaRix.Automation
{
    public class ImageFitting : DataFitting
    {
        System.Drawing.Image mImage;

		public ImageFitting(ComponentIdentity componentId, PropertyInfo propertyInfo, System.Drawing.Image image, System.IServiceProvider serviceProvider)
			: base(componentId, propertyInfo, serviceProvider)
        {
            // The image is stored as given and exposed read-only through Image.
            this.mImage = image;
            FittingBlockType = "RaltaRix.Automation.Design.ConnectionBlocks.ImageFittingBlock";
        }

        public System.Drawing.Image Image
        {
            get { return this.mImage; }
        }
    }
}
