using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code"), Serializable]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ProgramRecord
{
    private string program_idField;

    private string run_timeField;

    private string titleField;

    private string episode_titleField;

    private string episode_idField;

    private string is_episodicField;

    private string descriptionField;

    private string genreField;

    private string show_typeField;

    private string mpaa_ratingField;

    private string star_ratingField;

    private string languageField;

    private string[] actorsField;

    private string directorField;

    public string program_id
    {
        get
        {
            return this.program_idField;
        }
        set
        {
            this.program_idField = value;
        }
    }

    public string run_time
    {
        get
        {
            return this.run_timeField;
        }
        set
        {
            this.run_timeField = value;
        }
    }

    public string title
    {
        get
        {
            return this.titleField;
        }
        set
        {
            this.titleField = value;
        }
    }

    public string episode_title
    {
        get
        {
            return this.episode_titleField;
        }
        set
        {
            this.episode_titleField = value;
        }
    }

    public string episode_id
    {
        get
        {
            return this.episode_idField;
        }
        set
        {
            this.episode_idField = value;
        }
    }

    public string is_episodic
    {
        get
        {
            return this.is_episodicField;
        }
        set
        {
            this.is_episodicField = value;
        }
    }

    public string description
    {
        get
        {
            return this.descriptionField;
        }
        set
        {
            this.descriptionField = value;
        }
    }

    public string genre
    {
        get
        {
            return this.genreField;
        }
        set
        {
            this.genreField = value;
        }
    }

    public string show_type
    {
        get
        {
            return this.show_typeField;
        }
        set
        {
            this.show_typeField = value;
        }
    }

    public string mpaa_rating
    {
        get
        {
            return this.mpaa_ratingField;
        }
        set
        {
            this.mpaa_ratingField = value;
        }
    }

    public string star_rating
    {
        get
        {
            return this.star_ratingField;
        }
        set
        {
            this.star_ratingField = value;
        }
    }

    public string language
    {
        get
        {
            return this.languageField;
        }
        set
        {
            this.languageField = value;
        }
    }

    [XmlArrayItem("actor", IsNullable = false)]
    public string[] Actors
    {
        get
        {
            return this.actorsField;
        }
        set
        {
            this.actorsField = value;
        }
    }

    public string director
    {
        get
        {
            return this.directorField;
        }
        set
        {
            this.directorField = value;
        }
    }
}
