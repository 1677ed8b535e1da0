/*
 * Holds the artist and title of the current, previous and next song, as GetSongHistory fills them.
 */
namespace PrivaLor
{
    public class SongHistory
    {
        public string CurrentArtist { get; set; }
        public string CurrentTitle { get; set; }
        public string PreviousArtist { get; set; }
        public string PreviousTitle { get; set; }
        public string NextArtist { get; set; }
        public string NextTitle { get; set; }

    }
}
