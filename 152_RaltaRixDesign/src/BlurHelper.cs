/*
 * Blurs an image with a 25×25 Gaussian kernel (standard deviation 20) and returns the result as
 * PNG bytes. BlurImage builds the kernel, copies the image into a new Bitmap and hands it to
 * Convolve. Convolve copies the raw pixels into a managed buffer and blurs each row in parallel
 * into a second buffer, which becomes a new bitmap. Pixels past an edge reuse the nearest edge
 * pixel. Alpha is always set to opaque.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace RaltaRix.Design
{
    public static class BlurHelper
    {
        private const double STD_DEV = 20d;
        private const int KERNEL_SIZE = 25;

        /// <summary>
        /// The returned stream's position is at its end after Save, so a reader has to rewind it
        /// before reading.
        /// </summary>
        public static MemoryStream BlurImage(Image image)
        {
            var kernel = GenerateGaussianKernel(KERNEL_SIZE, STD_DEV);
            Bitmap result = Convolve(new Bitmap(image), kernel);
            var memoryStream = new MemoryStream();
            result.Save(memoryStream, ImageFormat.Png);
            return memoryStream;
        }

        private static Bitmap Convolve(Bitmap image, double[,] kernel)
        {
            int width = image.Width;
            int height = image.Height;

            // Locking as Format32bppArgb gives four bytes per pixel whatever the source format,
            // which is what the x * 4 offsets below rely on.
            BitmapData imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int bytes = imageData.Stride * imageData.Height;
            byte[] buffer = new byte[bytes];
            byte[] result = new byte[bytes];

            // The pixels are copied out and the bits unlocked at once, so the parallel loop reads
            // only the managed buffer.
            Marshal.Copy(imageData.Scan0, buffer, 0, bytes);
            image.UnlockBits(imageData);

            // Only the first three bytes of each pixel are blurred; the fourth (alpha) is
            // overwritten with 255 further down.
            int colorChannels = 3;
            // Radius of the kernel: for the 25-wide kernel, (25 - 1) / 2 = 12, so each output
            // pixel averages a 25×25 window centred on it.
            int kernelOffset = (kernel.GetLength(0) - 1) / 2;
            // Each row writes only its own bytes of result, and kernelSum is created per row, so
            // rows share no writable state.
            Parallel.For(0, height, (int y) =>
            {
                var kernelSum = new double[colorChannels];
                for (int x = 0; x < width; x++)
                {
                    for (int j = 0; j < colorChannels; j++)
                    {
                        kernelSum[j] = 0.0;
                    }

                    int index = y * imageData.Stride + x * 4;
                    for (int i1 = -kernelOffset; i1 <= kernelOffset; i1++)
                    {
                        for (int j1 = -kernelOffset; j1 <= kernelOffset; j1++)
                        {
                            // Coordinates are clamped into the image, so near a border the edge
                            // pixel is repeated: at x = 0 and j1 = -12, the column used is
                            // Max(-12, 0) = 0.
                            int calcOffset = System.Math.Min(System.Math.Max(y + i1, 0), height - 1) * imageData.Stride + System.Math.Min(System.Math.Max(x + j1, 0), width - 1) * 4;
                            for (int k = 0; k < colorChannels; k++)
                            {
                                kernelSum[k] += buffer[calcOffset + k] * kernel[i1 + kernelOffset, j1 + kernelOffset];
                            }
                        }
                    }

                    // The kernel weights add up to 1, so sums stay near 0–255; the clamp keeps
                    // rounding from wrapping when cast to byte.
                    for (int i2 = 0; i2 < colorChannels; i2++)
                    {
                        if (kernelSum[i2] > 255.0)
                        {
                            kernelSum[i2] = 255.0;
                        }
                        else if (kernelSum[i2] < 0.0)
                        {
                            kernelSum[i2] = 0.0;
                        }
                    }
                    for (int i3 = 0; i3 < colorChannels; i3++)
                    {
                        // The cast truncates the fraction, so 127.9 becomes 127.
                        result[index + i3] = (byte)kernelSum[i3];
                    }

                    result[index + 3] = 255;
                }
            });

            var resultImage = new Bitmap(width, height);
            var resultImageData = resultImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(result, 0, resultImageData.Scan0, bytes);
            resultImage.UnlockBits(resultImageData);

            return resultImage;
        }

        /// <summary>
        /// The kernel is filled from the 2-D Gaussian formula and then divided by its own total, so
        /// the weights add up to exactly 1 and the blur keeps overall brightness.
        /// </summary>
        private static double[,] GenerateGaussianKernel(int length, double stdDev)
        {
            double[,] r = new double[length, length];
            double s = 0.0;
            // This constant factor cancels out in the normalisation below, so it has no effect on
            // the final weights.
            double s2 = 1.0 / (2.0 * System.Math.PI * stdDev * stdDev);
            int len = (length - 1) / 2;

            for (int i = -len; i <= len; i++)
            {
                for (int j = -len; j <= len; j++)
                {
                    // Example: for the corner cell i = j = 12 with stdDev 20, p = 288 / 800 =
                    // 0.36, so before normalising its weight is about 0.70 of the centre weight.
                    double p = (i * i + j * j) / (2.0 * stdDev * stdDev);
                    r[i + len, j + len] = s2 * System.Math.Exp(-p);
                    s += r[i + len, j + len];
                }
            }

            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length; j++)
                {
                    // Divides by the running total s from the first pass; that total must be
                    // complete before any cell is rescaled, which is why there are two loops.
                    r[i, j] = (r[i, j] * 1.0) / s;
                }
            }

            return r;
        }
    }
}
