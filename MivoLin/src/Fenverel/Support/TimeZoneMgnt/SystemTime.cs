/*
 * Sequential layout keeps the eight 16-bit fields in declaration order, matching the Win32
 * SYSTEMTIME structure for marshalling.
 */
using System.Runtime.InteropServices;

namespace Fenverel.Support.TimeZoneMgnt
{
  // SYSTEMTIME struct
  [StructLayout(LayoutKind.Sequential)]
  internal struct SystemTime
  {
    public ushort Year;
    public ushort Month;
    public ushort DayOfWeek;
    public ushort Day;
    public ushort Hour;
    public ushort Minute;
    public ushort Second;
    public ushort Milliseconds;
  }
}
