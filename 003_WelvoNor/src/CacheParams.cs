using Newtonsoft.Json;

namespace WelvoNor
{
    /// <summary>
    /// Cache settings for one kind of entry; CacheParams holds one instance for files and one for
    /// directories, each starting from the defaults below.
    /// </summary>
    public class CacheFileParams
    {
        public bool Enable { get; set; } = true;

        /// <summary>
        /// Flush the cache when a drive is mounted.
        /// </summary>
        public bool FlushOnConnect { get; set; }

        /// <summary>
        /// A public field rather than a property, but Newtonsoft.Json still serializes public
        /// fields by default.
        /// </summary>
        public bool EnableMaxFileCount = true;
        public int MaxFileCount { get; set; } = 4096;

        /// <summary>
        /// When true validation is enabled with expire time or compare
        /// </summary>
        [JsonIgnore]
        public bool AnyValidationEnabled
        {
            get
            {
                return ValidateMode == ValidationMode.Expiration ||
                       ValidateMode == ValidationMode.Compare;
            }
        }

        /// <summary>
        /// How cached items are validated
        /// </summary>
        public ValidationMode ValidateMode { get; set; }

        /// <summary>
        /// Number of expire time units = seconds, minutes, hours
        /// </summary>
        public int ExpireTime { get; set; } = 2;
        public ExpireTimeUnits ExpireTimeUnit { get; set; } = ExpireTimeUnits.expireMinutes;

        /// <summary>
        /// Calculated expire time in seconds
        /// </summary>
        [JsonIgnore]
        public int ExpireTimeInSeconds
        {
            get
            {
                // Any unit other than hours or minutes counts as seconds. Example: ExpireTime 2
                // with minutes gives 120, with hours 7200.
                if (ExpireTimeUnit == ExpireTimeUnits.expireHours)
                    return ExpireTime * 60 * 60;
                else if (ExpireTimeUnit == ExpireTimeUnits.expireMinutes)
                    return ExpireTime * 60;
                else
                    return ExpireTime;
            }
        }



        /// <summary>
        /// Number of validate throttle interval units = seconds, minutes
        /// </summary>
        public int ValidateThrottleIntervalSeconds { get; set; } = 15;

        /// <summary>
        /// Calculated validate interval in seconds
        /// </summary>
        [JsonIgnore]
        public int ValidateIntervalInSeconds
        {
            get
            {
                // Only minutes is scaled; every other unit, hours included, is read as seconds.
                // Example: 15 with minutes gives 900, 15 with seconds gives 15.
                if (ValidateThrottleIntervalUnit == ExpireTimeUnits.expireMinutes)
                    return ValidateThrottleIntervalSeconds * 60;
                else
                    return ValidateThrottleIntervalSeconds;
            }
        }

        public ExpireTimeUnits ValidateThrottleIntervalUnit { get; set; }

        /// <summary>
        /// When the file validation mode is set to expiration or check sum then this will allow updates to stale files to happen in the background.
        /// </summary>
        public bool UpdateStaleFilesInBackground { get; set; } = true;

        public CacheFileParams()
        {
        }

        /// <summary>
        /// Translate ValidateThrottleIntervalUnit enum to printable string
        /// </summary>
        /// <returns></returns>
        public string GetValidateTimeUnit()
        {
            // Follows the same rule as ValidateIntervalInSeconds, so anything but minutes is
            // labelled Seconds and the label matches the computed value.
            if (ValidateThrottleIntervalUnit == ExpireTimeUnits.expireMinutes)
                return "Minutes";
            else
                return "Seconds";
        }

        /// <summary>
        /// Translate ExpireTimeUnit enum to printable string
        /// </summary>
        /// <returns></returns>
        public string GetExpireTimeUnit()
        {

            if (ExpireTimeUnit == ExpireTimeUnits.expireHours)
                return "Hours";
            else if (ExpireTimeUnit == ExpireTimeUnits.expireMinutes)
                return "Minutes";
            else
                return "Seconds";
        }
    }

    public class CacheParams
    {
        /// <summary>
        /// Public fields created with the object, so JSON without these keys keeps the constructor
        /// defaults instead of null.
        /// </summary>
        public CacheFileParams File = new CacheFileParams();
        public CacheFileParams Directory = new CacheFileParams();

        public int CacheLimitUnit { get; set; }

        public bool CustomizeCacheSettings { get; set; }

        public bool ServerChangeListEnable { get; set; }

        public bool UseDirectoryListToValidate { get; set; }

        public bool EnableCacheSizeLimit { get; set; } = true;

        public int CacheSizeLimitMB { get; set; } = 1024;

        public int ServerChangeListPollIntervalSeconds { get; set; } = 30;

        public long GetCacheLimitInBytes()
        {
            long cacheLimitInBytes;
            // Unit 0 reads CacheSizeLimitMB as megabytes; any other value reads the same number as
            // gigabytes. Example: 1024 with unit 0 is 1024 MB, with unit 1 it is 1024 GB.
            if (CacheLimitUnit == 0)
            {
                cacheLimitInBytes = Utility.ConvertMegaBytesToBytes(this.CacheSizeLimitMB);
            }
            else
            {
                cacheLimitInBytes = Utility.ConvertGigaBytesToBytes(this.CacheSizeLimitMB);
            }

            return cacheLimitInBytes;
        }

    }
}
