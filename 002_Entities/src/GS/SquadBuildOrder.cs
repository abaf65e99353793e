using System.Collections.Generic;
using System.Linq;
using GS.GSUnits;

namespace GS
{
    /// <summary>
    /// The units of one squad, trained one after the other; each takes its product's number of
    /// turns. The squad is ready when the last unit is.
    /// </summary>
    public class SquadBuildOrder
    {
        /// <summary>
        /// A squad holds at most three units.
        /// </summary>
        public const int MaxUnits = 3;

        private readonly List<GSUnitProduct> _queuedUnits = new List<GSUnitProduct>();
        private int _currentIndex;
        private int _currentTurnsDone;
        private bool _started;

        public List<GSUnitProduct> QueuedUnits => _queuedUnits;

        public bool Started => _started;

        public bool IsComplete => _started && _currentIndex >= _queuedUnits.Count;

        /// <summary>
        /// Turns still needed by the unit in training (the first one before the order starts).
        /// </summary>
        public int CurrentTurnsRemaining
        {
            get
            {
                if (_currentIndex >= _queuedUnits.Count)
                {
                    return 0;
                }

                return System.Math.Max(0, _queuedUnits[_currentIndex].Turns - _currentTurnsDone);
            }
        }

        /// <summary>
        /// Turns still needed by the whole squad.
        /// </summary>
        public int TurnsRemaining
        {
            get { return CurrentTurnsRemaining + _queuedUnits.Skip(_currentIndex + 1).Sum(product => product.Turns); }
        }

        /// <summary>
        /// Adds a unit while the order has not started and the squad has room.
        /// </summary>
        public bool Queue(GSUnitProduct product)
        {
            if (product == null || _started || _queuedUnits.Count >= MaxUnits)
            {
                return false;
            }

            _queuedUnits.Add(product);
            return true;
        }

        /// <summary>
        /// An empty order cannot start.
        /// </summary>
        public bool Start()
        {
            if (_started || _queuedUnits.Count == 0)
            {
                return false;
            }

            _started = true;
            _currentIndex = 0;
            _currentTurnsDone = 0;
            SkipFinishedUnits();
            return true;
        }

        /// <summary>
        /// One turn of training; gives true once the whole squad is ready.
        /// </summary>
        public bool AdvanceTurn()
        {
            if (!_started || IsComplete)
            {
                return IsComplete;
            }

            _currentTurnsDone++;
            SkipFinishedUnits();
            return IsComplete;
        }

        /// <summary>
        /// Moves on past every unit whose turns are done; units of zero turns are ready at once.
        /// </summary>
        private void SkipFinishedUnits()
        {
            while (_currentIndex < _queuedUnits.Count && _currentTurnsDone >= _queuedUnits[_currentIndex].Turns)
            {
                _currentTurnsDone = 0;
                _currentIndex++;
            }
        }
    }
}
