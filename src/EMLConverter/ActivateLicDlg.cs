using System;

using AppKit;
using Foundation;

namespace EMLConverter
{
    /// <summary>
    /// The licence dialog: email and key, checked by the licence tool; a licence is stored only when
    /// the tool accepts it.
    /// </summary>
    [Register("ActivateLicDlg")]
    public class ActivateLicDlg : NSViewController
    {
        public event EventHandler HideActButton;
        public NSViewController Presentor { get; set; }

        public ActivateLicDlg(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        NSTextField EmailField { get; set; }

        [Outlet]
        NSTextField KeyField { get; set; }

        [Action("ActivateClick:")]
        void ActivateClick(NSObject sender)
        {
            try
            {
                string strEmail = EmailField.StringValue.Trim();
                string strKey = KeyField.StringValue.Trim();
                // The email is checked first, so when both fields are empty only the email prompt
                // appears.
                if (strEmail.Length == 0 || strKey.Length == 0)
                {
                    ShowAlert(strEmail.Length == 0 ? "Please enter the email address." : "Please enter the license key.", "");
                    return;
                }

                // The licence tool is asked with the same arguments as the re-check at start.
                var processInfo = new System.Diagnostics.ProcessStartInfo();
                processInfo.CreateNoWindow = true;
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;
                processInfo.FileName = ConstantsDll.efl;
                // The tool gets four space-separated values: 2, the email, the key and the product
                // folder name.
                processInfo.Arguments = "2 " + strEmail + " " + strKey + " " + ConstantsDll.PRODUCTNAMEDIR;

                // This starts as a failure, so a tool that cannot be started or run counts as a
                // rejected key.
                int exitCode = 1;
                string result = "";
                try
                {
                    using (var process = System.Diagnostics.Process.Start(processInfo))
                    {
                        // The output is read to the end before waiting, so the tool never blocks
                        // on a full output pipe while this code waits for it to exit.
                        result = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in ALD.AC01");
                }

                if (exitCode != 0)
                {
                    ShowAlert("Activation failed", "The license key could not be verified. Please check the email address and the license key.");
                    return;
                }

                // The tool answers the licensed product type.
                int iType;
                // An answer that is not a number is taken as type 2.
                if (!int.TryParse(result, out iType))
                {
                    iType = 2;
                }
                Constants.class1Obj.ActivateLic(iType, strEmail, strKey);
                ShowAlert("Activation successful", "Thank you for activating the license.");
                // This is raised only after the licence has been stored.
                HideActButton?.Invoke(this, EventArgs.Empty);
                Presentor.DismissViewController(this);
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in ALD.ActivateClick func");
            }
        }

        [Action("CancelClick:")]
        void CancelClick(NSObject sender)
        {
            Presentor.DismissViewController(this);
        }

        private void ShowAlert(string strMessage, string strInfo)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Warning,
                MessageText = strMessage,
                InformativeText = strInfo,
                Icon = NSImage.ImageNamed(NSImageName.Caution)
            };
            alert.RunModal();
        }
    }
}
