using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// The stops of a followed itinerary or tour, each by day and sequence (both from 1), with
    /// whether it was visited.
    /// </summary>
    public class ItineraryLog
    {
        public List<StepVisited> steps { get; set; } = new List<StepVisited>();

        public bool visited(int day_number, int sequence)
        {
            StepVisited step = find(day_number, sequence);
            return step != null && step.status == 1;
        }

        /// <summary>
        /// Stores the step in place of the one at the same day and sequence.
        /// </summary>
        public void updateStep(StepVisited step)
        {
            steps.Remove(find(step.day_number, step.sequence));
            steps.Add(step);
        }

        private StepVisited find(int day_number, int sequence)
        {
            return steps.Find(s => s.day_number == day_number && s.sequence == sequence);
        }
    }

    /// <summary>
    /// A stop of the log: type is "POI" or "EVENT", status 1 visited and 0 not.
    /// </summary>
    public class StepVisited
    {
        public StepVisited(int id, string type, int status, int day_number, int sequence)
        {
            this.id = id;
            this.type = type;
            this.status = status;
            this.day_number = day_number;
            this.sequence = sequence;
        }

        public int id { get; set; }
        public string type { get; set; }
        public int status { get; set; }
        public int day_number { get; set; }
        public int sequence { get; set; }
    }
}
