namespace UI.BottomPanel.MiddlePanel
{
    /// <summary>
    /// Current status of details frame to allow
    /// display single detail (EntityDetail) at once, some (SelectableList)
    /// let a lot of selection come in or display multiple pages of details at once.
    /// </summary>
    internal enum ActiveDetail
    {
        /// <summary>
        /// None hides details; only one mode is shown at a time.
        /// </summary>
        None, EntityDetail, SelectableList
    }
}
