/*
 * Scene-wide controller for objectives: at Start it collects every Objective under its GameObject
 * and points their update, added and closed delegates at handlers that flash messages and play
 * clips. Each FixedUpdate it asks every objective to check completion, then ends the game as a win
 * when all mandatory objectives are complete or as a loss when one has failed. On a win it stores
 * all players' saved entities as progress for the campaign level; on a loss it records the
 * previous level as last played. Both outcomes post GameOverNotification with a GameOverParams.
 */
using System.Collections.Generic;
using System.Linq;
using Serialization;
using Services;
using UI;
using UnityEngine;

namespace Level.Objectives
{
    public class ObjectiveManager : MonoBehaviour
    {
        public const string GameOverNotification = "ObjectiveManager.GameOverNotification";

        /// <summary>
        /// Negative values mark a skirmish, see IsSkirmish.
        /// </summary>
        [SerializeField] private int _campaignLevel;
        [SerializeField] private int _heroLevelCap = 10;
        [SerializeField] private AudioClip _newObjectiveAudioClip;
        [SerializeField] private AudioClip _objectiveCompletedAudioClip;
        [SerializeField] private AudioClip _objectiveFailedAudioClip;

        /// <summary>
        /// Set by Start; looked up by Default if read before that.
        /// </summary>
        private static ObjectiveManager _default;
        private readonly List<Objective> _objectives = new List<Objective>();
        private bool _gameOver;

        public int CampaignLevel
        {
            get { return _campaignLevel; }
        }

        public bool IsSkirmish
        {
            get { return _campaignLevel < 0; }
        }

        public int HeroLevelCap
        {
            get { return _heroLevelCap; }
        }

        public IEnumerable<Objective> AllObjectives
        {
            get
            {
                return _objectives.AsReadOnly();
            }
        }

        public bool IsGameOver
        {
            get { return _gameOver; }
        }

        public static ObjectiveManager Default
        {
            get
            {
                if (_default == null)
                {
                    // Scene lookup for callers that arrive before this manager's Start.
                    _default = FindObjectOfType<ObjectiveManager>();
                }
                return _default;
            }
        }

        private void Start()
        {
            _default = this;
            _objectives.Clear();
            _gameOver = false;
            var objectives = GetComponentsInChildren<Objective>();
            _objectives.AddRange(objectives);
            foreach (var current in objectives)
            {
                // Plain assignment replaces any handler already on these delegates, so handlers
                // added with += before this Start runs are dropped.
                current.ObjectiveUpdateDelegate = OnObjectiveUpdated;
                current.ObjectiveAddedDelegate = OnObjectiveAdded;
                current.ObjectiveClosedDelegate = OnObjectiveClosed;
            }
            _gameOver = false;
        }

        private void FixedUpdate()
        {
            // Once the game is over objectives are no longer checked; a manager with no objectives
            // never ends the game.
            if (_gameOver || _objectives.Count == 0)
            {
                return;
            }
            // Every objective is checked each physics step; Inactive ones return at once.
            _objectives.ForEach(x => x.CheckCompletion());
            // With no mandatory objectives this is true on the first step, so the game ends as a
            // win straight away.
            if (AreAllMandatoryObjectivesComplete())
            {
                _gameOver = true;
                var campaignSave = CampaignSave.LoadCurrent();
                if (campaignSave != null)
                {
                    var entities = new List<LevelEntitySave>();
                    foreach (var player in PlayerManager.Default.GetAllPlayers())
                    {
                        entities.AddRange(player.GetSavedEntities());
                    }
                    // Stores the entities of every player, not only the active one.
                    campaignSave.SetProgress(_campaignLevel, entities);
                }
                // The active player is reported as the winner.
                NotificationCenter.Default.PostNotification(GameOverNotification, this, new GameOverParams(PlayerManager.Default.GetActive(), IsSkirmish));
            }
            // A failed mandatory objective is never complete, so both branches cannot fire in the
            // same step.
            if (IsAnyMandatoryObjectiveFailed())
            {
                _gameOver = true;
                var campaignSave = CampaignSave.LoadCurrent();
                if (campaignSave != null)
                {
                    // Example: failing campaign level 3 records level 2 as last played.
                    campaignSave.SetLastPlayedLevel(_campaignLevel - 1);
                }
                // A null Winner tells listeners the game ended in defeat.
                NotificationCenter.Default.PostNotification(GameOverNotification, this, new GameOverParams(null, IsSkirmish));
            }
        }

        private bool AreAllMandatoryObjectivesComplete()
        {
            return !_objectives.Any(x => x.IsMandatory && !x.IsComplete);
        }

        private bool IsAnyMandatoryObjectiveFailed()
        {
            // True as soon as one mandatory objective is in the Failed state.
            return _objectives.Any(x => x.IsMandatory && x.IsActive && x.IsFailed());
        }

        private void OnObjectiveClosed(Objective closedObjective)
        {
            if (!closedObjective.Verbose)
            {
                return;
            }
            // Any closed objective that is not complete is reported as failed.
            if (closedObjective.IsComplete)
            {
                // GetTitle lets composite objectives show their progress count.
                UIOverlay.Default.FlashMessage("<color=#00FF00>Objective completed: </color>" + closedObjective.GetTitle());
                if (_objectiveCompletedAudioClip != null)
                {
                    GlobalAudio.Default.PlayGenericAudio(_objectiveCompletedAudioClip);
                }
            }
            else
            {
                UIOverlay.Default.FlashMessage("<color=red>Objective failed: </color>" + closedObjective.GetTitle());
                if (_objectiveFailedAudioClip != null)
                {
                    GlobalAudio.Default.PlayGenericAudio(_objectiveFailedAudioClip);
                }
            }
        }

        private void OnObjectiveAdded(Objective addedObjective)
        {
            if (!addedObjective.Verbose)
            {
                return;
            }
            if (_newObjectiveAudioClip != null)
            {
                GlobalAudio.Default.PlayGenericAudio(_newObjectiveAudioClip);
            }
            UIOverlay.Default.FlashMessage("<color=magenta>New objective: </color>" + addedObjective.GetTitle());
        }

        private void OnObjectiveUpdated(Objective updatedObjective)
        {
            if (!updatedObjective.Verbose)
            {
                return;
            }
            UIOverlay.Default.FlashMessage("<color=yellow>Objective update: </color>" + updatedObjective.GetTitle());
            // Timed objectives also show their remaining time.
            var timedObjective = updatedObjective as TimedObjective;
            if (timedObjective != null)
            {
                UIOverlay.Default.FlashMessage("<color=yellow>Remaining time: </color>" + timedObjective.GetRemainingTimeFomratted());
            }
            // Updates reuse the new-objective clip.
            if (_newObjectiveAudioClip != null)
            {
                GlobalAudio.Default.PlayGenericAudio(_newObjectiveAudioClip);
            }
        }
    }

    public class GameOverParams
    {
        /// <summary>
        /// Null when the game ended in defeat.
        /// </summary>
        public readonly Player Winner;
        public readonly bool IsSkirmish;

        public GameOverParams(Player winner, bool isSkirmish)
        {
            Winner = winner;
            IsSkirmish = isSkirmish;
        }
    }
}
