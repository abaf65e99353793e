// Stand-in for the Tacticsoft TableView plug-in: a vertical list of cells asked from a data source, with cell reuse.
using System.Collections.Generic;
using UnityEngine;

namespace UI.GameMenu.Components
{
    /// <summary>
    /// Nothing is drawn or scrolled, so every row counts as visible: a reload asks the data source for
    /// the row count, each row's height and a cell for every row, and keeps the cells as children of
    /// the content, stacked downwards by their heights. Cells of the previous load go to a pool, from
    /// which GetReusableCell hands them out again by reuse identifier.
    /// </summary>
    public class TableView : MonoBehaviour
    {
        [SerializeField] private Transform _content;

        private ITableViewDataSource _dataSource;
        private bool _requiresReload;
        private readonly List<TableViewCell> _cells = new List<TableViewCell>();
        private readonly List<float> _rowHeights = new List<float>();
        private readonly Dictionary<string, LinkedList<TableViewCell>> _reusableCells = new Dictionary<string, LinkedList<TableViewCell>>();

        /// <summary>
        /// Setting it reloads the table on its next update, unless ReloadData is called first.
        /// </summary>
        public ITableViewDataSource dataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _requiresReload = true;
            }
        }

        public Transform content
        {
            get { return _content != null ? _content : transform; }
            set { _content = value; }
        }

        public void ReloadData()
        {
            _requiresReload = false;
            foreach (var cell in _cells)
            {
                StoreReusableCell(cell);
            }

            _cells.Clear();
            _rowHeights.Clear();
            if (_dataSource == null)
            {
                return;
            }

            var rows = _dataSource.GetNumberOfRowsForTableView(this);
            for (int row = 0; row < rows; row++)
            {
                _rowHeights.Add(_dataSource.GetHeightForRowInTableView(this, row));
            }

            float top = 0;
            for (int row = 0; row < rows; row++)
            {
                var cell = _dataSource.GetCellForRowInTableView(this, row);
                _cells.Add(cell);
                if (cell != null)
                {
                    cell.gameObject.SetActive(true);
                    cell.transform.SetParent(content, false);
                    cell.transform.localPosition = new Vector3(0, -top, 0);
                }

                top += _rowHeights[row];
            }
        }

        /// <summary>
        /// A pooled cell with this reuse identifier, or null when there is none.
        /// </summary>
        public TableViewCell GetReusableCell(string reuseIdentifier)
        {
            LinkedList<TableViewCell> pool;
            if (reuseIdentifier == null || !_reusableCells.TryGetValue(reuseIdentifier, out pool))
            {
                return null;
            }

            while (pool.Count > 0)
            {
                var cell = pool.First.Value;
                pool.RemoveFirst();
                if (cell != null)
                {
                    cell.gameObject.SetActive(true);
                    return cell;
                }
            }

            return null;
        }

        /// <summary>
        /// The cell shown for this row, or null when the row does not exist.
        /// </summary>
        public TableViewCell GetCellAtRow(int row)
        {
            return row >= 0 && row < _cells.Count ? _cells[row] : null;
        }

        private void Update()
        {
            if (_requiresReload)
            {
                ReloadData();
            }
        }

        private void StoreReusableCell(TableViewCell cell)
        {
            if (cell == null)
            {
                return;
            }

            cell.gameObject.SetActive(false);
            LinkedList<TableViewCell> pool;
            if (!_reusableCells.TryGetValue(cell.reuseIdentifier, out pool))
            {
                pool = new LinkedList<TableViewCell>();
                _reusableCells[cell.reuseIdentifier] = pool;
            }

            pool.AddLast(cell);
        }
    }
}
