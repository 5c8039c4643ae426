/*
 * Asks the user to confirm quitting with a warning alert before the app terminates. With a main
 * window the alert is a sheet, so termination is cancelled at once; ExitStatus later sets the
 * shared ConstantsDll._quitConfirmed flag and calls Terminate again, which that flag lets through.
 */
using Foundation;
using AppKit;

namespace EMLConverter
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public AppDelegate()
        {
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
        }

        public override void WillTerminate(NSNotification notification)
        {
        }

        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            // A set flag skips the prompt, so the re-entrant Terminate call from ExitStatus quits
            // immediately.
            if (ConstantsDll._quitConfirmed == true)
            {
                return NSApplicationTerminateReply.Now;
            }
            NSAlert alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = "Exit Application",
                InformativeText = "Are you sure, you want to exit the application?",
                Icon = NSImage.ImageNamed(NSImageName.Computer)
            };
            alert.AddButton("No");
            // Button order matters: "Exit" is the second button, matched as
            // NSAlertButtonReturn.Second below.
            alert.AddButton("Exit");

            NSWindow window = NSApplication.SharedApplication.MainWindow;
            if (window != null)
            {
                alert.BeginSheet(window, ExitStatus);
            }
            else
            {
                // Without a main window the alert blocks modally and its answer decides
                // termination directly.
                long button = alert.RunModal();

                if (button == (long)NSAlertButtonReturn.Second)
                {
                    return NSApplicationTerminateReply.Now;
                }
            }
            return NSApplicationTerminateReply.Cancel;
        }

        private void ExitStatus(NSModalResponse response)
        {
            if ((int)response == (int)NSAlertButtonReturn.Second)
            {
                ConstantsDll._quitConfirmed = true;
                NSApplication.SharedApplication.Terminate(this);
            }
        }
    }
}
