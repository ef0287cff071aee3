/*
 * Holds one search keyword, lower-cased and trimmed, together with a relevance weight, and scores
 * partial input against it by prefix. An exact match adds a small bonus on top of the weight. The
 * relevance constants step by ten from 0 to 50.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    public class ToolboxKeyword
    {
        public const int NoRelevance = 0;
        public const int VeryLowRelevance = 10;
        public const int LowRelevance = 20;
        public const int NormalRelevance = 30;
        public const int HighRelevance = 40;
        public const int VeryHighRelevance = 50;

        public const int ExactMatchBonus = 5;

        public ToolboxKeyword(string keyword, int relevance)
        {
            // Because the keyword is stored lower-cased and trimmed, partial keywords must already
            // be lower-case to match; a null keyword throws here.
            Keyword = keyword.ToLower().Trim();
            Relevance = relevance;
        }

        public string Keyword { get; private set; }

        public int Relevance { get; private set; }

        public bool IsGarbage()
        {
            return string.IsNullOrWhiteSpace(Keyword);
        }

        /// <summary>
        /// Returns the appropriate score for this keyword if the partialKeyword is a match, otherwise returns 0.
        /// </summary>
        /// <param name="partialKeyword"></param>
        /// <returns></returns>
        public int StartsWith(string partialKeyword)
        {
            // Example: keyword copy with relevance 30 scores 30 for co, 35 for copy and 0 for x;
            // an empty partial keyword matches and scores 30.
            if (!Keyword.StartsWith(partialKeyword))
                return NoRelevance;

            int returnRelevance = Relevance;

            if (string.Equals(partialKeyword, Keyword))
                returnRelevance += ExactMatchBonus;

            return returnRelevance;
        }
    }
}
