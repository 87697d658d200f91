/*
 * Polls a racing-game connection on a background thread: once the game process is running it
 * connects, reads shared memory each pass and records data only while the player is on track. The
 * constructor creates the connection, run starts the polling thread, and then the calling thread
 * stays in an empty endless loop. Each pass sleeps for MainInterval, which drops to 200 ms on
 * track and returns to 2000 ms in every other state. Log suppresses a message identical to the one
 * printed just before it.
 */
using System;
using System.Threading;

namespace R3ERecorder
{
    class Program
    {
        static void Main(string[] args)
        {
            Program program = new Program(args);
            program.run();
        }

        R3E.R3EConnection r3e;

        /// <summary>
        /// Milliseconds passed to Thread.Sleep; MainInterval is reassigned on every pass and sets
        /// the wait before the next one.
        /// </summary>
        int NormalModeInterval = 2000;
        int TrackModeInterval = 200;
        int MainInterval = 2000;
        bool bMainThreadRunning = false;

        /// <summary>
        /// bWasConnected carries connection state across passes, so Disconnect is called only once
        /// after the game process disappears.
        /// </summary>
        bool bIsConnected = false, bWasConnected = false;

        ThreadStart tsMainThread;
        Thread tMainThread;


        public Program(string[] args)
        {
            r3e = new R3E.R3EConnection();
        }


        public void run()
        {
            tsMainThread = MainThread;
            tMainThread = new Thread(tsMainThread);
            tMainThread.Start();
            while (true)
            {
            }
        }


        /// <summary>
        /// Last message printed by Log, used to skip consecutive repeats.
        /// </summary>
        string sLastString = "";

        public void MainThread()
        {
            bMainThreadRunning = true;

            Log("R3ERecorder - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Log("Recording is running...");

            try
            {
                while (bMainThreadRunning)
                {
                    try
                    {
                        // Sleeping at the top of the loop means every continue below still waits
                        // before polling again.
                        Thread.Sleep(MainInterval);

                        // R3E running?
                        if (R3E.R3EConnection.IsProcessRunning == false)
                        {
                            Log("R3E process is not running!");
                            MainInterval = NormalModeInterval;
                            if (bWasConnected == true)
                            {
                                r3e.Disconnect();
                                bWasConnected = false;
                            }
                            continue;
                        }
                        bIsConnected = r3e.IsConnected;

                        if (bIsConnected != bWasConnected)
                        {
                            bWasConnected = bIsConnected;
                        }

                        // Established Connection to R3E?
                        if (!bIsConnected)
                        {
                            // Connect is attempted only when not already connected; the result is
                            // checked again below because it may fail.
                            r3e.Connect();
                        }
                        if (r3e.IsConnected == false)
                        {
                            Log("No connection to R3E");
                            MainInterval = NormalModeInterval;
                            continue;
                        }

                        // Read Shared Memory / Update Game Data
                        if (r3e.ReadSharedMemory() == false)
                        {
                            Log("ERROR: Could not read shared memory");
                            MainInterval = NormalModeInterval;
                            continue;
                        }

                        // Player on track?
                        if (r3e.IsInMenu == true)
                        {
                            Log("Game in menu");
                            MainInterval = NormalModeInterval;
                        }
                        else if (r3e.IsInPitlane == true)
                        {
                            Log("In pitlane");
                            MainInterval = NormalModeInterval;
                        }
                        else if (r3e.IsOnTrack == true)
                        {
                            Log("On track, recording data");
                            MainInterval = TrackModeInterval;
                            r3e.RecordData();
                        }
                        else
                        {
                            MainInterval = NormalModeInterval;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Rethrown so an abort escapes to the outer handler instead of being
                        // logged and retried like other exceptions.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is logged and the loop keeps polling.
                        Log("ERROR: " + ex.Message);
                    }

                }
            }
            catch
            {

            }

            // Nothing else shown sets this flag to false, so the loop ends only when an exception
            // escapes the inner handlers.
            bMainThreadRunning = false;
        }

        private void Log(string message)
        {
            // Example: while the game sits in the menu, "Game in menu" is printed once, not every
            // 2 seconds, until a different message is logged.
            if (message != sLastString)
            {
                sLastString = message;
                Console.WriteLine($"{DateTime.Now.ToLongTimeString()}:  {message}");
            }
        }
    }
}
