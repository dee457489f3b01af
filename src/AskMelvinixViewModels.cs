/*
 * Plain data holders with no behaviour; every property is settable and unchecked, so any of them
 * may be null unless the code filling them sets it.
 */
namespace RalneRa
{
    /// <summary>
    /// One result grid worth keeping for the life of a conversation: a title
    /// and the exact SQL that produced it, along with its result.
    /// </summary>
    public sealed class ResultSet
    {
        public string Title { get; set; }
        public string Sql { get; set; }
        public QueryResult Result { get; set; }
    }

    /// <summary>
    /// The outcome of one Ask Melvinix turn: the response text and whether it
    /// was flagged as a problem.
    /// </summary>
    public sealed class AskMelvinixAnswer
    {
        public string Text { get; set; }
        public bool IsProblem { get; set; }
    }
}
