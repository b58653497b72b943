/*
 * Holds scraped movie or episode details as trimmed strings and renders them as a plain-text
 * report. Most setters call Trim on the incoming value, so assigning null throws. Season and
 * episode numbers are kept as ints parsed from text, with -1 meaning unset. They read back as
 * two-digit strings, or "" when not positive. ToString(bool) first checks a subset of fields to
 * decide whether there is anything to show. It then lists short fields one per line, followed by
 * longer fields as indented blocks.
 */
using System;

namespace WizUtilities.WizWebHelper
{
  ///
  /// This class holds the returned movie IMDB information
  ///
  public class MovieInfo
  {
    #region instance properties
    /// <summary>
    /// DetailURL and ThumbnailURL are stored exactly as given, without trimming, unlike the other
    /// text fields.
    /// </summary>
    private string detailURL = "";
    private string thumbnailURL = "";
    private string title = "";
    private string episode = "";
    private string rating = "";
    private string director = "";
    private string writers = "";
    private string releaseDate = "";
    /// <summary>
    /// Exposed through the Genres property and printed under "Genre".
    /// </summary>
    private string genre = "";
    private string soundTrack = "";
    private string cast = "";
    private string tagLine = "";
    private string plotOutline = "";
    private string mpaa = "";
    private string runTime = "";
    private string country = "";
    private string language = "";
    private string trivia = "";
    private string goofs = "";
    private string company = "";
    private string awards = "";
    private string certification = "";
    private string movieConnections = "";
    /// <summary>
    /// -1 marks "not set"; the getters treat any value of 0 or less as unset, so 0 also reads as
    /// "".
    /// </summary>
    private int seasonNumber = -1;
    private int episodeNumber = -1;

  #endregion

    #region ctor/dtor
    public MovieInfo()
    {
      
    }

    #endregion
    #region interface methods
    public override string ToString()
    {
      // Omits empty fields; ToString(true) prints every field label even when its value is empty.
      return this.ToString(false);
    }

    public string ToString(bool debugPrint)
    {
      string result = "";
      // Title, Episode, Writers, Company, Certification, Awards, MovieConnections and the season
      // and episode numbers are not part of this check. A record with only a title and season
      // therefore reports "No IMDB Info Available.", even when debugPrint is true.
      if (Rating + Director + ReleaseDate + MPAA + RunTime + Country + Language + Genres +
          PlotOutline + TagLine + Cast + Trivia + Goofs == "")
      {
        result = "No IMDB Info Available.";
      }
      else
      {
        // Each header line appears when its value is non-empty, or always under debugPrint.
        // SeasonNumber and EpisodeNumber compare their formatted strings, so unset numbers drop
        // out.
        if (Title != "" || debugPrint) result += "Title      : " + Title + Environment.NewLine;
        if (Episode != "" || debugPrint) result += "Episode    : " + Episode + Environment.NewLine;
        if (SeasonNumber != "" || debugPrint) result += "SeasonNo   : " + SeasonNumber + Environment.NewLine;
        if (EpisodeNumber != "" || debugPrint) result += "EpisodeNo  : " + EpisodeNumber + Environment.NewLine;
        if (Rating != "" || debugPrint) result += "Rating     : " + Rating + Environment.NewLine;
        if (Director != "" || debugPrint) result += "Director   : " + Director + Environment.NewLine;
        if (Writers != "" || debugPrint) result += "Writer(s)  : " + Writers + Environment.NewLine;
        if (ReleaseDate != "" || debugPrint) result += "Released   : " + ReleaseDate + Environment.NewLine;
        if (RunTime != "" || debugPrint) result += "Run Time   : " + RunTime + Environment.NewLine;
        if (Country != "" || debugPrint) result += "Country    : " + Country + Environment.NewLine;
        if (company != "" || debugPrint) result += "Company    : " + Company + Environment.NewLine;
        if (Language != "" || debugPrint) result += "Language   : " + Language + Environment.NewLine;
        if (genre != "" || debugPrint) result += "Genre      : " + genre + Environment.NewLine;
        if (movieConnections != "" || debugPrint) result += "References : " + movieConnections + Environment.NewLine;
        // A blank line separates the header lines from the indented blocks, but only when at least
        // one header line was written.
        if (result != "") result += Environment.NewLine;
        if (PlotOutline != "" || debugPrint) result += "Plot Outline-" + Environment.NewLine + "  " + PlotOutline + Environment.NewLine + Environment.NewLine;
        if (MPAA != "" || debugPrint) result += "MPAA Rating-" + Environment.NewLine + "  " + MPAA + Environment.NewLine +
          Environment.NewLine;
        if (TagLine != "" || debugPrint) result += "Tag Line-" + Environment.NewLine + "  " + TagLine + Environment.NewLine + Environment.NewLine;
        if (cast != "" || debugPrint) result += "Cast-" + Environment.NewLine + "  " + cast + Environment.NewLine + Environment.NewLine;
        if (Trivia != "" || debugPrint) result += "Trivia-" + Environment.NewLine + "  " + Trivia + Environment.NewLine + Environment.NewLine;
        if (Goofs != "" || debugPrint) result += "Goofs-" + Environment.NewLine + "  " + Goofs + Environment.NewLine + Environment.NewLine;
        if (Certification != "" || debugPrint) result += "Certification-" + Environment.NewLine + "  " + Certification + Environment.NewLine + Environment.NewLine;
        // The Awards block ends with a single newline, whereas the earlier blocks end with a blank
        // line.
        if (awards != "" || debugPrint) result += "Awards-" + Environment.NewLine + "  " + Awards + Environment.NewLine;
      }
      return result;
    }
    #endregion

    #region properties
    /// 
    /// URL to details for this video
    /// 
    public string DetailURL
    {
      get { return detailURL; }
      set { detailURL = value; }
    }
	
    /// 
    /// URL to thumbnail poster for this video
    /// 
    public string ThumbnailURL
    {
      get { return thumbnailURL; }
      set { thumbnailURL = value; }
    }

    public string Awards
    {
      get { return awards;}
      set { awards = value.Trim(); }
    }
    
    public string Title
    {
      get { return title;}
      set { title = value.Trim(); }
    }
	
    public string Episode
    {
      get { return episode;}
      set { episode = value.Trim(); }
    }
    
    public string SeasonNumber
    {
      get 
      {
        if (seasonNumber > 0)
          return seasonNumber.ToString("00");
        else
          return "";
      }
      set 
      {
        // Example: " 3 " parses to 3 and reads back as "03", while 123 reads back as "123". Input
        // such as "abc", "" or null fails inside the try, since Trim on null also throws here, and
        // stores -1. Unlike the text setters, null is therefore tolerated.
        try 
        {
          seasonNumber = Convert.ToInt32(value.Trim());
        }
        catch
        {
          seasonNumber = -1;
        }
      
      }
    }

    public string EpisodeNumber
    {
      get
      {
        if (episodeNumber > 0)
          return episodeNumber.ToString("00");
        else
          return "";
      }
      set
      {
        // Same parsing as SeasonNumber: "7" reads back as "07", and unparsable or null input
        // stores -1, which reads back as "".
        try
        {
          episodeNumber = Convert.ToInt32(value.Trim());
        }
        catch
        {
          episodeNumber = -1;
        }

      }
    }
    
    public string Rating
    {
      get { return rating;}
      set { rating = value.Trim(); }
    }

    public string Director
    {
      get { return director;}
      set { director = value.Trim(); }
    }

    public string Writers
    {
      get { return writers;}
      set { writers = value.Trim(); }
    }
	
    public string ReleaseDate
    {
      get { return releaseDate;}
      set { releaseDate = value.Trim(); }
    }
	
    public string Cast
    {
      get { return cast;}
      set { cast = value.Trim(); }
    }
	
    public string Genres
    {
      get { return genre;}
      set { genre = value.Trim(); }
    }
	
    public string SoundTrack
    {
      get { return soundTrack;}
      set { soundTrack = value.Trim(); }
    }
    
    public string TagLine
    {
      get { return tagLine;}
      set { tagLine = value.Trim(); }
    }
    
    public string PlotOutline
    {
      get { return plotOutline;}
      set { plotOutline = value.Trim(); }
    }

    public string MPAA
    {
      get { return mpaa;}
      set { mpaa = value.Trim(); }
    }
    
    public string RunTime
    {
      get { return runTime;}
      set { runTime = value.Trim(); }
    }

    public string Country
    {
      get { return country;}
      set { country = value.Trim(); }
    }

    public string Company
    {
      get { return company; }
      set { company = value.Trim(); }
    }
	
    public string Language
    {
      get { return language;}
      set { language = value.Trim(); }
    }

    public string Trivia
    {
      get { return trivia;}
      set { trivia = value.Trim(); }
    }

    public string Goofs
    {
      get { return goofs;}
      set { goofs = value.Trim(); }
    }
	
    public string Certification
    {
      get { return certification;}
      set { certification = value.Trim(); }
    }

    public string MovieConnections
    {
      get { return movieConnections;}
      set { movieConnections = value.Trim(); }
    }

    #endregion
  }

}
