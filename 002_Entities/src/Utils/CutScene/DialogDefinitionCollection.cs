/*
 * XML model for cut-scene dialog read with XmlSerializer. A Collection root lists Resource
 * definitions under Resources. Each definition is keyed by campaign, mission and name attributes
 * and holds Line entries under Lines. Each line carries key, file and text attributes as plain
 * strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Assemblies.Common.Enums;
using UnityEngine;

namespace Utils.CutScene {

    [XmlRoot("Collection")]
    public class DialogDefinitionCollection {
        [XmlArray("Resources")]
        [XmlArrayItem("Resource")]
        public List<DialogDefinition> Collection = new List<DialogDefinition>();
    }

    public class DialogDefinition {
        [XmlAttribute("campaign")]
        public string Campaign;
        [XmlAttribute("mission")]
        public string Mission;
        [XmlAttribute("name")]
        public string Name;

        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public List<DialogLine> lines = new List<DialogLine>();
    }

    public class DialogLine {
        [XmlAttribute("key")]
        public string Key;
        [XmlAttribute("file")]
        public string File;

        [XmlAttribute("text")]
        public string Text;

    }
}
