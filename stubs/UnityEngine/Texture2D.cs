// Stand-in for the Unity engine: textures and sprites keep their sizes and pixels and draw nothing.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from PNG data; other data leaves the texture as it was and returns false.</summary>
        public bool LoadImage(byte[] data)
        {
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47 };
            if (data == null || data.Length < 24 || data[0] != png[0] || data[1] != png[1] || data[2] != png[2] || data[3] != png[3])
            {
                return false;
            }

            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }
}
