/*
 * Looks up series artwork and a synopsis from TheTVDB's XML API. LookupMetadata cleans the
 * programme name and searches for series by that name. It hands the first series whose name
 * matches exactly, ignoring case, to PopulateEntity, which downloads that series' full English
 * record and fills in the overview, poster and fanart on the entity. Image paths in the record are
 * relative, so they are turned into full URLs under the configured root's banners folder.
 * DownloadArtwork later saves a chosen URL to disk.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using MivoLin.Core;
using System.Xml;
using System.Net;


namespace MivoLin.MultiMedia.MetaData
{
    //http://thetvdb.com/wiki/index.php?title=Programmers_API

    class ArtworkTheTVDB : IMetadataPlugin
    {
        private void PopulateEntity(WebClient client, MetadataEntity entity, XmlNode seriesNode)
        {
            // The series id from the search result keys the full-record request, which is fetched
            // with the same client as the search.
            string seriesid = seriesNode.SelectSingleNode("seriesid").InnerText;

            //example:
            //http://thetvdb.com/api/YOUR_THETVDB_API_KEY/series/79681/all/en.xml

            string lookupURL = SystemSettings.GetInstance().GetSetting("/Settings/TheTVDBUrl", "http://thetvdb.com") + "/api/YOUR_THETVDB_API_KEY/series/" + seriesid + "/all/en.xml";

            string lookupData = client.DownloadString(lookupURL);

            XmlDocument xmlDocLookupData = new XmlDocument();
            xmlDocLookupData.LoadXml(lookupData);

            XmlNode overviewNode = xmlDocLookupData.SelectSingleNode("/Data/Series/Overview");
            
            if (overviewNode != null)
            {
                entity.overview = overviewNode.InnerText;
            }

            // The poster is optional: a missing node or empty text leaves posterURL as it was. For
            // example, "posters/123-1.jpg" becomes the root plus "/banners/posters/123-1.jpg".
            if (xmlDocLookupData.SelectSingleNode("/Data/Series/poster") != null)
            {
                string posterLocation = xmlDocLookupData.SelectSingleNode("/Data/Series/poster").InnerText;

                if (posterLocation.Length > 0)
                {
                    entity.posterURL = SystemSettings.GetInstance().GetSetting("/Settings/TheTVDBUrl", "http://thetvdb.com") + "/banners/" + posterLocation;
                }
            }

            // A fanart element is required here: if the record lacks it, the exception reaches
            // LookupMetadata's catch and the lookup returns false.
            string fanartLocation = xmlDocLookupData.SelectSingleNode("/Data/Series/fanart").InnerText;


            if (fanartLocation.Length > 0)
            {
                entity.fanartURL = SystemSettings.GetInstance().GetSetting("/Settings/TheTVDBUrl", "http://thetvdb.com") + "/banners/" + fanartLocation;
            }
        }

        #region IMetadataPlugin Members

        public bool LookupMetadata(MetadataEntity entity)
        {
            try
            {
                string name = entity.epgEvent.name;

                if (name.EndsWith("(R)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                if (name.EndsWith("(T)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                // Because of the else, a digit counter is stripped only when no "(S)" was. So
                // "Show (2) (S)" ends as "Show (2)", while "Show (2)" becomes "Show".
                if (name.EndsWith("(S)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                else if (name.EndsWith(")") && System.Text.RegularExpressions.Regex.IsMatch(name, @"\(\d{1,2}\)$"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }

                // Drops the 8-character "All New " prefix, so "All New Cops" becomes "Cops". The
                // check is case-sensitive.
                if (name.StartsWith("All New "))
                {
                    name = name.Substring(8);
                }


                WebClient wc = new WebClient();
                string searchURL = SystemSettings.GetInstance().GetSetting("/Settings/TheTVDBUrl", "http://thetvdb.com") + "/api/GetSeries.php?seriesname=" + Uri.EscapeDataString(name);
                string xml = wc.DownloadString(searchURL);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml);

                XmlNodeList seriesNodes = xmlDoc.SelectNodes("/Data/Series");

                if (seriesNodes != null)
                {
                    //first pass checking only based on name
                    foreach (XmlNode node in seriesNodes)
                    {
                        // The whole lowercased series name must equal the lowercased cleaned name.
                        // A Series node without a SeriesName element throws and ends the lookup as
                        // false.
                        if (node.SelectSingleNode("SeriesName").InnerText.ToLower() == name.ToLower())
                        {
                            PopulateEntity(wc, entity, node);
                            break; //only check first episode
                        }
                    }
                }

                // True means the search ran, even if no series matched and the entity is
                // unchanged.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error looking up metadata: " + ex.ToString());
            }

            return false;
        }

        public bool DownloadArtwork(string sourceURL, string filename)
        {
            WebClient wc = new WebClient();
            try
            {
                wc.DownloadFile(sourceURL, filename);
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error downloading artwork from " + sourceURL + "\r\n" + ex.ToString());
            }

            return false;
        }

        #endregion
    }
}
