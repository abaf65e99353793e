/*
 * Asset that creates a channel-line effect by cloning the ChannelLine component of its prefab.
 */
using UnityEngine;

namespace Effects
{
    [CreateAssetMenu(menuName = "Effect/Channel Line")]
    public class ChannelLineConfig : EffectConfig
    {
        [SerializeField] public GameObject Prefab;

        protected override Effect OnCreate() 
            => Instantiate(Prefab.GetComponent<ChannelLine>()); 
    }
}
