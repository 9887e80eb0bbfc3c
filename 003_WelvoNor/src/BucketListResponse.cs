using System.Collections.Generic;
using WelvoNor.Connectors;

namespace WelvoNor
{
    public class BucketListResponse
    {
        public List<BucketInfo> Buckets { get; set; }
    }
}
