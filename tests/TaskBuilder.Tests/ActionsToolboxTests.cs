using AutoMate.TaskBuilder.ViewModels;
using Xunit;

namespace AutoMate.TaskBuilder.Tests
{
    /// <summary>
    /// Actions toolbox search: each action and activity is found by the keywords it
    /// carries, scored by ToolboxKeyword against the lower-cased search text.
    /// </summary>
    public class ActionsToolboxTests
    {
        [Fact]
        public void KeywordScoresAPrefixByRelevanceAndAnExactMatchWithTheBonus()
        {
            ToolboxKeyword keyword = new ToolboxKeyword("  Create Variable ", ToolboxKeyword.HighRelevance);

            Assert.Equal(ToolboxKeyword.HighRelevance, keyword.StartsWith("create"));
            Assert.Equal(ToolboxKeyword.HighRelevance + ToolboxKeyword.ExactMatchBonus, keyword.StartsWith("create variable"));
            Assert.Equal(ToolboxKeyword.NoRelevance, keyword.StartsWith("variable"));
            Assert.False(keyword.IsGarbage());
            Assert.True(new ToolboxKeyword("   ", ToolboxKeyword.LowRelevance).IsGarbage());
        }
    }
}
