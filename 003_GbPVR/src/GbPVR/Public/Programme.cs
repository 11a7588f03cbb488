/*
 * Holds a programme's title, subtitle and description, read-only after construction;
 * ScheduledRecording carries one, and nothing is checked, so the RSS example's null subtitles come
 * back as null.
 */
namespace GBPVR.Public
{
    public class Programme
    {
        private string title;
        private string subTitle;
        private string description;

        public Programme(string title, string subTitle, string description)
        {
            this.title = title;
            this.subTitle = subTitle;
            this.description = description;
        }

        public string getTitle()
        {
            return title;
        }

        public string getSubTitle()
        {
            return subTitle;
        }

        public string getDescription()
        {
            return description;
        }
    }
}
