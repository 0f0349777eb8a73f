/*
 * Imports kernel32 functions to load a DLL, find an exported function by name, free the DLL, and
 * read the tick count.
 */
using System;
using System.Runtime.InteropServices;

namespace MivoLin.MultiMedia
{
  internal static class NativeMethods
  {
    [DllImport("kernel32.dll")]
    public static extern IntPtr LoadLibrary(string dllToLoad);

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

    [DllImport("kernel32.dll")]
    public static extern bool FreeLibrary(IntPtr hModule);

    /// <summary>
    /// Gives milliseconds since system start; because it is a uint, it wraps after about 49.7 days.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Auto, ExactSpelling = true)]
    internal static extern uint GetTickCount();
  }
}
