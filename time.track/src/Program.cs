using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using Console = System.Console;
using static time.track.utils.Shared;

namespace time.track
{
    /// <summary>
    /// Host for all client instances. Each instance is checked once a minute, on a shared timer,
    /// until autoEvent is signalled.
    /// </summary>
    internal class Program
    {
        private static readonly List<timetrackService> listServices = new List<timetrackService>();

        //Service
        public class Service : ServiceBase
        {
            private Thread _thread;
            private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);

            public Service()
            {
                ServiceName = Program.ServiceName;
            }

            protected override void OnStart(string[] args)
            {
                // Background thread: the process can exit while Start is still blocked in WaitOne.
                _thread = new Thread(() => Start("service mode")) { Name = "ServiceThread", IsBackground = true };
                _thread.SetApartmentState(ApartmentState.STA);

                _thread.Start();
            }

            protected override void OnStop()
            {
                _shutdownEvent.Set();
                // Releases the WaitOne in Start so that the timer is disposed. autoEvent is null
                // if Start has not yet run, and then there is nothing to release.
                autoEvent?.Set();
            }
        }

        //Application start 
        [STAThread]
        private static void Main()
        {
            if (Environment.UserInteractive)
            {
                Start("console mode");
                // Start blocks in WaitOne, so Stop is only reached after something else has
                // signalled autoEvent.
                Stop();
                return;
            }

            using (var service = new Service())
            {
                ServiceBase.Run(service);
            }
        }

        public const string ServiceName = "timetrack_Service";

        //we need this because the thread is destroyed by garbadge collector
        static AutoResetEvent autoEvent;

        //console start
        private static void Start(string startMode)
        {
            autoEvent = new AutoResetEvent(false);

            #region getClientsByInvite
            List<string> colClients;
            if (timetrackService.CheckCloud(out colClients))
            {
                foreach (var client in colClients)
                {
                    Log.Info(client);

                    // An entry has the form "client|flag". Entries without a '|' are skipped.
                    // Convert.ToBoolean throws on a flag that is neither true nor false.
                    string[] c = client.Split('|');
                    if (c.Length > 1)
                    {
                        if (Convert.ToBoolean(c[1]))
                        {
                            Log.Info("Start service for account: " + c[0]);
                            listServices.Add(new timetrackService(c[0]));
                        }
                        else
                        {
                            Log.Info("Account, does not have service on cloud: " + c[0]);
                            // The instance is created but not added to the list, so it is never
                            // checked.
                            new timetrackService(c[0]);
                        }
                    }
                }
            }
            else
            {
                //Service not working on cloud. local mode activated
                listServices.Add(new timetrackService(""));
            }
            #endregion

            #region check many services
            foreach (timetrackService m in listServices)
            {
                // A single instance without a connection string stops startup for every client.
                // Start returns before the timer is created.
                if (m.SqlConnectionString == "" || m.SqlConnectionString == null)
                {
                    Log.Info(String.Format("client {0} does not have database or is invalid! ", m.ClientId));
                    return;
                }
            }
            #endregion

            Log.Info("Starting " + startMode);

            //Wait until the next full minute to start, so logs will be timely based
            int toNextMinute = (60 - DateTime.Now.Second);
            Log.Debug("Sleep for(seconds), to start at 0s: " + toNextMinute.ToString());
            // Sleeps 1–60 s, so the first tick, with due time 0, falls near second 0 of a minute.
            System.Threading.Thread.Sleep(toNextMinute * 1000);
            Timer stateTimer = new Timer(CheckStatus, autoEvent, 0, 60000);

            // Wait for work method to signal.
            autoEvent.WaitOne();
            stateTimer.Dispose();
        }

        //Console stop
        private static void Stop()
        {
            autoEvent.Set();
        }

        public static void CheckStatus(Object stateInfo)
        {
            try
            {
                foreach (timetrackService m in listServices)
                {
                    // Each client has its own catch: if one client's Check throws, the clients
                    // after it are still checked in this tick.
                    try
                    {
                        if (m.UseCloud)
                            Log.Info("check status of client: " + m.ClientId);
                        m.Check();
                    }
                    catch (Exception Ex)
                    {
                        Log.Error("", Ex);
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Error("", Ex);
            }
        }
    }
}
