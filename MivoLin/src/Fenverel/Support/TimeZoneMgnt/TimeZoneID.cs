/*
 * Values match Win32 GetTimeZoneInformation results, with Invalid stored as -1.
 */
using Microsoft.Win32;

namespace Fenverel.Support.TimeZoneMgnt
{
  internal enum TimeZoneID
  {
    Unknown = 0,
    Standard = 1,
    Daylight = 2,
    Invalid = -1
  }
}
