using UnityEngine;

namespace UI
{
    /// <summary>
    /// Single slide of the intro, shown for the given length.
    /// </summary>
    [System.Serializable]
    public struct IntroSlide
    {
        /// <summary>
        /// Slide shown for Length time with its clip.
        /// </summary>
        [SerializeField]
        public Sprite Sprite;

        [SerializeField]
        public AudioClip AudioClip;

        [SerializeField]
        public float Length;
    }
}
