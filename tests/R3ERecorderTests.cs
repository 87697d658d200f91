/*
 * Tests the recorder through the temp-folder file "$R3E", which Connect opens off Windows. The
 * Read helper writes a struct's bytes there, then connects, copies and disconnects. Each test then
 * queries the snapshot kept in the returned connection. Other tests cover the start-up console
 * messages, a failing connect or read, and the CSV output.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using R3E;
using Xunit;

namespace R3ERecorder.Tests
{
    // One class, so tests that write the shared file don't run at once
    public class R3ERecorderTests
    {
        static string sSharedFile = Path.Combine(Path.GetTempPath(), "$R3E");

        // Writes the game's data into the shared file and reads it through a connection
        static R3EConnection Read(R3EShared shared)
        {
            byte[] bytes = new byte[Marshal.SizeOf<R3EShared>()];
            // The struct's bytes land at their field offsets in an array as long as R3EShared, so
            // ReadSharedMemory finds a whole struct.
            MemoryMarshal.Write(bytes, in shared);
            File.WriteAllBytes(sSharedFile, bytes);
            R3EConnection r3e = new R3EConnection();
            r3e.Connect();
            Assert.True(r3e.ReadSharedMemory());
            r3e.Disconnect();
            return r3e;
        }

        [Fact]
        public void StartLogsNameAndVersionThenWaitsForGame()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // A background thread doesn't keep the test process alive. The loop below polls up to
            // 100 times, 100 ms apart (about 10 s), for the third message.
            new Thread(new Program(new string[0]).MainThread) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && !output.ToString().Contains("R3E process is not running!"); i++)
            {
                Thread.Sleep(100);
            }
            string[] lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Only line endings are compared, so any text before each message is left free.
            Assert.EndsWith("R3ERecorder - 1.0.0.0", lines[0]);
            Assert.EndsWith("Recording is running...", lines[1]);
            Assert.EndsWith("R3E process is not running!", lines[2]);
        }

        [Fact]
        public void ConnectAndReadFailWithoutTheGamesData()
        {
            // With no file, Connect fails and the connection stays closed.
            File.Delete(sSharedFile);
            R3EConnection r3e = new R3EConnection();
            r3e.Connect();
            Assert.False(r3e.IsConnected);

            // A 100-byte file can be mapped, so Connect succeeds, but the view is shorter than the
            // struct and the read fails.
            File.WriteAllBytes(sSharedFile, new byte[100]);
            r3e.Connect();
            Assert.True(r3e.IsConnected);
            Assert.False(r3e.ReadSharedMemory());
            r3e.Disconnect();
            Assert.False(r3e.IsConnected);
        }

        [Fact]
        public void StateIsMenuPitlanePausedOrOnTrack()
        {
            R3EConnection menu = Read(new R3EShared { GameInMenus = 1 });
            Assert.True(menu.IsInMenu);
            R3EConnection pitlane = Read(new R3EShared { InPitlane = 1 });
            Assert.True(pitlane.IsInPitlane);
            R3EConnection paused = Read(new R3EShared { GamePaused = 1 });
            Assert.False(paused.IsInMenu || paused.IsInPitlane || paused.IsOnTrack);
            // An all-zero struct clears every flag, which counts as on track.
            Assert.True(Read(new R3EShared()).IsOnTrack);
        }

        [Fact]
        public void RecordWritesHeaderOnceThenOneLinePerCall()
        {
            R3EConnection r3e = Read(new R3EShared { CompletedLaps = 2, LapDistance = 150.5f, CarSpeed = 50, EngineRps = 700, Gear = 4, Throttle = 0.5f, Brake = 0.25f });
            r3e.RecordData();
            r3e.RecordData();
            // File names carry yyyyMMdd_HHmmss, so the largest name is the newest file.
            string[] lines = File.ReadAllLines(Directory.GetFiles(".", "R3E_*.csv").Max());
            Assert.Equal(3, lines.Length);
            Assert.Equal("Time;Lap;LapDistance;Speed;Rpm;Gear;Throttle;Brake", lines[0]);
            // The time prefix differs on each run, so only the tail of the second data line is
            // checked.
            Assert.EndsWith(";2;150.5;180;6685;4;0.5;0.25", lines[2]);
        }
    }
}
