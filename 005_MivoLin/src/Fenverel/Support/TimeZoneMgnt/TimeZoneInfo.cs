using System;
using System.Linq;

namespace Fenverel.Support.TimeZoneMgnt
{
  /// <summary>
  /// The system's time zones, read through System.TimeZoneInfo. Name is the zone's display name.
  /// </summary>
  public class TimeZoneInfo
  {
    private readonly System.TimeZoneInfo zone;

    private TimeZoneInfo(System.TimeZoneInfo zone)
    {
      this.zone = zone;
    }

    public static TimeZoneInfo CurrentTimeZone
    {
      get { return new TimeZoneInfo(System.TimeZoneInfo.Local); }
    }

    public string Name
    {
      get { return zone.DisplayName; }
    }

    public static TimeZoneInfo[] GetSystemTimeZones()
    {
      return System.TimeZoneInfo.GetSystemTimeZones().Select(z => new TimeZoneInfo(z)).ToArray();
    }

    public static DateTime ToLocalTime(TimeZoneInfo zone, DateTime utc)
    {
      return System.TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Unspecified), zone.zone);
    }

    public static DateTime Convert(TimeZoneInfo source, TimeZoneInfo destination, DateTime time)
    {
      return System.TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), source.zone, destination.zone);
    }
  }
}
