// Stand-in for the handwriting recognizer of Microsoft.Ink (Tablet PC SDK, Windows only). No
// handwriting recognizer can be had here: a recognition answers '?' for each stroke, with poor
// confidence, so that the code that asks for text runs.
using System;
using System.Linq;

namespace Microsoft.Ink
{
    public enum RecognitionStatus { NoError, NoInput }

    public enum RecognitionConfidence { Strong, Intermediate, Poor }

    // Nothing native is held here, so Dispose has nothing to release.
    public class Recognizers : IDisposable
    {
        public void Dispose()
        {
        }

        public Recognizer GetDefaultRecognizer(int languageId)
        {
            return new Recognizer();
        }
    }

    public class Recognizer
    {
        public RecognizerContext CreateRecognizerContext()
        {
            return new RecognizerContext();
        }
    }

    public class RecognizerContext : IDisposable
    {
        public void Dispose()
        {
        }

        public Strokes Strokes { get; set; }

        public RecognitionResult Recognize(out RecognitionStatus status)
        {
            status = Strokes == null || Strokes.Count == 0 ? RecognitionStatus.NoInput : RecognitionStatus.NoError;
            return new RecognitionResult(new string('?', Strokes == null ? 0 : Strokes.Count));
        }
    }

    public class RecognitionResult
    {
        internal RecognitionResult(string text)
        {
            TopString = text;
        }

        public string TopString { get; private set; }

        public RecognitionConfidence TopConfidence
        {
            get { return RecognitionConfidence.Poor; }
        }

        public RecognitionAlternate[] GetAlternatesFromSelection()
        {
            return new RecognitionAlternate[] { new RecognitionAlternate(TopString) };
        }
    }

    public class RecognitionAlternate
    {
        private string text;

        internal RecognitionAlternate(string text)
        {
            this.text = text;
        }

        public RecognitionConfidence Confidence
        {
            get { return RecognitionConfidence.Poor; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
