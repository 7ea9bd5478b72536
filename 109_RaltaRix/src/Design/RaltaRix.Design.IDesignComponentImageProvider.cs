/*
 * Supplies an array of images and an int for the current image.
 */
using System.Drawing;

namespace RaltaRix.Design;

public interface IDesignComponentImageProvider
{
	Image[] GetImages();

	int GetCurrentImage();
}
