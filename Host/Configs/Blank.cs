using UnityEngine;

namespace Host.Configs
{
    /// <summary>Blank placeholders for the art and sound assets.</summary>
    public static class Blank
    {
        private static Sprite _sprite;

        public static Sprite Sprite => _sprite ? _sprite : (_sprite = MakeSprite());

        public static AudioClip Clip(string name) => AudioClip.Create(name, 1, 1, 44100, false);

        private static Sprite MakeSprite()
        {
            var texture = new Texture2D(4, 4);
            return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }
    }
}
