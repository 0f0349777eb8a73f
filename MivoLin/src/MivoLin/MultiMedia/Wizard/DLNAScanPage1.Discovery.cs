using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using ManagedUPnP;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  public partial class DLNAScanPage1
  {
    private List<ContentDirectory1> contentDirectories = new List<ContentDirectory1>();

    /// <summary>
    /// Follows the media server discovery: keeps each ContentDirectory service found and, once the
    /// search is complete, reads the channels of each and shows the page again with them.
    /// </summary>
    private void dsServices_StatusNotifyAction(object sender, ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.StatusNotifyActionEventArgs a)
    {
      try
      {
        if (a.NotifyAction == AutoEventedDiscoveryServices<Service>.NotifyAction.ServiceAdded)
        {
          Service service = (Service)a.Data;
          if (ContentDirectory1.CompatibleWith(service))
            contentDirectories.Add(new ContentDirectory1(service));
        }
        else if (a.NotifyAction == AutoEventedDiscoveryServices<Service>.NotifyAction.SearchComplete)
        {
          List<Channel> channels = new List<Channel>();
          foreach (ContentDirectory1 contentDirectory in contentDirectories)
          {
            try
            {
              BrowseChannels(contentDirectory, "0", channels);
            }
            catch (Exception ex)
            {
              Logger.Error("Unable to read the channels of a media server: " + ex.ToString());
            }
          }
          BeginInvoke((MethodInvoker)delegate { ShowChannels(channels); });
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex.ToString());
      }
    }

    /// <summary>
    /// Adds the broadcast items of the container, and of the containers below it, as DLNA channels:
    /// the channel number is the SID, the first resource's URL the description, and DTCP protected
    /// content counts as encrypted. Results are read a page at a time until all matches are in.
    /// </summary>
    private static void BrowseChannels(ContentDirectory1 contentDirectory, string objectID, List<Channel> channels)
    {
      uint start = 0, numberReturned, totalMatches, updateID;
      do
      {
        string result;
        contentDirectory.Browse(objectID, ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseDirectChildren, "*", start, 0, "", out result, out numberReturned, out totalMatches, out updateID);
        start += numberReturned;

        XmlDocument didl = new XmlDocument();
        didl.LoadXml(result);
        foreach (XmlElement element in didl.DocumentElement.SelectNodes("*"))
        {
          if (element.LocalName == "container")
          {
            BrowseChannels(contentDirectory, element.GetAttribute("id"), channels);
          }
          else if (Property(element, "class").StartsWith("object.item.videoItem.videoBroadcast"))
          {
            int number;
            int.TryParse(Property(element, "channelNr"), out number);
            XmlElement res = (XmlElement)element.SelectSingleNode("*[local-name()='res']");
            Channel channel = new Channel();
            channel.SourceType = "DLNA";
            channel.PreferredName = Property(element, "title");
            channel.SID = channel.LCN = channel.PreferredNumber = number;
            channel.ServiceType = 1;
            channel.Description = res == null ? "" : res.InnerText.Trim();
            channel.Encrypted = res != null && res.GetAttribute("protocolInfo").ToUpper().Contains("DTCP");
            channels.Add(channel);
          }
        }
      }
      while (numberReturned > 0 && start < totalMatches);
    }

    private static string Property(XmlElement element, string name)
    {
      XmlNode node = element.SelectSingleNode("*[local-name()='" + name + "']");
      return node == null ? "" : node.InnerText.Trim();
    }

    /// <summary>
    /// Lists the channels found, each once, unticking encrypted ones unless they are enabled, and
    /// ends the search.
    /// </summary>
    private void ShowChannels(List<Channel> channels)
    {
      foreach (Channel channel in Channel.GetAllChannels())
      {
        channelHash[channel.SourceType + ":" + channel.SID] = channel;
      }

      foreach (Channel channel in channels)
      {
        string key = channel.SourceType + ":" + channel.SID;
        if (alreadyGotChannel.ContainsKey(key))
          continue;
        alreadyGotChannel[key] = channel;
        allChannels.Add(channel);

        ListViewItem item = new ListViewItem("#" + channel.PreferredNumber + "    " + channel.PreferredName + "    (" + channel.Description + ")");
        item.Tag = channel;
        item.Checked = enableEncrypted || !channel.Encrypted;
        listViewChannels.Items.Add(item);
      }

      timer1.Stop();
      SetupGraceNote();

      WizardForm wizard = (WizardForm)(Parent.Parent);
      labelStatus.Text = contentDirectories.Count == 0 ? "No media server found" : "Scan Complete";
      wizard.SetLowerStatus(allChannels.Count.ToString() + " " + LanguageServices.GetInstance().GetTranslation("channels found"));
      this.Visible = true;
      wizard.SetNormalCursor();
      wizard.EnableNextButton();
      wizard.ShowBackButton();
    }
  }
}
