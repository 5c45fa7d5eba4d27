/*
 * Data class for the feedback reply, filled from JSON fields of the same names.
 */
namespace dradetra.Services.DTOs.Feedback
{
    public class FeedbackDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string content { get; set; }
    }
}
