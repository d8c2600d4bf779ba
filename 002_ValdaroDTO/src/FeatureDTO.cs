/*
 * Pairs a feature ID with its title; both are set once in the constructor and only read
 * afterwards.
 */
namespace Valdaro.DTO
{
    public class FeatureDTO
    {
        private uint id;
        private string title;

        public FeatureDTO(uint id, string title)
        {
            this.id = id;
            this.title = title;
        }

        public uint ID { get { return id; } }
        public string Title { get { return title; } }
    }
}
