/*
 * Plain data holder for a workout's editable fields and timestamps, with no logic or change
 * notification.
 */
using System;

namespace Rhino.ZalriTra.ViewModels
{
    public class WorkoutEditModel
    {
        public int Id { get; set; }

        public String Name { get; set; }

        public string ShortDesc { get; set; }

        public String Description { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }

        public string Goals { get; set; }
    }
}
