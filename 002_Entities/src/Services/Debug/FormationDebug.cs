/*
 * Holds a label style and a window body that prints three values of the FormationAnchor on the
 * same object, separated by pipes: its active agent count, active movable count and purpose count.
 */
using Pathfinding.Formation;
using UnityEngine;

namespace Services.Debug {
    public class FormationDebug : MonoBehaviour
    {
        private GUIStyle _windowStyle;
        protected GUIStyle LabelStyle;

        protected FormationAnchor Anchor => GetComponent<FormationAnchor>();

        protected void Start()
        {
            LabelStyle = new GUIStyle
            {
                wordWrap = false,
                normal = { textColor = Color.white },
                fontSize = 12
            };
        }

        protected void DoMyWindow(int windowIdentifier)
        {
            GUILayout.Label($"{Anchor.ActiveAgents}|{Anchor.ActiveMovables}|{Anchor.Purpose.Count}", LabelStyle);
        }
    }
}
