using System;
using System.Windows.Forms;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Interfaces;
using Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpExec.WebDrive.Client.AutoRefresh
{
	/// <summary>
	/// A refresher for the WebDrive folder view
	/// </summary>
	/// <remarks>
	/// This will periodically refresh the folder view by calling an action.
	/// </remarks>
	public class WebDriveAutoRefresher
	{
		#region Private data members

		Timer _webDriveAutoSyncTimer;
		/// <summary>
		/// Milliseconds since the last refresh, counted in whole tick intervals.
		/// </summary>
		int _totalTickInterval;
		IWebDriveAutoRefresherConfiguration _refresherConfiguration;
		bool _previousRefreshSuppressedByClientState;

		#endregion

		#region Public methods and events

		public event Action RefreshRequested;

		/// <summary>
		/// Initialize and create the timer 
		/// </summary>
		/// <param name="refresherConfiguration"></param>
		public void Initialize(IWebDriveAutoRefresherConfiguration refresherConfiguration)
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(Initialize));

			_refresherConfiguration = refresherConfiguration;
			// A Windows Forms timer, so Tick runs on the UI thread.
			_webDriveAutoSyncTimer = ObjectFactory.GetInstance<Timer>();
			_webDriveAutoSyncTimer.Interval = _refresherConfiguration.TickInterval;
			_webDriveAutoSyncTimer.Tick += _webDriveAutoSyncTimer_Tick;

			_totalTickInterval = 0;
		}

		/// <summary>
		/// Stops and de-initializes timer
		/// </summary>
		public void Deinitialize()
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(Deinitialize));

			if (_webDriveAutoSyncTimer != null && _webDriveAutoSyncTimer.Enabled)
			{
				_webDriveAutoSyncTimer.Stop();
			}
			_webDriveAutoSyncTimer = null;
		}

		/// <summary>
		/// Start the auto refresher timer
		/// </summary>
		public void Start()
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(Start));

			// Initialize must run first; after Deinitialize the timer is null.
			_webDriveAutoSyncTimer.Start();
		}

		/// <summary>
		/// Resets defaults
		/// </summary>
		public void Reset()
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(Reset));

			_totalTickInterval = 0;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Handler for the timer tick event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal void _webDriveAutoSyncTimer_Tick(object sender, EventArgs e)
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(_webDriveAutoSyncTimer_Tick));

			CheckAndRestartTimerIfNeeded();
		}

		internal virtual void CheckAndRestartTimerIfNeeded()
		{
			Trace.LogEnter(nameof(WebDriveAutoRefresher), nameof(CheckAndRestartTimerIfNeeded));

			// The timer is paused while a tick is handled, so a slow refresh cannot stack ticks.
			// The finally block restarts it even if a handler throws.
			try
			{
				//Stop the timer
				_webDriveAutoSyncTimer.Stop();

				// For example, TickInterval 1000 and RefreshPeriod 60000 refresh on every 60th
				// tick. The count also grows while refresh is disabled, so re-enabling can refresh
				// on the next tick.
				_totalTickInterval += _refresherConfiguration.TickInterval;

				if (_refresherConfiguration.IsRefreshEnabled && RefreshRequested != null)
				{
					//Reset the total tick interval if the clients state changed and the previous refresh was suppressed
					//This ensures we wait the entire refresh period even if we were mid period when we stopped the periodic refresh
					if (_previousRefreshSuppressedByClientState && !_refresherConfiguration.IsPlayerOrCorrectionWindowOpen)
					{
						_totalTickInterval = 0;
						_previousRefreshSuppressedByClientState = false;
					}

					if (_totalTickInterval >= _refresherConfiguration.RefreshPeriod)
					{
						_totalTickInterval = 0;
						RefreshRequested();
					}

					// Remembered so that the tick after the player or correction window closes
					// restarts the period.
					_previousRefreshSuppressedByClientState = _refresherConfiguration.IsPlayerOrCorrectionWindowOpen;
				}
			}
			finally
			{
				Start();
			}
		}

		#endregion
	}
}
