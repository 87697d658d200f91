using System.Runtime.InteropServices;

namespace R3E
{
    // The head of the game's shared memory "$R3E" (layout 3.5, packed, little-endian):
    // only the fields the recorder reads, each at its byte offset.
    [StructLayout(LayoutKind.Explicit)]
    public struct R3EShared
    {
        [FieldOffset(20)] public int GamePaused;
        [FieldOffset(24)] public int GameInMenus;
        [FieldOffset(28)] public int GameInReplay;
        [FieldOffset(848)] public int InPitlane;
        [FieldOffset(1028)] public int CompletedLaps;
        [FieldOffset(1040)] public float LapDistance;
        [FieldOffset(1392)] public float CarSpeed;
        [FieldOffset(1396)] public float EngineRps;
        [FieldOffset(1408)] public int Gear;
        [FieldOffset(1500)] public float Throttle;
        [FieldOffset(1508)] public float Brake;
    }
}
