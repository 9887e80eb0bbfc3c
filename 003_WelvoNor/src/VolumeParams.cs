using WelvoNor.CacheSystem;

namespace WelvoNor
{

    /// <summary>
    /// Volume sets Logger in its constructor and ConnectorManager, SiteParams and UserParams in
    /// Mount.
    /// </summary>
    public class VolumeParams
    {
        /// <summary>
        /// Get or set the <see cref="SiteParams"/> to use when connecting.
        /// Use by active file systems. Do not modify after calling Volume.Mount()
        /// </summary>
        public SiteParams SiteParams { get; set; }

        public UserParams UserParams { get; set; }

        /// <summary>
        /// Get or set the <see cref="CacheParams"/>
        /// </summary>
        public CacheParams CacheParams { get; set; }

        public CacheManager CacheManager { get; set; }

        public Logger Logger { get; set; }

        public ConnectorManager ConnectorManager { get;set; }

        public VolumeParams() { }
    }
}
