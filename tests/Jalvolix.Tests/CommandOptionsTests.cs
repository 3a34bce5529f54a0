/*
 * Pins down how CommandOptions reads a command-line prompt. Parse gives each option inside the
 * first bracket pair once, and Question gives the text before the options, ending in exactly one
 * colon. Keystrokes cuts an option at its equals sign. A null prompt, or one with no opening
 * bracket before a closing one, gives no options, and its question falls back to "Command".
 */
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class CommandOptionsTests
    {
        [Fact]
        public void ParseSplitsTheBracketedOptionsOnceEach()
        {
            // Commas, slashes and bars all split options, and the second "Undo" is dropped, so
            // first-seen order is kept.
            Assert.Equal(new[] { "Deviation=Distance", "Undo", "Mode" },
                CommandOptions.Parse("Pick (Deviation=Distance, Undo / Mode | Undo)"));
        }

        [Theory]
        [InlineData("Pick point")]
        [InlineData("Pick ) Undo (")]
        [InlineData(null)]
        public void ParseGivesNothingWithoutAnOrderedBracketPair(string prompt)
        {
            Assert.Empty(CommandOptions.Parse(prompt));
        }

        [Theory]
        [InlineData("Pick point ( Undo )", "Pick point:")]
        [InlineData("Pick point:", "Pick point:")]
        [InlineData(" (Undo)", "Command")]
        [InlineData(null, "Command")]
        public void QuestionIsThePromptBeforeItsOptionsWithOneColon(string prompt, string question)
        {
            Assert.Equal(question, CommandOptions.Question(prompt));
        }

        /// <summary>
        /// An option that starts with its equals sign comes back whole rather than empty.
        /// </summary>
        [Theory]
        [InlineData("Deviation=Distance", "Deviation")]
        [InlineData("=Distance", "=Distance")]
        [InlineData("Undo", "Undo")]
        public void KeystrokesDropTheValue(string option, string keys)
        {
            Assert.Equal(keys, CommandOptions.Keystrokes(option));
        }
    }
}
