/*
 * Manages the injected side. The constructor connects to the host over IPC and opens its own IPC
 * server channel. Initialise links the host interface through a proxy to this handler, scans the
 * game for function addresses, initialises the hook handlers and creates the features. Step is
 * then polled to copy the host's on/off settings into each feature. Locks.RenderLocker guards the
 * Director whenever Initialise or TestCalledProxyHandler touches it, and Destroy closes the server
 * channel.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using EasyHook;
using ObriVia.Common;
using ObriVia.Common.Messages;
using ObriVia.Common.Utilities;
using ObriVia.Injected.SFV.Features.BoxViewer;
using ObriVia.Injected.SFV.Features.Director;
using ObriVia.Injected.SFV.Features.OnScreenDisplay;
using ObriVia.Injected.SFV.Features.SpeedControl;
using ObriVia.Injected.SFV.Features.TechToSpeech;
using ObriVia.Injected.SFV.Hooks;
using ObriVia.Injected.SFV.Shared;

namespace ObriVia.Injected.SFV
{
    class Manager : ISF5InterfaceHandler
    {
        /// <summary>
        /// Main's loop reads this flag, and it is set true only as the last step of Initialise.
        /// </summary>
        public bool Active { get; private set; }
        

        /// <summary>
        /// Holds the host's object obtained through IpcConnectClient, so every property read on it
        /// is a remoting call into the host process.
        /// </summary>
        readonly SF5Interface _interface;
        readonly SF5InterfaceProxy _sf5InterfaceProxy;
        BoxViewer _boxViewer;
        OnScreenDisplay _onScreenDisplay;
        SpeedControl _speedControl;
        TechToSpeech _techToSpeech;
        ManualResetEvent _runWait;
        System.Speech.Synthesis.SpeechSynthesizer _speech;
        Director _director;
        readonly IpcServerChannel _clientServerChannel;

        /// <summary>
        /// Called after BytesAndAddresses.Init, so the static address fields already hold scan
        /// results when each handler type is initialised.
        /// </summary>
        private void InitialiseHandlers()
        {
            BaseHook<PresentHandler>.Init(this);
            BaseHook<CalculateHitboxesHandler>.Init(this);
            BaseHook<CalculateHurtboxesHandler>.Init(this);
            BaseHook<CameraControlHandler>.Init(this);
            BaseHook<FrameAdvantageHandler>.Init(this);
            BaseHook<SpeedControlHandler>.Init(this);
            BaseHook<PlayerStatusHandler>.Init(this);
            BaseHook<FrameCounterHandler>.Init(this);
            BaseHook<PlayerPositionHandler>.Init(this);
            Communication.WriteLine("Finished InitialiseHandlers");
        }
        public void Initialise()
        {
            try
            {
                _speech = new System.Speech.Synthesis.SpeechSynthesizer();
                _runWait = new ManualResetEvent(false);
                _runWait.Reset();

                Communication.WriteLine("Setting up .");

                // Pairs the host interface with the local proxy, and the proxy with this object,
                // whose ISF5InterfaceHandler methods appear below.
                _interface.SynchroniseToProxy(_sf5InterfaceProxy);
                _sf5InterfaceProxy.SynchroniseToProxy(this);

                Communication.WriteLine("Scanning for function addresses...");

                RollbarUtility.Initialise("injected@sample.example", "injected");

                var process = Process.GetCurrentProcess();
                // The base address is the first thing in the memory
                var baseAddress = process.MainModule.BaseAddress.ToInt64();
                // The module memory size is the entire size of the program in memory,
                // so adding the size of the module to the base address gives
                // the end address.
                var moduleMemorySize = process.MainModule.ModuleMemorySize;
                // For example, a base of 0x140000000 and a module size of 0x1000 give an end of
                // 0x140001000, since the size is added.
                var endAddress = moduleMemorySize + baseAddress;
                Communication.WriteLine(
                    $"\n\tProcess = {process.ProcessName}" +
                    $"\n\tBase Address = {baseAddress}" +
                    $"\n\tEnd Address = {endAddress}" +
                    $"\n\tModule Memory Size = {moduleMemorySize}");
                
                var timer = new Stopwatch();
                timer.Start();
                // Fills every static address field by walking the whole main module, which is why
                // the scan is timed.
                BytesAndAddresses.Init();
                timer.Stop();
                Communication.WriteLine("Scan took " + timer.ElapsedMilliseconds + "ms.");
                Communication.WriteLine("Setting up hooks.");

                InitialiseHandlers();

                _boxViewer = new BoxViewer();
                _onScreenDisplay = new OnScreenDisplay();
                _speedControl = new SpeedControl();
                _techToSpeech = new TechToSpeech();
                // Creates the Director under the same lock that TestCalledProxyHandler holds while
                // handing it instructions.
                lock (Locks.RenderLocker)
                {
                    _director = new Director();
                }

                Active = true;

            }
            catch(Exception e)
            {
                // On failure Active stays false, so Main skips its loop and goes straight to
                // Destroy.
                Communication.WriteLine(e);
                RollbarUtility.SendError(this, "Couldn't initialise Manager", e);
            }

        }

        public void Destroy()
        {
            // Unregisters the server channel registered in the constructor. Main calls this from
            // its finally block even when Initialise failed.
            ChannelServices.UnregisterChannel(_clientServerChannel);
        }

        public void Step()
        {
            // Settings are read again on every Step, so a toggle made in the host reaches its
            // feature within one two-second pause.
            _boxViewer.Active = _interface.BoxViewerSettings.Active;
            if (_boxViewer.Active)
            {
                var hurtbox = _interface.BoxViewerSettings.HurtBoxColorSettings;
                var hitbox = _interface.BoxViewerSettings.HitBoxColorSettings;
                // After the first two positional arguments, colours are matched by parameter name,
                // some from hit-box settings and some from hurt-box settings. hitbox.Hazard feeds
                // both the hazard filling and the hazard line.
                Drawing.UpdateColors(
                    hurtbox.Unk4,
                    hitbox.Hazard,
                    hazardLineColor: hitbox.Hazard,
                    hurtBoxColor: hurtbox.Hurt,
                    physicsBoxColor: hurtbox.Unk3,
                    projectileHitBoxColor: hitbox.Projectile,
                    projectileInvulnerableColor: hurtbox.ProjInvulnerable,
                    proximityBoxColor: hitbox.Proximity,
                    strikeHitBoxColor: hitbox.Strike,
                    strikeInvulnerableColor: hurtbox.HitInvulnerable,
                    throwHurtBoxColor: hurtbox.Grab,
                    throwHitBoxColor: hitbox.Grab
                );
            }

            _onScreenDisplay.Active = _interface.OnScreenDisplaySettings.Active;
            _techToSpeech.Active = _interface.TechToSpeechSettings.Active;
            _speedControl.Active = _interface.SpeedControlSettings.Active;
            _director.Active = _interface.DirectorSettings.Active;
            Thread.Sleep(2000);
        }


        public void TestCalledProxyHandler(TestMessage testMessage)
        {
            try
            {
                // Speak blocks until speech ends, so it runs on its own STA thread and this
                // remoting call returns at once. The lock lets one message finish before the next
                // is spoken on the shared synthesizer. The volume of 40 is on the synthesizer's 0
                // to 100 scale.
                var tts = new Thread(() =>
                {
                    lock (_speech)
                    {
                        _speech.Volume = 40;
                        _speech.Speak(testMessage.Message);
                    }
                });
                tts.SetApartmentState(ApartmentState.STA);
                tts.Start();
                lock (Locks.RenderLocker)
                {
                    Communication.WriteLine("Instructions");
                    // Indexes 0 to 2 need at least three instructions. With fewer, the exception
                    // is caught and logged, and SetInstructions is skipped.
                    Communication.WriteLine(testMessage.CameraInstructions[0].ToString());
                    Communication.WriteLine(testMessage.CameraInstructions[1].ToString());
                    Communication.WriteLine(testMessage.CameraInstructions[2].ToString());

                    _director.SetInstructions(testMessage.CameraInstructions);
                }
            }
            catch (Exception e)
            {
                Communication.WriteLine(e);
            }
        }

        /// <summary>
        /// Flips the host's box viewer setting, which the next Step hands to the box viewer.
        /// </summary>
        public void ToggleHitboxViewerCalledProxyHandler()
        {
            _interface.BoxViewerSettings.Active = !_interface.BoxViewerSettings.Active;
        }

        public Manager(RemoteHooking.IContext inContext, string inChannelName)
        {
            Communication.Interface = RemoteHooking.IpcConnectClient<SF5Interface>(inChannelName);
            _interface = Communication.Interface;
            _sf5InterfaceProxy = new SF5InterfaceProxy();

            Communication.WriteLine($"Dll successfully injected with host {inContext.HostPID}!");
            
            // portName gets a GUID in "N" form, 32 hex digits without hyphens, so each injection
            // opens its own IPC port even when the channel name repeats.
            System.Collections.IDictionary channelProperties =
                new System.Collections.Hashtable
                {
                    ["name"] = inChannelName,
                    ["portName"] = inChannelName + Guid.NewGuid().ToString("N")
                };

            // The host calls back with a TestMessage, which is passed by reference, and only
            // TypeFilterLevel.Full lets a reference (ObjRef) be deserialized.
            var providerSettings = new BinaryServerFormatterSinkProvider
            {
                TypeFilterLevel = TypeFilterLevel.Full
            };

            _clientServerChannel = new IpcServerChannel(channelProperties, providerSettings);
            // Destroy unregisters this same channel instance.
            ChannelServices.RegisterChannel(_clientServerChannel, false);
        }

    }
}
