namespace WelvoNor.Connectors
{
    public class BucketInfo
    {
        public string Name { get; set; }
        public string Region { get; set; }
        public BucketInfo() { }
    }
}
