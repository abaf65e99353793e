/*
 * Acts as the data source for a TableView listing the .loriamap files in the map editor saves
 * folder, without the working copy. ReloadData re-reads the folder into _saves, and every row
 * number is an index into that list. A selection arrives as a display name, is matched back to an
 * index with FindIndex and is passed to RowSelectAction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assemblies.Common;
using UI.GameMenu.Components;
using UnityEngine;

namespace MapEditor.Menu
{
    public class SavedMapsTable : MonoBehaviour, ITableViewDataSource
    {

        [SerializeField] private SavedMapCell _cellPrefab;
        [SerializeField] private TableView _tableView;

        /// <summary>
        /// Set by SaveMapMenu on enable. It receives -1 when no save matches the selected name.
        /// </summary>
        public Action<int> RowSelectAction;

        /// <summary>
        /// Holds the file list loaded by ReloadData. Row numbers index into it, so it must be
        /// reloaded before the table.
        /// </summary>
        private readonly List<FileInfo> _saves = new List<FileInfo>();

        private void Awake()
        {
            _tableView.dataSource = this;
        }

        public void ReloadData()
        {
            // Load data
            _saves.Clear();
            _saves.AddRange(GetSavedMapFiles());

            // Update cells
            _tableView.dataSource = this;
            _tableView.ReloadData();
        }

        #region -- Controller ---
        public int GetNumberOfRowsForTableView(TableView tableView)
        {
            // return number of cells.
            return _saves.Count;
        }

        public float GetHeightForRowInTableView(TableView tableView, int row)
        {
            // height of each row.
            // this gets called every time the table is reloaded.
            return ((RectTransform)_cellPrefab.transform).rect.height;
        }

        public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
        {
            // fetch a cell. if nil, then instantiate from prefab.
            var cell = tableView.GetReusableCell(_cellPrefab.reuseIdentifier) as SavedMapCell;
            if (cell == null)
            {
                cell = Instantiate(_cellPrefab);
                cell.name = "SavedGameCell";
            }
            // assign data
            cell.SetContent(GetNameFromFileInfo(_saves[row]), _saves[row].LastWriteTimeUtc);
            return cell;
        }

        public void CellSelected(string saveName)
        {
            HighlightCellWithSaveName(saveName);
            RowSelectAction?.Invoke(_saves.FindIndex(save => GetNameFromFileInfo(save) == saveName));
        }

        public void HighlightCellWithSaveName(string saveName)
        {
            for (int i = 0; i < _saves.Count; i++)
            {
                FileInfo save = _saves[i];
                // Rows whose cell is not returned as a SavedMapCell are skipped.
                var cell = _tableView.GetCellAtRow(i) as SavedMapCell;

                if (cell != null)
                {
                    cell.SetCellHighlighted(GetNameFromFileInfo(save) == saveName);
                }
            }
        }
        #endregion


        #region -- IO --

        private static IEnumerable<FileInfo> GetSavedMapFiles()
        {
            var savedMapsDirectory = new DirectoryInfo(Application.persistentDataPath.AddPath(MapEditor.MapEditorSavesPath));
            FileInfo[] all = savedMapsDirectory.GetFiles();
            // Keeps only files ending in ".loriamap" whose full path does not end with the
            // working-copy path.
            return all.Where(file => !file.FullName.EndsWith(MapEditor.WorkingCopySavePath) && file.Name.EndsWith(".loriamap")).ToList();
        }

        public FileInfo GetDataAtIndex(int index)
        {
            // Out-of-range indexes, including -1, give null instead of throwing.
            if (index < 0 || index >= _saves.Count)
            {
                return null;
            }
            return _saves[index];
        }

        private static string GetNameFromFileInfo(FileSystemInfo fileInfo)
        {
            // Replace removes every occurrence of the extension, so "forest.loriamap" gives
            // "forest".
            return fileInfo.Name.Replace(".loriamap", string.Empty);
        }



        #endregion
    }
}
