using UnityEngine;

namespace Host.Configs
{
    /// <summary>Blank placeholders for the art and sound assets.</summary>
    public static class Blank
    {
        private static Sprite _sprite;

        public static Sprite Sprite => _sprite ? _sprite : (_sprite = MakeSprite());

        /// <summary>A silent clip a quarter of a second long, so that it is heard (playing) for a few frames.</summary>
        public static AudioClip Clip(string name) => AudioClip.Create(name, 44100 / 4, 1, 44100, false);

        private static Sprite MakeSprite()
        {
            var texture = new Texture2D(4, 4);
            return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }
    }
}
