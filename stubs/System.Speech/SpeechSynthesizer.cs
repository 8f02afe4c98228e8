/*
 * Stand-in for System.Speech's synthesizer, which Mono does not have: a plain stand-in for the
 * speech device that prints each utterance, with the volume it would be spoken at.
 */
using System;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        public int Volume { get; set; } = 100;

        public void SetOutputToDefaultAudioDevice()
        {
        }

        public void Speak(string textToSpeak)
        {
            Console.WriteLine($"  spoken \"{textToSpeak}\" at volume {Volume}");
        }

        public void SpeakAsync(string textToSpeak)
        {
            Speak(textToSpeak);
        }

        public void SpeakAsyncCancelAll()
        {
        }

        public void Dispose()
        {
        }
    }
}
