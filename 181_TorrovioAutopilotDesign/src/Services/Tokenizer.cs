/*
 * Counts tokens with a Microsoft.ML.Tokenizers tiktoken tokenizer for the named model. The
 * tokenizer is built on first use and then reused, and empty or whitespace-only text returns 0
 * without building it.
 */
using Microsoft.ML.Tokenizers;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(ITokenizer))]
    public class Tokenizer : ITokenizer
    {
        private Microsoft.ML.Tokenizers.Tokenizer mTokenizer;

        public int CountTokens(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            if (mTokenizer == null)
            {
                mTokenizer = TiktokenTokenizer.CreateForModel("gpt-4o");
            }

            return mTokenizer.CountTokens(text);
        }
    }
}
