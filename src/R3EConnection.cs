/*
 * Attaches to the game's shared memory and copies its head into an R3EShared snapshot. On Windows
 * that memory is a named map; elsewhere it is the file "$R3E" in the temp folder. Connect must run
 * first, because it opens the view that ReadSharedMemory copies from and sets the record file's
 * name. The state properties and RecordData use only the last copied snapshot, so they still
 * answer after Disconnect.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace R3E
{
    // Connection to the game's shared memory, and the recording of its telemetry.
    public class R3EConnection
    {
        MemoryMappedFile mmfShared;
        MemoryMappedViewAccessor mmvaShared;
        R3EShared data;
        string sRecordFile;

        public static bool IsProcessRunning => Process.GetProcessesByName("RRRE64").Length > 0 || Process.GetProcessesByName("RRRE").Length > 0;

        public bool IsConnected => mmvaShared != null;

        public bool IsInMenu => data.GameInMenus == 1;
        public bool IsInPitlane => data.InPitlane == 1;
        /// <summary>
        /// True only when all four flags are zero, so a paused or replaying game counts as neither
        /// in menu, in pitlane nor on track.
        /// </summary>
        public bool IsOnTrack => !IsInMenu && !IsInPitlane && data.GamePaused == 0 && data.GameInReplay == 0;

        public void Connect()
        {
            try
            {
                // Off Windows named maps are not shared between processes, so the game's map is a file
                if (OperatingSystem.IsWindows())
                {
                    mmfShared = MemoryMappedFile.OpenExisting("$R3E");
                }
                else
                {
                    mmfShared = MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), "$R3E"), FileMode.Open);
                }
                mmvaShared = mmfShared.CreateViewAccessor();
                // The name changes with each Connect down to the second, so a reconnect in a later
                // second starts a new file with its own header.
                sRecordFile = "R3E_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
            }
            catch (Exception)
            {
                // Any failure leaves both handles null, so IsConnected reads false.
                Disconnect();
            }
        }

        public void Disconnect()
        {
            mmvaShared?.Dispose();
            mmfShared?.Dispose();
            mmvaShared = null;
            mmfShared = null;
        }

        public bool ReadSharedMemory()
        {
            try
            {
                // Throws, and so returns false, when no view is open or when the view is shorter
                // than the struct.
                mmvaShared.Read(0, out data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RecordData()
        {
            // The header is written only while the file is missing, so each later call appends one
            // line. For example, CarSpeed 50 m/s is written as 180, and EngineRps 700 becomes
            // 700·60/(2π) ≈ 6684.5, rounded to 6685. InvariantCulture keeps the dot in 150.5 on
            // any machine.
            if (!File.Exists(sRecordFile))
            {
                File.WriteAllText(sRecordFile, "Time;Lap;LapDistance;Speed;Rpm;Gear;Throttle;Brake\n");
            }
            // Speed from m/s to km/h, engine from rad/s to rpm
            File.AppendAllText(sRecordFile, string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff};{1};{2};{3};{4};{5};{6};{7}\n",
                DateTime.Now, data.CompletedLaps, data.LapDistance, data.CarSpeed * 3.6f,
                (int)Math.Round(data.EngineRps * 60 / (2 * Math.PI)), data.Gear, data.Throttle, data.Brake));
        }
    }
}
