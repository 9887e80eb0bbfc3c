namespace Bradeto.Common
{
    /// <summary>
    /// Holds one set of folder settings per platform; GarratroEnvironment binds against
    /// GarratroEnvPoco instead of this class.
    /// </summary>
    internal class GarratroEnvironmentPoco
    {
        public GarratroEnvironmentVars Windows { get; set; }
        public GarratroEnvironmentVars Linux { get; set; }
    }
}
