using System;
using System.Collections.Generic;

namespace WinTVPublic.Internal
{
	/// <summary>
	/// Picture controls mapped onto the live TV controller. Only the four names in the list are
	/// accepted; any other string is ignored on set and reads as 50.
	/// </summary>
	public class ProcAmpImpl : IProcAmpControl
	{
		#region Variables

    List<string> controls = new List<string>();
		MivoLin.MultiMedia.LiveTVController controller;

		#endregion

    public ProcAmpImpl(MivoLin.MultiMedia.LiveTVController controller)
    {
			this.controller = controller;
      controls.Add("Brightness");
      controls.Add("Contrast");
      controls.Add("Hue");
      controls.Add("Saturation");
    }

		#region IProcAmpControl Members

    /// <summary> 
    /// returns a list of the available video control
    /// for the current video decoder
    /// 
    /// Possible strings:
    ///   - "Brightness"
    ///   - "Contrast"
    ///   - "Hue"
    ///   - "Saturation"
    /// </summary>
    public string[] GetAvailableControls()
    {
      return controls.ToArray();
    }

    /// <summary> 
    /// Gets the current setting of a control.
    /// </summary>
    /// <param name="control">A string containing the setting to read.</param>
    /// <returns>A integer containing the current setting as a percentage.</returns>
    public int GetControlValue(string control)
    {
      // Returns 50 when there is no controller or the name is unknown, so callers get a mid-scale
      // value instead of an error.
      if (controller != null && controls.Contains(control))
      {
        switch (control)
        {
          case "Brightness":
            return controller.GetProcAmpBrightness();
          case "Contrast":
            return controller.GetProcAmpContrast();
          case "Hue":
            return controller.GetProcAmpHue();
          case "Saturation":
            return controller.GetProcAmpSaturation();
        }
      }
      return 50;
    }

    /// <summary> 
    /// Sets the specified control to its default value.
    /// </summary>
    /// <param name="control">A string containing the setting to read.</param>
    public void SetControlDefaultValue(string control)
    {
      // Passing -1 to the setter is how the default value is requested here.
      if (controller != null && controls.Contains(control))
      {
        switch (control)
        {
          case "Brightness":
            controller.SetProcAmpBrightness(-1);
            break;
          case "Contrast":
            controller.SetProcAmpContrast(-1);
            break;
          case "Saturation":
            controller.SetProcAmpSaturation(-1);
            break;
          case "Hue":
            controller.SetProcAmpHue(-1);
            break;
        }
      }
    }

    /// <summary> 
    /// Sets a control to a certain value.
    /// </summary>
    /// <param name="control">A string containing the setting to change.</param>
    /// <param name="percent">A integer containing the percentage to set.</param>
    public void SetControlValue(string control, int percent)
    {
      // Unknown control names and a missing controller are silently ignored; percent is passed
      // through without range checks.
      if (controller != null && controls.Contains(control))
      {
        switch (control)
        {
          case "Brightness":
            controller.SetProcAmpBrightness(percent);
            break;
          case "Contrast":
            controller.SetProcAmpContrast(percent);
            break;
          case "Saturation":
            controller.SetProcAmpSaturation(percent);
            break;
          case "Hue":
            controller.SetProcAmpHue(percent);
            break;
        }
      }
    }

		#endregion

  }
}
