using AI.Commands.Extractive;
using UnityEngine;

namespace Level
{
    /// <summary>
    /// Changes static chop settings, so the change holds for every chop command after this level
    /// starts.
    /// </summary>
    public class Jokes : MonoBehaviour {
        // Start is called before the first frame update
        private void Start() {
            // These are static values and stay changed after this level ends.
            ChopCommand.ChopSpeed = 0.33f;
            ChopCommand.CollectionSpeedMultiplayer = 0.1f;
        }
    }
}
