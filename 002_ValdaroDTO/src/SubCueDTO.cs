/*
 * Immutable record of one sub-cue: an int ID, unlike the uint IDs of the other DTOs, its thumbnail
 * path and a hidden flag.
 */
namespace Valdaro.DTO
{
    public class SubCueDTO
    {
        private int id;
        private string thumbPath;
        private bool isHidden;

        public SubCueDTO(int id, string thumbPath, bool isHidden)
        {
            this.id = id;
            this.thumbPath = thumbPath;
            this.isHidden = isHidden;
        }

        public int ID { get { return id; } }
        public string ThumbPath { get { return thumbPath; } }
        public bool IsHidden { get { return isHidden; } }
    }
}
