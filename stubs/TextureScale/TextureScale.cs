// Stand-in for the TextureScale utility: resizes a Texture2D's pixels in place, by nearest point or bilinear sampling.
using UnityEngine;

/// <summary>
/// Resamples a texture's pixels into a new size, taking the nearest source pixel or blending four,
/// then resizes the texture and uploads the result.
/// </summary>
public static class TextureScale
{
    public static void Point(Texture2D texture, int newWidth, int newHeight)
    {
        Scale(texture, newWidth, newHeight, false);
    }

    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Scale(texture, newWidth, newHeight, true);
    }

    private static void Scale(Texture2D texture, int newWidth, int newHeight, bool bilinear)
    {
        int width = texture.width;
        int height = texture.height;
        Color[] source = texture.GetPixels();
        var target = new Color[newWidth * newHeight];
        float ratioX = newWidth > 0 ? (float)width / newWidth : 0;
        float ratioY = newHeight > 0 ? (float)height / newHeight : 0;

        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                target[y * newWidth + x] = bilinear
                    ? SampleBilinear(source, width, height, x * ratioX, y * ratioY)
                    : source[(int)(y * ratioY) * width + (int)(x * ratioX)];
            }
        }

        texture.Resize(newWidth, newHeight);
        texture.SetPixels(target);
        texture.Apply();
    }

    private static Color SampleBilinear(Color[] source, int width, int height, float x, float y)
    {
        int x0 = Mathf.Min((int)x, width - 1);
        int y0 = Mathf.Min((int)y, height - 1);
        int x1 = Mathf.Min(x0 + 1, width - 1);
        int y1 = Mathf.Min(y0 + 1, height - 1);
        float fx = x - x0;
        float fy = y - y0;
        Color bottom = Color.LerpUnclamped(source[y0 * width + x0], source[y0 * width + x1], fx);
        Color top = Color.LerpUnclamped(source[y1 * width + x0], source[y1 * width + x1], fx);
        return Color.LerpUnclamped(bottom, top, fy);
    }
}
