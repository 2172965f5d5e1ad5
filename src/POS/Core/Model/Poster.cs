/*
 * Poster record holding an id, remote and local image strings, a link, a change time, an order
 * index and a delete flag.
 */
namespace POS.Core.Model
{
    public class Poster
    {
        public long id { get; set; }

        public string remoteImg { get; set; }
        public string img { get; set; }

        public string url { get; set; }

        public long changeTime { get; set; }

        public long orderIndex { get; set; }

        public long is_del { get; set; }
    }
}
