/*
 * Extends Workout with text fields for type, state and public status, plus a ShowPublic flag.
 */
using Rhino.ZalriTra.Model;

namespace Rhino.ZalriTra.Models
{
    public class WorkoutModel : Workout
    {
        public string TypeName { get; set; }
        public string StateStr { get; set; }
        public bool ShowPublic { get; set; }
        public string IsPublicStr { get; set; }
    }
}
