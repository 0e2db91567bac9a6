/*
 * Tests WebDriveAutoRefresher against a configuration the test can change while it runs, counting
 * RefreshRequested events. One test drives the real timer by pumping messages. The others call the
 * tick handler directly, so the expected counts are exact.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SpExec.WebDrive.Client.AutoRefresh;
using SpExec.WebDrive.Client.Interfaces;
using Xunit;

namespace SpExec.WebDrive.Client.Tests
{
    public class AutoRefreshTests
    {
        private class Configuration : IWebDriveAutoRefresherConfiguration
        {
            public int TickInterval { get; set; }
            public int RefreshPeriod { get; set; }
            public bool IsRefreshEnabled { get; set; }
            public bool IsPlayerOrCorrectionWindowOpen { get; set; }
        }

        /// <summary>
        /// Ten-unit ticks and a period of thirty: the tests expect one refresh every third tick
        /// while refreshing is enabled.
        /// </summary>
        private readonly Configuration _configuration = new Configuration { TickInterval = 10, RefreshPeriod = 30, IsRefreshEnabled = true };
        private readonly WebDriveAutoRefresher _refresher = new WebDriveAutoRefresher();
        private int _refreshes;

        public AutoRefreshTests()
        {
            _refresher.Initialize(_configuration);
            _refresher.RefreshRequested += () => _refreshes++;
        }

        private void Tick(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _refresher._webDriveAutoSyncTimer_Tick(null, EventArgs.Empty);
            }
        }

        [Fact]
        public void Timer_RequestsRefreshWhileEnabled()
        {
            _refresher.Start();
            var stopwatch = Stopwatch.StartNew();
            // Pumps window messages until two refreshes arrive or 5 seconds pass. Deinitialize
            // stops the refresher before the assertion.
            while (_refreshes < 2 && stopwatch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
            }
            _refresher.Deinitialize();

            Assert.True(_refreshes >= 2);
        }

        [Fact]
        public void Tick_RefreshesOnceEveryRefreshPeriodOnlyWhileEnabled()
        {
            Tick(9);
            // Nine ticks give three refreshes; with refreshing disabled, nine more give none.
            Assert.Equal(3, _refreshes);

            _configuration.IsRefreshEnabled = false;
            Tick(9);
            Assert.Equal(3, _refreshes);
        }

        [Fact]
        public void Tick_WaitsAWholePeriodAfterThePlayerWindowCloses()
        {
            Tick(2);
            _configuration.IsPlayerOrCorrectionWindowOpen = true;
            Tick(1);
            // The count is 1 after three ticks, with the window opened before the third.
            Assert.Equal(1, _refreshes);

            _configuration.IsPlayerOrCorrectionWindowOpen = false;
            // After the window closes, three ticks bring no refresh and the fourth brings the
            // second.
            Tick(3);
            Assert.Equal(1, _refreshes);
            Tick(1);
            Assert.Equal(2, _refreshes);
        }
    }
}
