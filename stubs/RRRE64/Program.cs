// Stand-in for the game R3E, not the game (see README): a process named RRRE64 that writes the
// file "$R3E" in the temp folder, then sets the fields named on each line typed, e.g. "Gear=4".
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RRRE64
{
    class Program
    {
        static void Main(string[] args)
        {
            string sPath = Path.Combine(Path.GetTempPath(), "$R3E");
            object shared = new R3E.R3EShared { GameInMenus = 1 };
            using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(sPath, FileMode.Create, null, Marshal.SizeOf<R3E.R3EShared>()))
            using (MemoryMappedViewAccessor view = mmf.CreateViewAccessor())
            {
                string sLine = "";
                while (sLine != null)
                {
                    foreach (string sPair in sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] parts = sPair.Split('=');
                        FieldInfo field = typeof(R3E.R3EShared).GetField(parts[0]);
                        field.SetValue(shared, Convert.ChangeType(parts[1], field.FieldType, CultureInfo.InvariantCulture));
                    }
                    R3E.R3EShared data = (R3E.R3EShared)shared;
                    view.Write(0, ref data);
                    sLine = Console.ReadLine();
                }
            }
            File.Delete(sPath);
        }
    }
}
