/*
 * Object model for an XML audio catalogue read with XmlSerializer. A Collection root holds
 * Resource entries under Resources, each with type, name and race attributes and a list of named
 * Sets. Each set lists Trigger events directly, and each event lists Item clips.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Assemblies.Common.Enums;
using Configuration.Entities;
using UnityEngine;

namespace Utils.Audio {
    [System.Serializable]
    [XmlRoot("Collection")]
    public class AudioDefinitionCollection {
        [XmlArray("Resources")]
        [XmlArrayItem("Resource")]
        public List<AudioDefinition> Collection = new List<AudioDefinition>();
    }

	
    [System.Serializable]
    public class AudioDefinition {
        [XmlAttribute("type")]
        public string Type;
        [XmlAttribute("name")]
        public string Name;

        /// <summary>
        /// XmlSerializer matches the race attribute text against the Race member names.
        /// </summary>
        [XmlAttribute("race")]
        public Race Race;
        [XmlArray("Sets")]
        [XmlArrayItem("Set")]
        public List<AudioSet> sets = new List<AudioSet>();
    }

    [System.Serializable]
    public class AudioSet {
        [XmlAttribute("name")]
        public string Name;
        /// <summary>
        /// XmlElement on a list makes each Trigger a direct child of Set, with no enclosing
        /// element.
        /// </summary>
        [XmlElement("Trigger")]
        public List<AudioEvent> Events = new List<AudioEvent>();
    }

    [System.Serializable]
    public class AudioEvent {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("source")]
        public string Source;
        
        [XmlElement("Item")]
        public List<AudioClipItem> Clips = new List<AudioClipItem>();

        /// <summary>
        /// Maps the one-letter source attribute: "A" gives Attack and "I" gives Impact. "V", null
        /// or any other text gives Voice.
        /// </summary>
        public AudioSourceType SourceType {
            get {
                switch (Source) {
                case "A":
                    return AudioSourceType.Attack;
                case "I":
                    return AudioSourceType.Impact;
                case "V":
                    return AudioSourceType.Voice;
                default:
                    return AudioSourceType.Voice;
                }
            }
        }
    }


    [System.Serializable]
    public class AudioClipItem {
        [XmlAttribute("name")]
        public string Name;
        [XmlAttribute("extension")]
        public string Extension;
        public AudioClip Clip;
    }
}
