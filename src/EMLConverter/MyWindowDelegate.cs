/*
 * Lets the owner of the main window decide, through two callbacks, whether it may close and what
 * runs as it closes; AppKit asks WindowShouldClose first and calls WillClose only once closing
 * goes ahead.
 */
using System;
using AppKit;
using Foundation;

namespace EMLConverter
{
    /// <summary>The main window's delegate: asks shouldClose before the window closes, then calls willClose.</summary>
    public class MyWindowDelegate : NSWindowDelegate
    {
        private readonly Func<bool> _shouldClose;
        private readonly Action _willClose;

        public MyWindowDelegate(Func<bool> shouldClose, Action willClose)
        {
            _shouldClose = shouldClose;
            _willClose = willClose;
        }

        public override bool WindowShouldClose(NSObject sender)
        {
            try
            {
                // A null callback allows the close.
                return _shouldClose == null || _shouldClose();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in MyWindowDelegate.WindowShouldClose func");
                // A check that throws is logged, and the window still closes.
                return true;
            }
        }

        public override void WillClose(NSNotification notification)
        {
            _willClose?.Invoke();
        }
    }
}
