/*
 * Holds change-tracking state: the user's own source, shared and SharePoint drive sources, and the
 * last poll time. User starts as an empty ChangeSource, and both lists start null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelvoNor.Connectors;

public class FileChangeInfo
{
    public ChangeSource User { get; set; } = new ChangeSource();

    public List<ChangeSource> SharedWithMe { get; set; }

    public List<ChangeSource> SharePointDrives { get; set; }

    public DateTime LastPollTime { get; set; }
}
