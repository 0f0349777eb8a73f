// Stand-in web server: the movie database API that MetaData/ArtworkTheMovieDB.cs calls: 3/configuration
// (the image base URL, here this server's images/tmdb/) and 3/search/movie?query= (the movies whose
// title holds the query). Any api_key is accepted; a missing one is refused.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
	class MovieDatabase : Service
	{
		public override string[] Prefixes { get { return new[] { "/3/" }; } }

		public override void Answer(Request r)
		{
			JObject answer;
			if (r["api_key"] == "")
			{
				r.Reply("application/json", "{\"status_code\":7,\"status_message\":\"Invalid API key: You must be granted a valid key.\"}", 401);
				return;
			}
			if (r.Path == "/3/configuration")
			{
				string images = r.BaseUrl + "/images/tmdb/";
				answer = new JObject
				{
					{ "images", new JObject { { "base_url", images }, { "secure_base_url", images }, { "poster_sizes", new JArray("w92", "w342", "original") }, { "backdrop_sizes", new JArray("w300", "w1280", "original") } } },
				};
			}
			else if (r.Path == "/3/search/movie")
			{
				JArray results = new JArray(Guide.Shows.Where(s => s.Kind == "movie" && r["query"] != "" && s.Title.IndexOf(r["query"], StringComparison.OrdinalIgnoreCase) >= 0).Select(s => new JObject
				{
					{ "id", int.Parse(s.Id) },
					{ "title", s.Title },
					{ "original_title", s.Title },
					{ "overview", s.Description },
					{ "poster_path", "/" + s.Id + "-poster.jpg" },
					{ "backdrop_path", "/" + s.Id + "-backdrop.jpg" },
				}));
				answer = new JObject { { "page", 1 }, { "results", results }, { "total_results", results.Count }, { "total_pages", 1 } };
			}
			else
			{
				r.Reply("application/json", "{\"status_code\":34,\"status_message\":\"The resource you requested could not be found.\"}", 404);
				return;
			}
			r.Reply("application/json", answer.ToString(Newtonsoft.Json.Formatting.None));
		}
	}
}
