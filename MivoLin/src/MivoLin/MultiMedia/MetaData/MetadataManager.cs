/*
 * Resolves poster, fanart and logo images for a programme, keeping a per-show XML catalog and
 * image files in the Artwork folder under the data directory. A lookup first reads that catalog.
 * If no poster results and downloading is enabled, all plugins are queried in parallel. For each
 * image kind, the first plugin in list order that offers one has it downloaded to a fixed per-show
 * filename. The catalog is written at once and rewritten in the background after the downloads.
 * All these paths derive from GetSafeFilename of the event name, so cache reads and downloads use
 * the same files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using MivoLin.Core;
using System.IO;
using System.Xml;
using System.Threading.Tasks;

namespace MivoLin.MultiMedia.MetaData
{
    public class MetadataManager
    {
        /// <summary>
        /// Created eagerly with the class, so GetInstance always returns the same instance and the
        /// plugins are built once.
        /// </summary>
        private static MetadataManager singleton = new MetadataManager();
        /// <summary>
        /// List order is priority: for each image kind, the earliest plugin that found a URL
        /// supplies it, so ArtworkTheTVDB wins over ArtworkTheMovieDB.
        /// </summary>
        private List<IMetadataPlugin> metadataPlugins = new List<IMetadataPlugin>();

        private MetadataManager()
        {
            metadataPlugins.Add(new ArtworkTheTVDB());
            metadataPlugins.Add(new ArtworkTheMovieDB());
        }

        public static MetadataManager GetInstance()
        {
            return singleton;
        }

        /// <summary>
        /// Disk-only variant: it reads the catalog and local images and never queries the plugins.
        /// A null event returns null.
        /// </summary>
        public MetadataEntity GetCachedMetadataEntity(EPGEvent epgEvent)
        {
            if (epgEvent == null)
            {
                return null;
            }
            return GetCachedMetadataEntity(null, epgEvent.name, epgEvent);
        }

        /// <summary>
        /// Can block for up to about 20 seconds, in two waits of 10 seconds each: one while the
        /// plugins search and one while the poster downloads.
        /// </summary>
        public MetadataEntity GetMetadataEntity(EPGEvent epgEvent)
        {
            if (epgEvent == null)
            {
                return null;
            }
            return GetMetadataEntity(null, epgEvent.name, epgEvent);
        }

        /// <summary>
        /// Fills returnEntity's artwork from the show's catalog and returns the catalog's Episode
        /// elements as raw XML strings, so they can be written back unchanged. Paths are built by
        /// plain concatenation, so the data directory must end with a separator. For example, the
        /// event "News" uses Artwork\News-catalog.xml.
        /// </summary>
        private List<string> LoadEntityFromCatalog(MetadataEntity returnEntity)
        {
            string name = returnEntity.epgEvent.name;
            string dataDirectory = SystemSettings.GetInstance().GetDataDirectory();

            string localSafeName = GetSafeFilename(name);

            string catalogFilename = dataDirectory + @"Artwork\" + localSafeName + "-catalog.xml";
            List<string> extraEpisodeInfo = new List<string>();

            // With no catalog and downloading off (the setting exactly "false", which is the
            // default), a catalog is built from images already on disk. A value that is neither
            // "false" nor "true" skips both this step and downloading.
            if ((!File.Exists(catalogFilename)) && (SystemSettings.GetInstance().GetSetting(@"/Settings/DownloadMetadata", "false") == "false"))
            {
                string posterFilename = dataDirectory + @"Artwork\" + localSafeName + ".jpg";
                string fanartFilename = dataDirectory + @"Artwork\" + localSafeName + ".fanart.jpg";
                string logoFilename = dataDirectory + @"Artwork\" + localSafeName + ".logo.jpg";

                // A separate entity gathers what is found, so returnEntity itself is filled only
                // when the written catalog is read back below.
                MetadataEntity newEntity = new MetadataEntity(returnEntity.filename, returnEntity.showname, returnEntity.epgEvent);

                if (File.Exists(posterFilename))
                {
                    newEntity.posterURL = posterFilename;
                }

                if (File.Exists(fanartFilename))
                {
                    newEntity.fanartURL = fanartFilename;
                }

                if (File.Exists(logoFilename))
                {
                    newEntity.logoURL = logoFilename;
                }

                // Only a recording file can supply a folder image. The first of folder.jpg,
                // folder.png and default.jpg that exists in its directory is used.
                if (newEntity.posterURL == null && returnEntity.filename != null)
                {
                    //look for poster in folder.jpeg
                    try
                    {
                        string directoryName = Path.GetDirectoryName(returnEntity.filename);
                        // Adds a trailing separator so the image name is appended as a file inside
                        // that directory rather than joined to the directory name.
                        if (!directoryName.EndsWith(@"\"))
                        {
                            directoryName = directoryName + @"\";
                        }

                        string testFilename = directoryName + @"folder.jpg";

                        if (File.Exists(testFilename))
                        {
                            newEntity.posterURL = testFilename;
                        }
                        if (newEntity.posterURL == null)
                        {
                            testFilename = directoryName + @"folder.png";

                            if (File.Exists(testFilename))
                            {
                                newEntity.posterURL = testFilename;
                            }
                        }
                        if (newEntity.posterURL == null)
                        {
                            testFilename = directoryName + @"default.jpg";

                            if (File.Exists(testFilename))
                            {
                                newEntity.posterURL = testFilename;
                            }
                        }
                    }
                    catch (Exception ex) 
                    { 
                    
                    }
                }

                // The catalog is written even when nothing was found. Its existence stops this
                // disk scan on later calls, so images added afterwards are picked up only once the
                // catalog file is removed.
                WriteCatalog(catalogFilename, newEntity, new List<string>());

                
            }

            // Each path in the catalog is kept only if the file still exists, so deleted images
            // come back as null. A parse error is logged, and any fields set before it are kept.
            if (File.Exists(catalogFilename))
            {
                try
                {
                    XmlDocument xmlDocCatalog = new XmlDocument();
                    xmlDocCatalog.Load(catalogFilename);
                    Logger.Debug("catalog says: \n" + xmlDocCatalog.InnerXml);

                    if (xmlDocCatalog.SelectSingleNode(@"/Catalog/Poster") != null)
                    {
                        returnEntity.posterURL = xmlDocCatalog.SelectSingleNode(@"/Catalog/Poster").InnerText;
                        if (!File.Exists(returnEntity.posterURL))
                        {
                            returnEntity.posterURL = null;
                        }
                    }
                    if (xmlDocCatalog.SelectSingleNode(@"/Catalog/FanArt") != null)
                    {
                        returnEntity.fanartURL = xmlDocCatalog.SelectSingleNode(@"/Catalog/FanArt").InnerText;
                        if (!File.Exists(returnEntity.fanartURL))
                        {
                            returnEntity.fanartURL = null;
                        }
                    }
                    if (xmlDocCatalog.SelectSingleNode(@"/Catalog/Logo") != null)
                    {
                        returnEntity.logoURL = xmlDocCatalog.SelectSingleNode(@"/Catalog/Logo").InnerText;
                        if (!File.Exists(returnEntity.logoURL))
                        {
                            returnEntity.logoURL = null;
                        }
                    }

                    // Episode elements are kept verbatim so that WriteCatalog can copy them back.
                    foreach (XmlNode episode in xmlDocCatalog.SelectNodes(@"/Catalog/Episode"))
                    {
                        extraEpisodeInfo.Add(episode.OuterXml);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error loading from catalog: " + ex.ToString());
                }
            }
            else
            {
                Logger.Debug("cached catalog does not exist");
            }
            return extraEpisodeInfo;
        }

        /// <summary>
        /// Without a guide event, one is made whose name is the file name without extension; for
        /// example, "C:\Rec\News.ts" gives "News". The public overloads always pass a non-null
        /// event.
        /// </summary>
        private MetadataEntity GetCachedMetadataEntity(string filename, string showName, EPGEvent epgEvent)
        {
            if (epgEvent == null)
            {
                epgEvent = new EPGEvent();
                epgEvent.name = Path.GetFileNameWithoutExtension(filename);
            }

            MetadataEntity returnEntity = new MetadataEntity(filename, showName, epgEvent);

            List<string> extraEpisodeInfo = LoadEntityFromCatalog(returnEntity);

            return returnEntity;
        }

        /// <summary>
        /// Returns straight after the catalog if it gave a poster, even when fanart or logo are
        /// absent. Downloading happens only when the poster is missing.
        /// </summary>
        private MetadataEntity GetMetadataEntity(string filename, string showName, EPGEvent epgEvent)
        {
            if (epgEvent == null)
            {
                epgEvent = new EPGEvent();
                epgEvent.name = Path.GetFileNameWithoutExtension(filename);
            }

            MetadataEntity returnEntity = new MetadataEntity(filename, showName, epgEvent);

            List<string> extraEpisodeInfo = LoadEntityFromCatalog(returnEntity);

            if (returnEntity.posterURL != null)
            {
                return returnEntity;
            }

            DateTime startTime = DateTime.Now;


            if (SystemSettings.GetInstance().GetSetting(@"/Settings/DownloadMetadata", "false") == @"true")
            {
                List<IMetadataPlugin> plugins = this.metadataPlugins;

                List<Task> metadataTasks = new List<Task>();

                Dictionary<IMetadataPlugin, MetadataEntity> results = new Dictionary<IMetadataPlugin, MetadataEntity>();


                foreach (IMetadataPlugin plugin in plugins)
                {
                    // Each plugin gets its own entity, stored in the dictionary before its task
                    // starts. Plugins therefore never write to the same object, and the dictionary
                    // is not changed while the tasks run.
                    MetadataEntity entity = new MetadataEntity(filename, showName, epgEvent);
                    results[plugin] = entity;
                    metadataTasks.Add(Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            if (!plugin.LookupMetadata(entity))
                            {
                                // A failed lookup clears its URLs so that half-filled results are
                                // not chosen below.
                                entity.posterURL = entity.fanartURL = entity.logoURL = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug("Unexpected error downloading metadata: " + ex.ToString());
                        }
                    }));
                }

                // Waits at most 10 seconds in total. A plugin still running at that point is
                // judged by whatever its entity holds at that moment.
                Task.WaitAll(metadataTasks.ToArray(), 10000);

                //now go pick our best options
                List<Task> artworkTasks = new List<Task>();
                List<Task> allTasks = new List<Task>();

                string dataDirectory = SystemSettings.GetInstance().GetDataDirectory();

                string name = epgEvent.name;
                string localSafeName = GetSafeFilename(name); 

                bool downloadAndCache = true;

                if (downloadAndCache)
                {
                    // These fixed per-show names are shared by every plugin, so whichever source
                    // wins, the file lands where the catalog bootstrap looks for it.
                    string posterFilename = dataDirectory + @"Artwork\" + localSafeName + ".jpg";
                    string fanartFilename = dataDirectory + @"Artwork\" + localSafeName + ".fanart.jpg";
                    string logoFilename = dataDirectory + @"Artwork\" + localSafeName + ".logo.jpg";

                    // Picks the first plugin in list order that has a poster URL, then stops. If
                    // the file already exists, it is reused without downloading.
                    foreach (IMetadataPlugin plugin in plugins)
                    {
                        if (results[plugin].posterURL != null)
                        {
                            if (!File.Exists(posterFilename))
                            {
                                Task t = Task.Factory.StartNew(() =>
                                {
                                    if (plugin.DownloadArtwork(results[plugin].posterURL, posterFilename))
                                    {
                                        returnEntity.posterURL = posterFilename;
                                        Logger.Debug("Got poster");
                                    }
                                });
                                allTasks.Add(t);
                                // Only the poster task joins artworkTasks, so the caller waits for
                                // the poster but not for the fanart or logo.
                                artworkTasks.Add(t);
                            }
                            else
                            {
                                returnEntity.posterURL = posterFilename;
                            }

                            break;
                        }

                        
                    }

                    foreach (IMetadataPlugin plugin in plugins)
                    {
                        if (results[plugin].fanartURL != null)
                        {
                            if (!File.Exists(fanartFilename))
                            {
                                Task t = Task.Factory.StartNew(() =>
                                {
                                    if (plugin.DownloadArtwork(results[plugin].fanartURL, fanartFilename))
                                    {
                                        returnEntity.fanartURL = fanartFilename;
                                        Logger.Debug("Got fanart");
                                    }
                                });
                                allTasks.Add(t);
                            }
                            else
                            {
                                returnEntity.fanartURL = fanartFilename;
                            }
                            break;
                        }
                    }

                    foreach (IMetadataPlugin plugin in plugins)
                    {
                        if (results[plugin].logoURL != null)
                        {
                            if (!File.Exists(logoFilename))
                            {
                                Task t = Task.Factory.StartNew(() =>
                                {
                                    if (plugin.DownloadArtwork(results[plugin].logoURL, logoFilename))
                                    {
                                        returnEntity.logoURL = logoFilename;
                                        Logger.Debug("Got logo");
                                    }
                                });
                                allTasks.Add(t);
                            }
                            else
                            {
                                returnEntity.logoURL = logoFilename;
                            }
                            break;
                        }
                    }

                }


                // Second wait, of up to 10 seconds. After it, returnEntity holds the local poster
                // path only if that download finished and succeeded.
                Task.WaitAll(artworkTasks.ToArray(), 10000);

                string catalogFilename = dataDirectory + @"Artwork\" + localSafeName + "-catalog.xml";
                // A catalog is written now only if none exists, recording whichever local images
                // already exist.
                if (!File.Exists(catalogFilename))
                {
                    WriteCatalog(catalogFilename, returnEntity, extraEpisodeInfo);
                }

                //now go back patch up the catalog in the background
                Task.Factory.StartNew(() =>
                {
                    // Fanart and logo downloads may finish after this method returns and then set
                    // fields on the returned entity. This background wait of up to 20 seconds lets
                    // the rewrite below overwrite the catalog with the final paths.
                    Task.WaitAll(allTasks.ToArray(), 20000);

                    WriteCatalog(catalogFilename, returnEntity, extraEpisodeInfo);

                });
            }

            // The duration covers the lookups and the poster wait, not the background rewrite; the
            // early return above skips this log.
            DateTime endTime = DateTime.Now;
            TimeSpan duration = new TimeSpan(endTime.Ticks - startTime.Ticks);
            Logger.Debug("Downloading metadata and artwork took + " + duration.TotalMilliseconds + "ms");

            return returnEntity;
        }

        /// <summary>
        /// Replaces each character that is invalid in file names with an underscore; on Windows,
        /// "CSI: Miami" becomes "CSI_ Miami". Consecutive invalid characters each become their own
        /// underscore.
        /// </summary>
        public string GetSafeFilename(string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Builds the catalog by string concatenation and overwrites any existing file. It writes
        /// Version 1, then Poster, Logo and FanArt only for paths that exist on disk, with XML
        /// special characters escaped. Each stored Episode element is written unescaped because it
        /// is already XML. The element names must match those that LoadEntityFromCatalog reads.
        /// </summary>
        private void WriteCatalog(string catalogFilename, MetadataEntity returnEntity, List<string> extraEpisodeInfo)
        {
            string xmlContent = "";
            xmlContent += "<Catalog>\n";
            xmlContent += "  <Version>1</Version>\n";

            if (returnEntity.posterURL != null && File.Exists(returnEntity.posterURL))
            {
                xmlContent += "  <Poster>" + System.Security.SecurityElement.Escape(returnEntity.posterURL) + "</Poster>\n";
            }
            if (returnEntity.logoURL != null && File.Exists(returnEntity.logoURL))
            {
                xmlContent += "  <Logo>" + System.Security.SecurityElement.Escape(returnEntity.logoURL) + "</Logo>\n";
            }
            if (returnEntity.fanartURL != null && File.Exists(returnEntity.fanartURL))
            {
                xmlContent += "  <FanArt>" + System.Security.SecurityElement.Escape(returnEntity.fanartURL) + "</FanArt>\n";
            }


            foreach (string episode in extraEpisodeInfo)
            {
                xmlContent += "  " + episode + "\n";
            }

            xmlContent += "</Catalog>\n";
            File.WriteAllText(catalogFilename, xmlContent);


        }





    }
}
