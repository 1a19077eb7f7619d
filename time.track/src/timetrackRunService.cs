using System;
using System.ServiceProcess;
using System.Threading;

namespace time.track
{
    /// <summary>
    /// Service host that drives a single timetrackService through a timer callback. The static
    /// default instance is used until SetTimeTrackService replaces it.
    /// </summary>
    internal class timetrackRunService : ServiceBase
    {
        protected ManualResetEvent m_shutdownEvent;
        AutoResetEvent autoEvent;
        System.Threading.Timer stateTimer;

        static timetrackService _timetrackService = new timetrackService("");

        public timetrackRunService()
        {
        }

        /// <summary>
        /// Call this before OnStart, because OnStop and the timer both signal autoEvent.
        /// </summary>
        public void SetTimeTrackService(timetrackService pTimetrackService, AutoResetEvent pAutoEvent)
        {
            _timetrackService = pTimetrackService;
            autoEvent = pAutoEvent;
        }

        protected override void OnStart(string[] args)
        {
            _timetrackService.SendToLog("ServiceMain(): OnStart ");
            TimerCallback cbDelegate = new TimerCallback(CheckStatus);
            // The timer is held in a field, so it stays reachable after OnStart returns until
            // OnStop disposes it. Its first tick is after 1 s, then every 60 s.
            stateTimer = new System.Threading.Timer(cbDelegate, autoEvent, 1000, 60000);
            m_shutdownEvent = new ManualResetEvent(false);
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            _timetrackService.SendToLog("ServiceMain(): OnStop ");
            m_shutdownEvent.Set();
            stateTimer.Dispose();
            autoEvent.Set();
            base.OnStop();
        }

        protected void ServiceMain()
        {
            _timetrackService.SendToLog("ServiceMain(): ");

            //Wait until the next full minute to start, so logs will be timely based
            int toNextMinute = (60 - DateTime.Now.Second);
            _timetrackService.SendToLog("Sleep for(seconds): " + toNextMinute.ToString());
            System.Threading.Thread.Sleep(toNextMinute * 1000);

            TimerCallback cbDelegate = new TimerCallback(CheckStatus);
            System.Threading.Timer stateTimer = new System.Threading.Timer(cbDelegate, autoEvent, 1000, 60000);

            // Wait for work method to signal.
            autoEvent.WaitOne();
            stateTimer.Dispose();
        }

        public static void CheckStatus(Object stateInfo)
        {
            try
            {
                // Exceptions are logged so that one failed check does not end the timer.
                _timetrackService.Check();
            }
            catch (Exception Ex)
            {
                time.track.utils.Shared.Log.Error("", Ex);
            }
        }

    }
}
