/*
 * Looks up movie artwork for a programme by searching TheMovieDB's JSON API with the cleaned
 * programme name, then writes poster and backdrop image URLs into the entity it is given.
 * LookupMetadata first calls CheckConfiguration, which fetches and caches the image base URL that
 * every artwork URL is built on, so that call has to come before any URL is assembled.
 * DownloadArtwork is used afterwards to save a chosen URL to a local file.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using MivoLin.Core;
using System.Net;
using Newtonsoft.Json.Linq;


namespace MivoLin.MultiMedia.MetaData
{
    class ArtworkTheMovieDB : IMetadataPlugin
    {
        private string apiKey = "YOUR_THEMOVIEDB_API_KEY";
        /// <summary>
        /// Image root read from the service's configuration. It stays null until a configuration
        /// download succeeds, so each lookup retries the download until then.
        /// </summary>
        private string baseURL;

        #region IMetadataPlugin Members


        public bool LookupMetadata(MetadataEntity entity)
        {
            try
            {
                CheckConfiguration();
                string name = entity.epgEvent.name;

                // Broadcast suffixes are stripped one after another in this order, so stacked tags
                // fall away too: "Film (S) (R)" loses "(R)" and then "(S)", leaving "Film".
                // TrimEnd with an empty array trims whitespace.
                if (name.EndsWith("(R)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                if (name.EndsWith("(S)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                if (name.EndsWith("(T)"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }
                // Also strips a one- or two-digit counter such as "Film (12)". A three-digit one
                // such as "(123)" is left, because the regex rejects it.
                if (name.EndsWith(")") && System.Text.RegularExpressions.Regex.IsMatch(name, @"\(\d{1,2}\)$"))
                {
                    name = name.Substring(0, name.LastIndexOf("(")).TrimEnd(new char[] { });
                }

                WebClient wc = new WebClient();
                // The API root comes from the TheMovieDBUrl setting, with a built-in default. The
                // name is escaped so that spaces and ampersands survive in the query string.
                string searchURL = SystemSettings.GetInstance().GetSetting("/Settings/TheMovieDBUrl", "http://api.themoviedb.org/3") + "/search/movie?api_key=" + apiKey + "&query=" + Uri.EscapeDataString(name);
                string json = wc.DownloadString(searchURL);

                JObject searchResult = JObject.Parse(json);

                // If the response has no results array, the null cast makes the foreach throw and
                // the catch returns false. An empty array returns true with nothing set.
                foreach (JObject searchNode in (JArray)searchResult["results"])
                {
                    string title = (string)searchNode["original_title"]; ;
                    int id = (int)searchNode["id"]; ;

                    string poster_path = (string)searchNode["poster_path"];
                    if (poster_path != null && poster_path.Length > 0)
                    {
                        // w342 and w1280 are size segments placed between the base URL and the
                        // image path. An empty or missing path leaves the field as it was.
                        entity.posterURL = baseURL + @"/w342/" + poster_path + "?api_key=" + apiKey;
                    }

                    string backdrop_path = (string)searchNode["backdrop_path"];
                    if (backdrop_path != null && backdrop_path.Length > 0)
                    {
                        entity.fanartURL = baseURL + @"/w1280/" + backdrop_path + "?api_key=" + apiKey;
                    }

                    break; //we only check the first entry
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("Unexpected error downloading metadata options for: " + entity.epgEvent.name);
            }


            return false;
        }

        /// <summary>
        /// Saves one image URL to the given path. Any failure is logged with the full exception and
        /// reported as false instead of being thrown.
        /// </summary>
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

        private void CheckConfiguration()
        {
            if (baseURL == null)
            {
                try
                {
                    WebClient wc = new WebClient();
                    string configurationURL = SystemSettings.GetInstance().GetSetting("/Settings/TheMovieDBUrl", "http://api.themoviedb.org/3") + "/configuration?api_key=" + apiKey;
                    string json = wc.DownloadString(configurationURL);

                    JObject configuration = JObject.Parse(json);

                    JObject imagesNode = (JObject)configuration["images"];
                    baseURL = (string)imagesNode["base_url"];
                    Logger.Debug("Downloaded TheMovieDB configuration");


                }
                catch (Exception ex)
                {
                    Logger.Debug("Unexpected error TheMovieDB downloading configuration");
                }
            }

        }

    }
}
