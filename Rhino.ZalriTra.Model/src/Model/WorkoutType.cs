/*
 * A workout category with an id, a name and an English name.
 */
namespace Rhino.ZalriTra.Model
{
    public class WorkoutType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string EnglishName { get; set; }
    }
}
