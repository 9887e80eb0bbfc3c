/*
 * Packs the location of an item into one id string and unpacks it again. The location is made up
 * of subsite name, subsite id, drive and file id. BuildId writes non-empty fields as key=value
 * pairs joined by '|', and ParseId reads them back by splitting on '|' and the first '='.
 */
using ZalneTec;
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Policy;
using System.Text.Json;

namespace WelvoNor.Connectors
{
    public class OneDriveServerId
    {
        public string Drive { get; set; }
        public string SubSiteName { get; set; }

        public string SubSiteId { get; set; }

        public string ServerFileId { get; set; }

        /// <summary>
        /// With a null id nothing is parsed, so every property stays null rather than empty.
        /// </summary>
        public OneDriveServerId(string id = null, bool forFolder = false)
        {
            if (id != null)
            {
                ParseId(id, forFolder);
            }
        }

        /// <summary>
        /// Appends "param=value", adding a '|' separator only when the id already has content;
        /// empty or null values are left out entirely.
        /// </summary>
        private void AddParam(ref string id, string param, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var add = $"{(string.IsNullOrEmpty(id) ? string.Empty : "|")}{param}={value}";
                id += add;
            }
        }

        /// <summary>
        /// Field order is fixed; for example, subsite name "Team", drive "d1" and file id "f9" give
        /// "subsitename=Team|drive=d1|fileid=f9".
        /// </summary>
        public string BuildId()
        {
            var id = string.Empty;
            AddParam(ref id, "subsitename", SubSiteName);
            AddParam(ref id, "subsiteid", SubSiteId);
            AddParam(ref id, "drive", Drive);
            AddParam(ref id, "fileid", ServerFileId);
            return id;
        }

        /// <summary>
        /// Resets all four fields first, so keys absent from the id end up empty. A string with
        /// neither '|' nor '=' is taken whole as the file id.
        /// </summary>
        public void ParseId(string id, bool forFolder)
        {
            Drive = string.Empty;
            SubSiteName = string.Empty;
            SubSiteId = string.Empty;
            ServerFileId = string.Empty;
            if (id != null && (id.Contains('|') || id.Contains('=')))
            {
                var parms = id.Split('|').ToList();
                foreach (var parm in parms)
                {
                    // Splitting at the first '=' keeps any later '=' inside the value; segments
                    // without '=' and unknown keys are skipped.
                    var equalPos = parm.IndexOf('=');
                    if (equalPos != -1)
                    {
                        var param = parm.Substring(0, equalPos);
                        var value = parm.Substring(equalPos + 1);
                        if (param == "subsitename")
                            SubSiteName = value;
                        else if (param == "subsiteid")
                            SubSiteId = value;
                        else if (param == "drive")
                            Drive = value;
                        else if (param == "fileid")
                            ServerFileId = value;
                    }
                }
            }
            else ServerFileId = id;

            // OneDrive needs a File Id to query a folder
            if (string.IsNullOrEmpty(ServerFileId) & forFolder)
                ServerFileId = "root";
        }
    }

}
