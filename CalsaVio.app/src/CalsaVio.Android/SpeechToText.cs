// Stands in for the Android SpeechToText service: the phone's microphone hears the next `say` and sends it as "STT".
using Android.Phone;
using CalsaVio.app;
using Xamarin.Forms;

namespace CalsaVio.Droid
{
    public class SpeechToText : ISpeechToText
    {
        public void StartSpeechToText()
        {
            // Each recognised phrase is sent as "STT" with MainActivity.Current as sender, so that
            // must be set before listening starts.
            Hardware.StartListening(text => MessagingCenter.Send<IMessageSender, string>(MainActivity.Current, "STT", text));
        }

        public void StopSpeechToText()
        {
            Hardware.StopListening();
        }
    }
}
