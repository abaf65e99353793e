namespace UI.GameMenu.Components
{
    /// <summary>
    /// Provides rows, their heights and cells for a table view.
    /// </summary>
    public interface ITableViewDataSource
    {
        /// <summary>
        /// Rows are indexed from zero up to the count minus one.
        /// </summary>
        int GetNumberOfRowsForTableView(TableView tableView);
        float GetHeightForRowInTableView(TableView tableView, int row);
        TableViewCell GetCellForRowInTableView(TableView tableView, int row);
    }
}
