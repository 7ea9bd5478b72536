// Stands in for PnnQuant.dll (the pairwise-nearest-neighbour colour quantizer): a small working replacement
// that reduces a bitmap to at most nMaxColors colours (merging the nearest pair of colour clusters until few
// enough remain) and writes an indexed bitmap of the pixel format asked for, with Floyd-Steinberg dithering
// when asked.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PnnQuant
{
    public class PnnQuantizer
    {
        public Bitmap QuantizeImage(Bitmap source, PixelFormat pixelFormat, int nMaxColors, bool dither)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            int width = source.Width, height = source.Height;
            int[] pixels = ReadArgb(source);
            if ((pixelFormat & PixelFormat.Indexed) == 0)
            {
                var copy = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                WriteBits(copy, pixels, 4 * width);
                return copy;
            }

            int bits = Image.GetPixelFormatSize(pixelFormat);
            int maxColors = Math.Max(1, Math.Min(nMaxColors, 1 << bits));
            Color[] palette = BuildPalette(pixels, maxColors);
            byte[] indices = MapPixels(pixels, width, height, palette, dither);

            var result = new Bitmap(width, height, pixelFormat);
            ColorPalette colorPalette = result.Palette;
            for (int i = 0; i < colorPalette.Entries.Length; i++)
                colorPalette.Entries[i] = i < palette.Length ? palette[i] : Color.Black;
            result.Palette = colorPalette;

            int stride = (width * bits + 31) / 32 * 4;
            byte[] packed = new byte[stride * height];
            int perByte = 8 / bits;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int index = indices[y * width + x];
                    int shift = 8 - bits * (x % perByte + 1);
                    packed[y * stride + x / perByte] |= (byte)(index << shift);
                }
            WriteBits(result, packed, stride);
            return result;
        }

        private static int[] ReadArgb(Bitmap source)
        {
            var rect = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData data = source.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[source.Width * source.Height];
                for (int y = 0; y < source.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * source.Width, source.Width);
                return pixels;
            }
            finally
            {
                source.UnlockBits(data);
            }
        }

        private static void WriteBits(Bitmap target, Array rows, int stride)
        {
            var rect = new Rectangle(0, 0, target.Width, target.Height);
            BitmapData data = target.LockBits(rect, ImageLockMode.WriteOnly, target.PixelFormat);
            try
            {
                for (int y = 0; y < target.Height; y++)
                {
                    if (rows is int[] ints)
                        Marshal.Copy(ints, y * target.Width, data.Scan0 + y * data.Stride, target.Width);
                    else
                        Marshal.Copy((byte[])rows, y * stride, data.Scan0 + y * data.Stride, stride);
                }
            }
            finally
            {
                target.UnlockBits(data);
            }
        }

        /// <summary>
        /// Groups the pixels by colour (4 bits a channel), then merges the pair of groups whose merge costs
        /// least (size-weighted squared distance) until at most maxColors groups remain. Each group keeps its
        /// nearest neighbour, which is looked for again only when that neighbour was merged.
        /// </summary>
        private static Color[] BuildPalette(int[] pixels, int maxColors)
        {
            var bins = new Dictionary<int, double[]>();
            foreach (int argb in pixels)
            {
                int a = (argb >> 24) & 255, r = (argb >> 16) & 255, g = (argb >> 8) & 255, b = argb & 255;
                int key = ((a >> 4) << 12) | ((r >> 4) << 8) | ((g >> 4) << 4) | (b >> 4);
                if (!bins.TryGetValue(key, out double[] bin))
                    bins[key] = bin = new double[5];
                bin[0] += a; bin[1] += r; bin[2] += g; bin[3] += b; bin[4]++;
            }

            var clusters = new List<double[]>();
            foreach (double[] bin in bins.Values)
                clusters.Add(new[] { bin[0] / bin[4], bin[1] / bin[4], bin[2] / bin[4], bin[3] / bin[4], bin[4] });

            int count = clusters.Count;
            var alive = new bool[count];
            var nearest = new int[count];
            var cost = new double[count];
            for (int i = 0; i < count; i++)
                alive[i] = true;
            for (int i = 0; i < count; i++)
                FindNearest(clusters, alive, i, nearest, cost);

            for (int left = count; left > maxColors; left--)
            {
                int best = -1;
                for (int i = 0; i < count; i++)
                    if (alive[i] && (best < 0 || cost[i] < cost[best]))
                        best = i;
                int other = nearest[best];
                double[] p = clusters[best], q = clusters[other];
                double n = p[4] + q[4];
                for (int c = 0; c < 4; c++)
                    p[c] = (p[c] * p[4] + q[c] * q[4]) / n;
                p[4] = n;
                alive[other] = false;
                for (int i = 0; i < count; i++)
                    if (alive[i] && (i == best || nearest[i] == best || nearest[i] == other))
                        FindNearest(clusters, alive, i, nearest, cost);
            }

            var palette = new List<Color>();
            for (int i = 0; i < count; i++)
                if (alive[i])
                    palette.Add(Color.FromArgb(Clamp(clusters[i][0]), Clamp(clusters[i][1]), Clamp(clusters[i][2]), Clamp(clusters[i][3])));
            return palette.ToArray();
        }

        private static void FindNearest(List<double[]> clusters, bool[] alive, int i, int[] nearest, double[] cost)
        {
            nearest[i] = -1;
            cost[i] = double.MaxValue;
            for (int j = 0; j < clusters.Count; j++)
            {
                if (j == i || !alive[j])
                    continue;
                double n1 = clusters[i][4], n2 = clusters[j][4];
                double merge = n1 * n2 / (n1 + n2) * Distance(clusters[i], clusters[j]);
                if (merge < cost[i]) { cost[i] = merge; nearest[i] = j; }
            }
        }

        private static byte[] MapPixels(int[] pixels, int width, int height, Color[] palette, bool dither)
        {
            var error = new double[(width + 2) * 2 * 4];
            var indices = new byte[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                Array.Clear(error, (y + 1) % 2 * (width + 2) * 4, (width + 2) * 4);
                for (int x = 0; x < width; x++)
                {
                    int argb = pixels[y * width + x];
                    int cur = (y % 2 * (width + 2) + x + 1) * 4;
                    double[] want =
                    {
                        ((argb >> 24) & 255) + error[cur], ((argb >> 16) & 255) + error[cur + 1],
                        ((argb >> 8) & 255) + error[cur + 2], (argb & 255) + error[cur + 3]
                    };
                    int index = Nearest(palette, want);
                    indices[y * width + x] = (byte)index;
                    if (!dither)
                        continue;

                    Color chosen = palette[index];
                    double[] diff = { want[0] - chosen.A, want[1] - chosen.R, want[2] - chosen.G, want[3] - chosen.B };
                    int next = ((y + 1) % 2 * (width + 2) + x + 1) * 4;
                    for (int c = 0; c < 4; c++)
                    {
                        error[cur + 4 + c] += diff[c] * 7 / 16;
                        error[next - 4 + c] += diff[c] * 3 / 16;
                        error[next + c] += diff[c] * 5 / 16;
                        error[next + 4 + c] += diff[c] / 16;
                    }
                }
            }
            return indices;
        }

        private static int Nearest(Color[] palette, double[] argb)
        {
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < palette.Length; i++)
            {
                Color c = palette[i];
                double d = Distance(argb, new double[] { c.A, c.R, c.G, c.B });
                if (d < bestDistance) { bestDistance = d; best = i; }
            }
            return best;
        }

        private static double Distance(double[] p, double[] q)
        {
            double sum = 0;
            for (int c = 0; c < 4; c++)
                sum += (p[c] - q[c]) * (p[c] - q[c]);
            return sum;
        }

        private static int Clamp(double value)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
