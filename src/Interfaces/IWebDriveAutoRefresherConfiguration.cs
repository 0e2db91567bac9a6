namespace SpExec.WebDrive.Client.Interfaces
{
    /// <summary>
    /// The auto refresh settings of the folder view, handed in by the host.
    /// </summary>
    public interface IWebDriveAutoRefresherConfiguration
    {
        /// <summary>
        /// Interval of the timer ticks in milliseconds.
        /// </summary>
        int TickInterval { get; }

        /// <summary>
        /// Time between two refreshes in milliseconds.
        /// </summary>
        int RefreshPeriod { get; }

        bool IsRefreshEnabled { get; }

        bool IsPlayerOrCorrectionWindowOpen { get; }
    }
}
