namespace DalleVel
{
    public static class SRUrl
    {
        /// <summary>
        /// True when both name the same resource. Scheme and host are compared without case and a
        /// default port is ignored; paths are compared after unescaping and without a trailing '/'.
        /// A bare path (as a server may give in a listing) matches on the path alone, so
        /// "/dav/a b/" matches "http://Host/dav/a%20b".
        /// </summary>
        public static bool UrlsMatch(string url1, string url2)
        {
            string path1 = SplitUrl(url1, out string site1);
            string path2 = SplitUrl(url2, out string site2);

            if (site1.Length > 0 && site2.Length > 0 && site1 != site2)
                return false;

            return path1 == path2;
        }

        /// <summary>
        /// Returns the unescaped path without a trailing '/', and in site the lower-case
        /// scheme://host[:port] of an absolute http(s) URL ("" for a bare path).
        /// </summary>
        private static string SplitUrl(string url, out string site)
        {
            site = string.Empty;
            string path = url ?? string.Empty;

            if (Uri.TryCreate(path, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                site = uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant();
                path = uri.AbsolutePath;
            }
            else
            {
                int query = path.IndexOfAny(new[] { '?', '#' });
                if (query >= 0)
                    path = path.Substring(0, query);
            }

            return Uri.UnescapeDataString(path).TrimEnd('/');
        }
    }
}
