// Stand-in for the platform's client SDK and its server: the maker's SDK cannot be had, so this
// small replacement keeps the platform's data in a folder on this machine (see PlatformSocketHandler).
// These are the messages the queries answer with, as plain classes.
using Google.Protobuf;
using System.Collections.Generic;

namespace Sense.Client.Proto
{
    /// <summary>
    /// Answer of every platform query. Datas is never null.
    /// </summary>
    public class Response<T>
    {
        public bool IsSuccess { get; set; }

        public string ErrorMsg { get; set; } = "";

        public List<T> Datas { get; set; } = new List<T>();
    }

    /// <summary>
    /// One line of config/&lt;objValue&gt;[/&lt;key&gt;].csv.
    /// </summary>
    public class ConfigurationBuf
    {
        public string ParamName { get; set; }

        public string ParamValue { get; set; }
    }

    /// <summary>
    /// One line of materials.csv.
    /// </summary>
    public class MaterialTypeBuf
    {
        public string MaterialId { get; set; }

        public string MaterialName { get; set; }
    }

    /// <summary>
    /// One line of materials/&lt;MaterialId&gt;/params.csv.
    /// </summary>
    public class MaterialParamBuf
    {
        public string ParamName { get; set; }

        public string ParamValue { get; set; }
    }

    /// <summary>
    /// The content of one blob file.
    /// </summary>
    public class BlobConfigBuf
    {
        public ByteString Content { get; set; } = ByteString.Empty;
    }

    /// <summary>
    /// The NG template a material uses (materials/&lt;MaterialId&gt;/ngtemplate.txt).
    /// </summary>
    public class NgTemplateBuf
    {
        public string TemplateId { get; set; }
    }

    /// <summary>
    /// One line of ngtemplates/&lt;TemplateId&gt;.csv.
    /// </summary>
    public class NgTemplateItemBuf
    {
        public int ItemNo { get; set; }

        public string ItemName { get; set; }

        public string ItemDisplayColor { get; set; }
    }
}
