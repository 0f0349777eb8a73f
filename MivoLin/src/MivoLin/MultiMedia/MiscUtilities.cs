/*
 * Reports whether particular video renderer filters are present by delegating to
 * NativeMMS.UtilityHelper. The VMR9 and EVR checks catch any error, log it and answer false.
 * IsFilterInstalled and IsFilterInstalled2 let exceptions from the helper reach the caller.
 */
using System;
using System.Collections.Concurrent;
using MivoLin.Core;


namespace MivoLin.MultiMedia
{
    public class MiscUtilities
    {
        public static bool IsVMR9Possible()
        {
            bool returnValue = false;
            try
            {
                returnValue = IsFilterInstalled("Video Mixing Renderer 9");
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error checking if VMR9 is possible: " + ex.ToString());
            }

            return returnValue;
        }

        public static bool IsEVRPossible()
        {
            bool returnValue = false;
            try
            {
                returnValue = IsFilterInstalled("Enhanced Video Renderer");
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error checking if EVR is possible: " + ex.ToString());
            }


            return returnValue;
        }

        public static bool IsFilterInstalled(string filterName)
        {
            return NativeMMS.UtilityHelper.IsFilterPresent(filterName);
        }

        /// <summary>
        /// Returns the helper's string result as it is, unlike the bool returned by
        /// IsFilterInstalled.
        /// </summary>
        public static string IsFilterInstalled2(string filterName)
        {
            return NativeMMS.UtilityHelper.IsFilterPresent2(filterName);
        }

    }
}
