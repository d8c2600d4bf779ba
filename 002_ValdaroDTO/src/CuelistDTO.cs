/*
 * Carries a cue list's ID and name, both fixed at construction and exposed through read-only
 * properties.
 */
namespace Valdaro.DTO
{
    public class CuelistDTO
    {
        private uint id;
        private string name;

        public CuelistDTO(uint id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public uint ID { get { return this.id; } }
        public string Name { get { return this.name; } }
    }
}
