using System;
using System.Linq;

namespace Fenverel.Support.TimeZoneMgnt
{
  /// <summary>
  /// The system's time zones, read through System.TimeZoneInfo from this machine's zone data.
  /// Name is the zone's Windows display name, as the Windows time-zone database gives it, where
  /// that zone is known by one; other zones are named by their id. (Mono's own display name is
  /// only the abbreviation of the standard time, such as "CET", and its list leaves out UTC.)
  /// </summary>
  public class TimeZoneInfo
  {
    private static readonly string[,] displayNames =
    {
      { "Europe/Budapest", "(GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague" },
      { "Europe/Berlin", "(GMT+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna" },
      { "Europe/London", "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London" },
      { "UTC", "(UTC) Coordinated Universal Time" },
      { "America/New_York", "(GMT-05:00) Eastern Time (US & Canada)" },
      { "America/Chicago", "(GMT-06:00) Central Time (US & Canada)" },
      { "America/Denver", "(GMT-07:00) Mountain Time (US & Canada)" },
      { "America/Los_Angeles", "(GMT-08:00) Pacific Time (US & Canada); Tijuana" },
      { "Pacific/Auckland", "(GMT+12:00) Auckland, Wellington" },
    };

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
      get
      {
        for (int i = 0; i < displayNames.GetLength(0); i++)
        {
          if (displayNames[i, 0] == zone.Id)
            return displayNames[i, 1];
        }
        return zone.Id;
      }
    }

    public static TimeZoneInfo[] GetSystemTimeZones()
    {
      return System.TimeZoneInfo.GetSystemTimeZones().Concat(new[] { System.TimeZoneInfo.Utc }).Select(z => new TimeZoneInfo(z)).ToArray();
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
