// Stand-in for Windows' speech recogniser and microphone (System.Speech.Recognition), which Mono lacks.
// Standard input is the microphone: each line is one utterance, recognised when it equals a phrase of a
// loaded grammar, case aside.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Speech.Recognition
{
    public enum RecognizeMode { Single, Multiple }

    public class Choices
    {
        internal readonly List<string> Phrases = new List<string>();
        public void Add(params string[] phrases) => Phrases.AddRange(phrases);
    }

    public class GrammarBuilder
    {
        internal readonly List<string> Phrases = new List<string>();
        public void Append(Choices alternateChoices) => Phrases.AddRange(alternateChoices.Phrases);
    }

    public class Grammar
    {
        internal readonly List<string> Phrases;
        public Grammar(GrammarBuilder builder) => Phrases = builder.Phrases;
    }

    public class RecognitionResult
    {
        public string Text { get; }
        internal RecognitionResult(string text) => Text = text;
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        public RecognitionResult Result { get; }
        internal SpeechRecognizedEventArgs(string text) => Result = new RecognitionResult(text);
    }

    public class SpeechRecognitionEngine : IDisposable
    {
        private readonly List<Grammar> grammars = new List<Grammar>();
        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        public void LoadGrammar(Grammar grammar) => grammars.Add(grammar);

        /// <summary>
        /// An empty body here; the real call selects the default microphone.
        /// </summary>
        public void SetInputToDefaultAudioDevice() { }

        /// <summary>
        /// The mode is ignored here: lines are recognised until input ends, while the real engine
        /// stops after one result under RecognizeMode.Single.
        /// </summary>
        public void RecognizeAsync(RecognizeMode mode)
        {
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string phrase = grammars.SelectMany(g => g.Phrases)
                        .FirstOrDefault(p => string.Equals(p, line.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (phrase != null) SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(phrase));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { }
    }
}
