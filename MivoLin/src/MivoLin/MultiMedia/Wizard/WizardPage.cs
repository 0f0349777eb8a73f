using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MivoLin.MultiMedia.Wizard
{
  public partial class WizardPage : UserControl
  {
    #region Variables
    protected LanguageServices languageServices;
    protected MivoLin.Core.Board board;
    #endregion

    #region Constructors
    /// <summary>
    /// Create a new Wizard page
    /// </summary>
    public WizardPage()
    {
      if (languageServices == null)
        languageServices = LanguageServices.GetInstance();
      RecursivelyTranslate(this);
    }

    /// <summary>
    /// Create a new Wizard page for a given tv card
    /// </summary>
    public WizardPage(MivoLin.Core.Board board)
    {
      if (languageServices == null)
        languageServices = LanguageServices.GetInstance();
      this.board = board;
      // Only controls that already exist are translated. A base constructor runs before the
      // derived page's constructor body, so controls a derived page adds later are not covered by
      // this call.
      RecursivelyTranslate(this);
      InitializeComponent();
    }
    #endregion

    #region Localization
    /// <summary>
    /// Types must match exactly, so subclasses of Label, Button and the others are skipped. Only
    /// GroupBox and TabPage are descended into, so children of any other container keep their text.
    /// </summary>
    protected void RecursivelyTranslate(Control control)
    {
      for (int i = 0; i < control.Controls.Count; i++)
      {
        if (control.Controls.Count > 0)
        {
          if (control.Controls[i].GetType() == typeof(Label))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
          }
          else if (control.Controls[i].GetType() == typeof(GroupBox))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
            RecursivelyTranslate(control.Controls[i]);
          }
          else if (control.Controls[i].GetType() == typeof(TabPage))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
            RecursivelyTranslate(control.Controls[i]);
          }
          else if (control.Controls[i].GetType() == typeof(Button))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
          }
          else if (control.Controls[i].GetType() == typeof(RadioButton))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
          }
          else if (control.Controls[i].GetType() == typeof(CheckBox))
          {
            control.Controls[i].Text = languageServices.GetTranslation(control.Controls[i].Text);
          }
          else if (control.Controls[i].GetType() == typeof(ListView))
          {
            // For a ListView only the column headers are translated, not its items.
            ListView lv = (ListView)control.Controls[i];
            foreach (ColumnHeader h in lv.Columns)
            {
              h.Text = languageServices.GetTranslation(h.Text);
            }
          }
        }
      }
    }
    #endregion

    #region Channel Set Sorting
    /// <summary>
    /// Sort the channels in the suite by their preferred channel number
    /// </summary>
    /// <returns>the sorted suite</returns>
    protected MivoLin.Core.ChannelSuite SortSuite(MivoLin.Core.ChannelSuite suite)
    {
      //first sort them by logical lcn
      SortedDictionary<Tuple<int, int>, List<MivoLin.Core.Channel>> channelsByNumber = new SortedDictionary<Tuple<int, int>, List<MivoLin.Core.Channel>>();
      foreach (MivoLin.Core.Channel c in suite.Channels)
      {
        // The key is the major then the minor number, so 7.100 sorts before 8.0. Channels with
        // equal numbers share a key and keep the order they had in the suite.
        Tuple<int, int> key = Tuple.Create(c.PreferredNumber, c.PreferredMinor);
        if (!channelsByNumber.ContainsKey(key))
          channelsByNumber[key] = new List<MivoLin.Core.Channel>();
        channelsByNumber[key].Add(c);
      }
      // The suite passed in is changed in place; returning it is only for convenience.
      suite.Channels = new List<MivoLin.Core.Channel>();
      // SortedDictionary lists its keys in ascending order, which gives the channel order.
      foreach (Tuple<int, int> key in channelsByNumber.Keys)
      {
        suite.Channels.AddRange(channelsByNumber[key]);
      }

      return suite;
    }
    #endregion


    #region Virtuals
    /// <summary>
    /// Stop and dispose the scanner. Free all resources
    /// </summary>
    public virtual void StopScan()
    {
    }

    /// <summary>
    /// Validates if page was properly completed
    /// </summary>
    /// <returns>true = finished, false = not yet done</returns>
    public virtual bool Validate()
    {
      // The default treats the page as complete; override it to block the Next step.
      return true;
    }

    /// <summary>
    /// Start page specific validation
    /// </summary>
    public virtual void StartValidate()
    {

    }

    /// <summary>
    /// Returns true if no page specific validation is needed.
    /// </summary>
    public virtual bool ValidateDone()
    {
      return true;
    }

    /// <summary>
    /// The user pressed the "next" button. This means, the actual page should make its changes
    /// permanent. For example, store timezone or country code settings
    /// </summary>
    public virtual void NextPage()
    {
    }

    /// <summary>
    /// This function is called for every page the user used in the wizard.
    /// The page is responsible for storing its current settings into the database.
    /// </summary>
    public virtual void LeavePage()
    {

    }

    /// <summary>
    /// Is additional time needed for page specific validation -> the scan page will be visible. Override as needed.
    /// </summary>
    public virtual bool NeedsAsyncValidate()
    {
      // By default pages finish validation immediately and the scan page is not shown.
      return false;
    }
    /// <summary>
    /// Return the derived page name
    /// </summary>
    /// <returns>the page name</returns>
    public virtual string GetPageName()
    {
      return "Device Setup Wizard";
    }
    #endregion
  }
}
