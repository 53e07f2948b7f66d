/*
 * Maps file extensions to MIME type strings through one shared dictionary that ignores case, is
 * seeded with common types and can be extended at run time. Lookups and registrations lock the
 * dictionary, so calls may come from several threads. Some entries hold several types in one
 * comma-separated string.
 */
using System;
using System.Collections.Generic;


namespace CyneZo.Framework.Net
{
    public class MimeTypeMap
    {
        /// <summary>
        /// Keys include the leading dot and compare ignoring case, so ".PDF" finds ".pdf".
        /// </summary>
        private Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Built once through Unique's private-constructor path.
        /// </summary>
        public static MimeTypeMap Instance = Unique.GetInstance<MimeTypeMap>();

        /// <summary>
        /// Seeds the built-in entries. A value with commas lists alternatives and is returned
        /// whole, not split.
        /// </summary>
        private MimeTypeMap()
        {
            map[".au"] = "audio/basic";
            map[".avi"] = "video/msvideo, video/avi, video/x-msvideo";
            map[".bmp"] = "image/bmp";
            map[".bz2"] = "application/x-bzip2";
            map[".css"] = "text/css";
            map[".dtd"] = "application/xml-dtd";
            map[".doc"] = "application/msword";
            map[".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            map[".dotx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
            map[".es"] = "application/ecmascript";
            map[".exe"] = "application/octet-stream";
            map[".gif"] = "image/gif";
            map[".gz"] = "application/x-gzip";
            map[".hqx"] = "application/mac-binhex40";
            map[".html"] = "text/html";
            map[".jar"] = "application/java-archive";
            map[".jpeg"] = "image/jpeg";
            map[".jpg"] = "image/jpeg";
            map[".js"] = "application/x-javascript";
            map[".midi"] = "audio/x-midi";
            map[".mp3"] = "audio/mpeg";
            map[".mpeg"] = "video/mpeg";
            map[".ogg"] = "audio/vorbis, application/ogg";
            map[".pdf"] = "application/pdf";
            map[".pl"] = "application/x-perl";
            map[".png"] = "image/png";
            map[".potx"] = "application/vnd.openxmlformats-officedocument.presentationml.template";
            map[".ppsx"] = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
            map[".ppt"] = "application/vnd.ms-powerpoint";
            map[".pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
            map[".ps"] = "application/postscript";
            map[".qt"] = "video/quicktime";
            map[".ra"] = "audio/x-pn-realaudio, audio/vnd.rn-realaudio";
            map[".ram"] = "audio/x-pn-realaudio, audio/vnd.rn-realaudio";
            map[".rdf"] = "application/rdf, application/rdf+xml";
            map[".rtf"] = "application/rtf";
            map[".sgml"] = "text/sgml";
            map[".sit"] = "application/x-stuffit";
            map[".sldx"] = "application/vnd.openxmlformats-officedocument.presentationml.slide";
            map[".svg"] = "image/svg+xml";
            map[".swf"] = "application/x-shockwave-flash";
            map[".tar.gz"] = "application/x-tar";
            map[".tgz"] = "application/x-tar";
            map[".tiff"] = "image/tiff";
            map[".tsv"] = "text/tab-separated-values";
            map[".txt"] = "text/plain";
            map[".wav"] = "audio/wav, audio/x-wav";
            map[".xlam"] = "application/vnd.ms-excel.addin.macroEnabled.12";
            map[".xls"] = "application/vnd.ms-excel";
            map[".xlsb"] = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";
            map[".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            map[".xltx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.template";
            map[".xml"] = "application/xml";
            map[".zip"] = "application/zip, application/x-compressed-zip";
        }

        /// <summary>
        /// Looks up only the text from the last dot onward: "report.PDF" yields "application/pdf",
        /// and "backup.v2.gz" looks up ".gz" and yields "application/x-gzip". A name with no dot
        /// returns an empty string, while an unknown extension returns null because TryGetValue
        /// resets str.
        /// </summary>
        public string GetMime(string filename)
        {
            int idx = filename.LastIndexOf('.');
            string str = "";
            if (idx >= 0)
                lock (map)
                    map.TryGetValue(filename.Substring(idx), out str);

            return str;
        }

        /// <summary>
        /// Accepts the extension with or without its dot, so "md" and ".md" both become ".md". An
        /// existing key, built-in or registered, is never replaced; the call throws and names the
        /// current type in the message.
        /// </summary>
        public void Register(string ext, string mime)
        {
            string tkey = ext.StartsWith(".") ? ext : '.' + ext;
            lock (map)
            {
                if (!map.ContainsKey(tkey))
                {
                    map[tkey] = mime;
                }
                else
                    throw new Exception(string.Format("Key [{0}] exists already with MimeType [{1}].", tkey, map[tkey]));
            }
        }
    }
}
