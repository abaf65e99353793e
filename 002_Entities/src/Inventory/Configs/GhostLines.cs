/*
 * Serializable pair of a text line and its audio clip.
 */
using UnityEngine;

namespace Inventory.Configs
{
    [System.Serializable]
    public struct GhostLines
    {
        [SerializeField]
        public string Text;
        
        [SerializeField]
        public AudioClip AudioClip;
    }
}
