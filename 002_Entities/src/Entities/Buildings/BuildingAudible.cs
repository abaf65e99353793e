/*
 * Plays building audio through AAudible, but lets a "Select" trigger sound at most once per five
 * seconds; every other trigger passes straight through.
 */
using Configuration.Entities;
using Entities.Components.Audio;
using UnityEngine;

namespace Entities.Buildings {
    public class BuildingAudible : AAudible {
        private const float SelectAudioPauseInterval = 5f;
        private float _lastSelectTimestamp;


        public static BuildingAudible AddTo(Building building, AudioConfig config) {
            BuildingAudible audible = building.gameObject.AddComponent<BuildingAudible>();
            audible.Config = config;
            return audible;
        }

        protected override void Play(AudioCollection collection, IAudioClipTrigger trigger) {
            if (trigger.GetName() != "Select") {
                base.Play(collection, trigger);
                return;
            }
            // Last play at 10 s: a select at 15.0 s is dropped, one at 15.1 s plays. Because the
            // timestamp starts at 0, selects before 5 s are dropped too.
            if (_lastSelectTimestamp + SelectAudioPauseInterval < Time.time) {
                _lastSelectTimestamp = Time.time;
                base.Play(collection, trigger);
            }
        }

    }
}
