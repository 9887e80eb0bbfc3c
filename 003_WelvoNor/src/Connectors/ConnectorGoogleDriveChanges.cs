/*
 * Classes that Newtonsoft.Json fills from one page of a Google Drive changes response, with
 * lowercase property names that mirror the JSON fields; FromJson is the single entry point, and
 * each change item may carry a nested file record.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelvoNor.Connectors
{
    public class GoogleDriveChangeItemFile
    {
        public string name { get; set; }
        public string modifiedTime { get; set; }
        public string originalFilename { get; set; }
        public List<string> parents { get; set; }
    }


    public class GoogleDriveChangeItem
    {
        public string fileId { get; set; }
        public bool removed { get; set; }
        public GoogleDriveChangeItemFile file { get; set; }
    }


    public class GoogleDriveChanges
    {
        public string newStartPageToken { get; set; }
        /// <summary>
        /// Paging continues while this is non-null; newStartPageToken becomes the stored change
        /// token once paging ends.
        /// </summary>
        public string nextPageToken { get; set; }
        public List<GoogleDriveChangeItem> changes { get; set; }

        public static GoogleDriveChanges FromJson(string json)
        {
            return JsonConvert.DeserializeObject<GoogleDriveChanges>(json);
        }
    }

}
