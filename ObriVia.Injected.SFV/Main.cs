/*
 * Serves as the EasyHook entry point inside the game process. The constructor builds a Manager
 * that connects back to the host, and Run initialises it and calls Step until Active turns false,
 * then tears it down. Failures go to the host through Communication, to RollbarUtility, and to log
 * files in the temp folder.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using EasyHook;
using ObriVia.Injected.SFV.Shared;
using ObriVia.Common.Utilities;

namespace ObriVia.Injected.SFV
{
    [Serializable]
    public class Main : IEntryPoint
    {
        private Manager Manager { get; }


        public void Run(RemoteHooking.IContext inContext, string inChannelName)
        {
            try
            {
                Manager.Initialise();
                // Active becomes true only at the end of a successful Initialise, so a failed
                // start skips the loop and goes straight to the finally block. Each Step sleeps
                // two seconds, which sets the polling rate.
                while (Manager.Active)
                {
                    Manager.Step();
                }
            }
            catch (Exception e)
            {
                Communication.WriteLine(e);
                Communication.WriteLine(e.InnerException);
                Communication.WriteLine(e.StackTrace);
                RollbarUtility.SendError(this, "Couldn't initialise injection (Run)", e);
            }
            finally
            {
                // A failure to reach the host here is swallowed so that Destroy still runs.
                try
                {
                    Communication.WriteLine(string.Format("Disconnecting from process {0}", RemoteHooking.GetCurrentProcessId()));
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch { }

                Manager?.Destroy();

                // Waits briefly before Run returns.
                System.Threading.Thread.Sleep(100);
            }
        }

        public Main(RemoteHooking.IContext inContext, string inChannelName)
        {
            try
            {
                // If this throws, Manager stays null and Run's first call fails into its catch
                // block.
                Manager = new Manager(inContext, inChannelName);
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
                AppDomain.CurrentDomain.FirstChanceException += CurrentDomainOnFirstChanceException;
            }
            catch (Exception e)
            {
                var date = DateTime.Now;
                // The file name holds the year, month, day, hour and minute, so failures within
                // the same minute append to one log.
                File.AppendAllText(Path.Combine(Path.GetTempPath(), $"FTVInjectionLog{date.Year}{date.Month}{date.Day}{date.Hour}{date.Minute}.log"), e.ToString());
                RollbarUtility.SendError(this, "Couldn't initialise injection (Constructor)", e);
            }
        }

        private void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs firstChanceExceptionEventArgs)
        {
            // Runs for every thrown exception, including ones caught later. WriteAllText
            // overwrites the file, so only the latest stack trace remains.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "SFVInjectDomainLog.log"), firstChanceExceptionEventArgs.Exception.StackTrace);
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "SFVInjectDomainLog.log"), ((Exception)unhandledExceptionEventArgs.ExceptionObject).StackTrace);
        }
    }
}
