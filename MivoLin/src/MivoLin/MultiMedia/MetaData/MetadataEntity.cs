/*
 * Carries what is known about one programme or recording. The identifying file, show name and
 * guide event are set at construction; descriptive fields and artwork locations are filled in
 * later by plugins and MetadataManager.
 */
using System;
using MivoLin.Core;


namespace MivoLin.MultiMedia.MetaData
{
    public class MetadataEntity
    {
        public MetadataEntity(string filename, string showname, EPGEvent epgEvent)
        {
            this.filename = filename;
            this.showname = showname;
            this.epgEvent = epgEvent;
        }

        public String filename;
        public String showname;
        public EPGEvent epgEvent;

        public String title;
        public String subtitle;
        public String description;
        public String genre;
        public String year;
        public String rating;

        public bool isEpisodic;

        public String overview;
        public String season;

        public bool hasCatalog;
        public bool hasOveriew;

        /// <summary>
        /// Plugins store remote URLs in these fields; MetadataManager replaces them with local file
        /// paths.
        /// </summary>
        public string logoURL;
        public string fanartURL;
        public string posterURL;

    }
}
