/*
 * Declares start and stop calls for speech recognition; Forms starts it on caption taps.
 */
namespace CalsaVio.app
{
    public interface ISpeechToText
    {
        void StartSpeechToText();
        void StopSpeechToText();
    }
}
