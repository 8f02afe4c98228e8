/*
 * Speaks the frame advantage at the end of each exchange. The frame-advantage handler stores each
 * player's latest recovery value and the one before it. On every counted frame, the frame-counter
 * handler runs a small state machine over those values. It counts frames where only one player is
 * still recovering and speaks the total once both are free. Setting Active true attaches the
 * handlers; setting it false detaches them.
 */
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;
using SlimDX;
using SlimDX.Direct3D11;
using System.Speech.Synthesis;

namespace ObriVia.Injected.SFV.Features.TechToSpeech
{
    class TechToSpeech
    {
        readonly SpeechSynthesizer _speech;

        bool _comboStarted;

        bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (!_active && value)
                {
                    Communication.WriteLine("Activating Tech To Speech");
                    FrameCounterHandler.FrameCounterCalled += FrameCounter_FrameCounterCalled;
                    FrameAdvantageHandler.FrameAdvantageCalled += FrameAdvantage_FrameAdvantageCalled;
                }
                if (_active && !value)
                {
                    Communication.WriteLine("Deactivating Tech To Speech");
                    FrameCounterHandler.FrameCounterCalled -= FrameCounter_FrameCounterCalled;
                    FrameAdvantageHandler.FrameAdvantageCalled -= FrameAdvantage_FrameAdvantageCalled;
                }
                _active = value;
            }
        }
        int _p1IASA;
        int _p2IASA;
        int _prevP1IASA;
        int _prevP2IASA;
        int _spokenAdvantage;

        /// <summary>
        /// Shifts the current values into _prev before storing the new ones, so the frame-counter
        /// handler can tell when a recovery value changes.
        /// </summary>
        private void FrameAdvantage_FrameAdvantageCalled(long address, int p1Val, int p2Val, int p1Advantage, int p2Advantage)
        {
            _prevP1IASA = _p1IASA;
            _p1IASA = p1Val;
            _prevP2IASA = _p2IASA;
            _p2IASA = p2Val;
        }

        /// <summary>
        /// Outside a combo, a combo starts when either player is recovering and a value differs
        /// from the previous report. Inside a combo, both players recovering resets the count to 0.
        /// One player recovering moves the count by a frame toward the free player. Both free
        /// speaks the count and ends the combo. Example: both recover together, then P2 stays
        /// recovering for 3 more counted frames while P1 is 0, so the count reaches 3 and "3" is
        /// spoken.
        /// </summary>
        private void FrameCounter_FrameCounterCalled(FrameCounterEventArgs e)
        {
            if (_comboStarted)
            {
                if (_p1IASA != 0 && _p2IASA != 0)
                    _spokenAdvantage = 0;
                else if (_p1IASA == 0 ^ _p2IASA == 0)
                {
                    // Only one player is still recovering here. P1 recovering costs P1 a frame; P2
                    // recovering gains one.
                    _spokenAdvantage += _p1IASA > 0 ? -1 : 1;
                }
                else if (_p1IASA == 0 && _p2IASA == 0)
                {
                    Speak();
                    _spokenAdvantage = 0;
                    _comboStarted = false;
                }
            }
            else if (_p1IASA != 0 || _p2IASA != 0)
            {
                if (_prevP1IASA != _p1IASA || _prevP2IASA != _p2IASA)
                {
                    _comboStarted = true;
                    _spokenAdvantage = 0;
                }
            }
        }

        /// <summary>
        /// Cancels any queued or playing utterance first, so the newest number is heard. Speaking
        /// asynchronously keeps the frame hook from being held up.
        /// </summary>
        private void Speak()
        {
            _speech.SpeakAsyncCancelAll();
            _speech.SpeakAsync(_spokenAdvantage.ToString());
        }

        /// <summary>
        /// Sends speech to the default audio device at volume 100, the top of the synthesizer's
        /// range.
        /// </summary>
        public TechToSpeech()
        {
            _speech = new SpeechSynthesizer();
            _speech.SetOutputToDefaultAudioDevice();
            _speech.Volume = 100;
        }
    }
}
