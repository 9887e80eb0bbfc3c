/*
 * Plain settable data holder pairing a file URL with extra text and an integer Expiraion.
 */
using System;

namespace WebDrive.API
{
    public class MetaInfo
    {
        public String FileUrl { get; set; }
        public String ExtraInfo { get; set; }

        public int Expiraion { get; set; }
    }
}
