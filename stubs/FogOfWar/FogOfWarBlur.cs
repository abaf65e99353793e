// Stand-in for the fog-of-war package: blurs the fog texture, on the CPU instead of with the blur material.
using UnityEngine;

namespace Fow
{
    /// <summary>
    /// Blurs the one-byte-per-pixel fog. Gaussian3 and Gaussian5 use the 1-2-1 and 1-4-6-4-1 kernels,
    /// Antialias a 1-1-1 box, each applied across then down, with taps blurAmount pixels apart and
    /// edges clamped, blurIterations times. With no blur the given texture itself is returned.
    /// </summary>
    public class FogOfWarBlur
    {
        private static readonly int[] Gaussian3Kernel = { 1, 2, 1 };
        private static readonly int[] Gaussian5Kernel = { 1, 4, 6, 4, 1 };
        private static readonly int[] AntialiasKernel = { 1, 1, 1 };

        private readonly Material _material;
        private Texture2D _output;

        public FogOfWarBlur(Material material)
        {
            _material = material;
        }

        public Texture Apply(Texture2D fogTexture, Vector2 mapSize, int blurAmount, int blurIterations, FogOfWarBlurType blurType)
        {
            if (fogTexture == null || blurAmount <= 0 || blurIterations <= 0)
            {
                return fogTexture;
            }

            int width = fogTexture.width;
            int height = fogTexture.height;
            byte[] values = fogTexture.GetRawTextureData();
            if (values == null || values.Length < width * height)
            {
                return fogTexture;
            }

            var kernel = GetKernel(blurType);
            var current = (byte[])values.Clone();
            var buffer = new byte[current.Length];
            for (int i = 0; i < blurIterations; i++)
            {
                Pass(current, buffer, width, height, kernel, blurAmount, 1, 0);
                Pass(buffer, current, width, height, kernel, blurAmount, 0, 1);
            }

            if (_output == null || _output.width != width || _output.height != height)
            {
                _output = new Texture2D(width, height, TextureFormat.Alpha8, false)
                {
                    wrapMode = fogTexture.wrapMode,
                    filterMode = fogTexture.filterMode
                };
            }

            _output.LoadRawTextureData(current);
            _output.Apply();
            return _output;
        }

        private static int[] GetKernel(FogOfWarBlurType blurType)
        {
            switch (blurType)
            {
                case FogOfWarBlurType.Gaussian5:
                    return Gaussian5Kernel;
                case FogOfWarBlurType.Antialias:
                    return AntialiasKernel;
                default:
                    return Gaussian3Kernel;
            }
        }

        private static void Pass(byte[] source, byte[] target, int width, int height, int[] kernel, int step, int stepX, int stepY)
        {
            int half = kernel.Length / 2;
            int weights = 0;
            foreach (var weight in kernel)
            {
                weights += weight;
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sum = 0;
                    for (int k = 0; k < kernel.Length; k++)
                    {
                        int offset = (k - half) * step;
                        int sx = Mathf.Clamp(x + offset * stepX, 0, width - 1);
                        int sy = Mathf.Clamp(y + offset * stepY, 0, height - 1);
                        sum += kernel[k] * source[sy * width + sx];
                    }

                    target[y * width + x] = (byte)((sum + weights / 2) / weights);
                }
            }
        }
    }
}
