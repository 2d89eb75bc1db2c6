namespace ZalroNo
{
    /// <summary>
    /// Asks, after an upload, whether the unit is to be restarted now: OK restarts.
    /// </summary>
    public class RestartUnit : MessageDialog
    {
        public RestartUnit()
            : base("Restart Unit", "The upload has finished.\r\nPress OK to restart the unit now.", MessageDialogType.OKCancel, true)
        {
        }
    }
}
