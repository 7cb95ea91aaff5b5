using System.Windows.Forms;

namespace FenleVio.CoreDataTypes
{
    /// <summary>
    /// A label painted double-buffered, so the four-times-a-second status updates do not flicker.
    /// </summary>
    public class DBLabel : Label
    {
        public DBLabel()
        {
            DoubleBuffered = true;
        }
    }

    /// <summary>
    /// A panel painted double-buffered.
    /// </summary>
    public class DBPanel : Panel
    {
        public DBPanel()
        {
            DoubleBuffered = true;
        }
    }

    /// <summary>
    /// One entry of the live-video list (events_lib.js). The argument is the text of a
    /// <c>new clip(...)</c> call without its last quote, for example <c>'1','123','456','2</c>:
    /// exchange id, market id, market event id and provider id in that order. Quotes and spaces
    /// around each value are dropped, so a closing quote may be present or not; a missing value is
    /// empty.
    /// </summary>
    public class BetFairClip
    {
        public readonly string exchangeId;
        public readonly string marketId;
        public readonly string marketEventId;
        public readonly string providerId;

        public BetFairClip(string args)
        {
            string[] values = (args ?? "").Split(',');
            exchangeId = Value(values, 0);
            marketId = Value(values, 1);
            marketEventId = Value(values, 2);
            providerId = Value(values, 3);
        }

        private static string Value(string[] values, int index)
        {
            return index < values.Length ? values[index].Trim().Trim('\'', '"').Trim() : "";
        }
    }
}
