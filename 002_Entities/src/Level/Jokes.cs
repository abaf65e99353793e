using AI.Commands.Extractive;
using UnityEngine;

namespace Level
{
    /// <summary>
    /// Changes static chop settings, so the change holds for every chop command while this level
    /// is loaded.
    /// </summary>
    public class Jokes : MonoBehaviour {
        private float _previousChopSpeed;
        private float _previousCollectionSpeedMultiplayer;
        private bool _applied;

        // Start is called before the first frame update
        private void Start() {
            // These are static values; the previous ones are restored when this level ends.
            _previousChopSpeed = ChopCommand.ChopSpeed;
            _previousCollectionSpeedMultiplayer = ChopCommand.CollectionSpeedMultiplayer;
            _applied = true;
            ChopCommand.ChopSpeed = 0.33f;
            ChopCommand.CollectionSpeedMultiplayer = 0.1f;
        }

        private void OnDestroy() {
            if (!_applied) return;
            ChopCommand.ChopSpeed = _previousChopSpeed;
            ChopCommand.CollectionSpeedMultiplayer = _previousCollectionSpeedMultiplayer;
        }
    }
}
