/*
 * Holds a current count and a total for progress reporting.
 */
namespace Publisher.Models
{
    public class ProgressInfoCompactMedia
    {
        public int Total { get; set; }
        public int Current { get; set; }

        public ProgressInfoCompactMedia()
        {
        }
    }
}
