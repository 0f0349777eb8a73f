/*
 * Lays out bias values and two SystemTime transition dates in sequence, packed to 2 bytes for
 * native marshalling.
 */
using System.Runtime.InteropServices;

namespace Fenverel.Support.TimeZoneMgnt
{
  // TIME_ZONE_INFORMATION struct 
  [StructLayout(LayoutKind.Sequential, Pack = 2)]
  internal struct TZI
  {
    public int Bias;
    public int StandardBias;
    public int DaylightBias;
    public SystemTime StandardDate;
    public SystemTime DaylightDate;
  }

}
