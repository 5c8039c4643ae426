/*
 * Drives a four-tab macOS wizard. It collects input message files and folders, scans them into a
 * checkable tree, takes an output format and a destination, and converts each selected item on a
 * background worker. Tab one fills inputList. NextButtonClick then starts bkThreadTab1Next_DoWork,
 * whose FillDataforTab2 and getDir1 build the Node tree under nodeTree. GetSelectedItems flattens
 * the checked nodes into the parallel lists inputListFin, inputListFinRoot, inputListDir and
 * TotFilesPerFolderCountList, which bkThreadTab4Next_DoWork walks with one shared index. Both
 * workers report back only by writing fields and queuing methods with BeginInvokeOnMainThread,
 * which copy those fields into labels, tables and progress bars.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using AppKit;
using Foundation;
using CoreGraphics;
using CoreAnimation;

using System.Linq;

namespace EMLConverter
{
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        /// <summary>
        /// Row sources for the first, second and fourth tabs. Tab1DataSourceObj.Tab1TableList is
        /// kept at the same indices as inputList, so that Tab1RemoveClick can remove one index from
        /// both.
        /// </summary>
        Tab1TableDataSource Tab1DataSourceObj;
        Tab2TableDataSource Tab2DataSourceObj;
        Tab4TableDataSource Tab4DataSourceObj;

        /// <summary>
        /// Destination for the current export run. NextButtonClick derives it from
        /// strDestFilePathTab3, and the worker reassigns it for each item as it moves into
        /// per-folder subfolders or IMAP folders. The worker's local MainStrDestFolder keeps the
        /// run-level value so it can be restored before every item.
        /// </summary>
        private string strDestFilePath;
        /// <summary>
        /// Set by StopButtonClick on the UI thread and read by the export worker before each item
        /// and before each file. A confirmed stop therefore takes effect at the next of those
        /// checks, not in the middle of a file.
        /// </summary>
        private bool StopFlag;
        /// <summary>
        /// Progress is the value shown on Tab4ProgressBar by UpdateProgressBar. ProgressValue is
        /// one item's share of the bar: NextButtonClick computes it as ConstantsDll.SixZero divided
        /// by the number of selected items.
        /// </summary>
        private double Progress;
        /// <summary>
        /// IntermediateProgress is the per-file running value the export worker shows.
        /// IntermediateProgressValue is ProgressValue divided among the files of the current item,
        /// so one item's files together advance the bar by one item's share.
        /// </summary>
        private double IntermediateProgress;
        private double ProgressValue;
        private double IntermediateProgressValue;
        /// <summary>
        /// Numeric format code from GetSelectedExportType. The worker branches on it (0, 1 to 13,
        /// and ConstantsDll.ThirteenEight), and both completion handlers skip opening the display
        /// folder when it is 10.
        /// </summary>
        private int iExportType;
        /// <summary>
        /// Index of the chosen PopupNameCon entry, passed unchanged to the save helpers. The order
        /// of the popup items built in initFunc therefore fixes what each index means.
        /// </summary>
        private int SelectedNamingCon;
        /// <summary>
        /// Number of items the export worker has started. UpdateExportStatus shows that many rows
        /// and scrolls to the last of them.
        /// </summary>
        private int iFileCountForDispaly;
        private string strProductType;
        /// <summary>
        /// Base destination set on the options tab. It is the Desktop by default, or the browse
        /// result, or FindThunderbirdPath's result, or the first selected item's directory when the
        /// radio is on. NextButtonClick builds strDestFilePath from it.
        /// </summary>
        private string strDestFilePathTab3;
        private string strConfigBasePath;
        private string CONFIGFILEPATH;
        private string CONFIGFILENAMEWITHPATH;
        private string strExpString;
        private string strTempFolder;
        /// <summary>
        /// Root of the scan tree, created in ViewDidLoad. Top-level inputs are added to its
        /// NodeList on the main thread, and subfolders hang off each node's leaf list.
        /// </summary>
        protected Node nodeTree;
        protected Node nodeTreeRoot;
        /// <summary>
        /// Set to 1 once the user confirms stopping the scan. FillDataforTab2 checks it before each
        /// top-level input, and BackButtonClick sets it back to 0 when leaving the second tab.
        /// </summary>
        private int Tab2StopFlag;
        /// <summary>
        /// Shared text slot. getDir1 writes the subfolder being scanned into it on the worker
        /// thread, and Tab2ScanInProgressStatusUpdate copies it into a label on the main thread.
        /// </summary>
        private string Tab2StatusUpdateStr;
        private int strTempFolderLen;
        /// <summary>
        /// The Tot counters are totals: files are counted during the scan and folders in
        /// GetSelectedItems. The Cur counters run during the export, and the status labels show
        /// each as a current/total pair.
        /// </summary>
        private int iTotMsgFilesCount;
        private int iTotFoldersCount;
        private int iCurFoldersCount;
        private int iCurMsgFilesCount;
        private int iCurMsgFilesinFolderCount;
        /// <summary>
        /// Files converted in the whole run. With the ThreeFour product type, the worker stops once
        /// this reaches 25.
        /// </summary>
        private int iTotConvertedMsgFiles;
        private int iCurConvertedMsgFilesPerFolder;
        private int iCurConvertedMailOverall;
        private int iCurFailedMailOverall;
        /// <summary>
        /// Text slots the export worker fills and Tab4FileStatusUpdate, Tab4FolderStatusUpdate and
        /// UpdateExportStatus copy into the fourth tab's labels on the main thread. They are read
        /// when the queued call runs, not when it is queued.
        /// </summary>
        private string Tab4FileStatusUpdateStr;
        private string Tab4FolderStatusUpdateStr;
        private string Tab4FolderCountStatusUpdateStr;
        private string Tab4FilesCountStatusUpdateStr;
        private string Tab4ItemCountStatusUpdateStr;
        /// <summary>
        /// Set in ViewWillDisappear. The next ViewWillAppear clears it and returns early, so the
        /// licence checks and initFunc are not repeated on a re-appearance.
        /// </summary>
        private bool viewDisappeared;
        private bool SkipFile;
        /// <summary>
        /// IMAP settings, trimmed, copied from the text fields when the options tab is left with
        /// the ThreeEight export title. They are then passed to ConnectImap and UploadImapMessage.
        /// </summary>
        private string IMAPEmail;
        private string IMAPPass;
        private string IMAPHost;
        private string IMAPPort;
        private Aspose.Email.Clients.Imap.ImapClient imapClient;
        private int IMAPAppendAlertReturnFlag;
        /// <summary>
        /// Set to 1 when format 9 has an empty destination. The worker passes it to
        /// OpenThunderbirdFolder for each folder item.
        /// </summary>
        private int iNoTBProfileFlag;
        /// <summary>
        /// For format 9, first the base destination and then the dated subdirectory created under
        /// it. It is also passed to OpenThunderbirdFolder.
        /// </summary>
        private string TBProfilePath;
        /// <summary>
        /// Path opened after the run. NextButtonClick copies strDestFilePath here, and format 9
        /// replaces it with its created subdirectory.
        /// </summary>
        private string strDestFilePathForDisplay;
        /// <summary>
        /// 1 when each item is written beside its source, using inputListDir for that item. 0 when
        /// output goes under the chosen destination, where folder items also get their own
        /// subfolder.
        /// </summary>
        private int radioFlag;
        /// <summary>
        /// Appearance mode chosen in AwakeFromNib: 1 by default, 2 for the ConstantsDll.ThreeOne
        /// appearance name. It is mirrored into ConstantsDll.iBKModeG for code that reads it from
        /// there.
        /// </summary>
        private int iBKMode;
        /// <summary>
        /// Snapshots of the two PDF checkboxes, taken in NextButtonClick so the worker can pass
        /// them to SavePdf without touching controls.
        /// </summary>
        private bool bTab3PdfAttFlag;
        private bool bTab3PdfAttSaveFlag;
        /// <summary>
        /// MailBee IMAP connection filled by ConnectImap through ref and then used by
        /// CreateImapFolder and UploadImapMessage. MailBeeDelimeterDest is the folder delimiter
        /// returned with it, and it decides how folder names are rewritten.
        /// </summary>
        private MailBee.ImapMail.Imap objMailBeeDest;
        private string MailBeeDelimeterDest;
        /// <summary>
        /// Snapshot of CheckDefault. When true, IMAP items are placed under their own names;
        /// otherwise they go under the dated run folder created at the start of the worker.
        /// </summary>
        private bool bDefaultFolder;

        /// <summary>
        /// Tab-one inputs. Folder entries have ConstantsDll.FiveSeven appended, which is how
        /// FillDataforTab2 tells them apart from file entries.
        /// </summary>
        public List<string> inputList = new List<string>();
        public List<string> inputListTab2 = new List<string>();
        /// <summary>
        /// Built by GetSelectedItems. Each string in inputListFin is the node's itemFlag digit
        /// followed by its FullName. inputListFolder, inputListFinRoot, inputListDir and
        /// TotFilesPerFolderCountList gain one entry per string in the same order, and the worker
        /// reads them all at the same index.
        /// </summary>
        public List<string> inputListFin = new List<string>();
        public List<string> inputListFolder = new List<string>();
        public List<string> inputListFinRoot = new List<string>();
        public List<string> inputListDir = new List<string>();
        public List<int> TotFilesPerFolderCountList = new List<int>();
        public List<int> TotExportedCountList = new List<int>();
        public List<int> TotOtherCountList = new List<int>();
        /// <summary>
        /// Per-run lists that the worker fills with Insert at indexRef, one entry per item. They
        /// stay aligned with inputListFin for UpdateExportStatus and for the final log.
        /// </summary>
        public List<int> CurConvertedFilesPerFolderCountList = new List<int>();
        public List<int> FailedFilesPerFolderCountList = new List<int>();
        public List<string> FailedFilesNamesPerFolderList = new List<string>();
        public List<string> ExportedStatusList = new List<string>();

        public ViewController(IntPtr handle) : base(handle)
        {
            // Note: this .ctor should not contain any initialization logic.

        }
        /// <summary>
        /// Chooses the appearance mode, then wires the selection outline's data source and delegate
        /// and colours the help button's title. Each step has its own try block, so a failure in
        /// one step does not stop the other.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            iBKMode = 1;
            try
            {
                // Only the appearance names ConstantsDll.ThreeOne and ThreeTwo change anything.
                // Any other name leaves iBKMode at 1 and leaves ConstantsDll.iBKModeG untouched.
                NSAppearance appearance = View.GetEffectiveAppearance();
                if (appearance.Name == ConstantsDll.ThreeOne)
                {
                    iBKMode = 2;
                    ConstantsDll.iBKModeG = 2;
                }
                if (appearance.Name == ConstantsDll.ThreeTwo)
                {
                    iBKMode = 1;
                    ConstantsDll.iBKModeG = 1;
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" "+strError+" in VC.AFN0101");
            }

            try
            {
                // The data source wraps whatever nodeTree refers to at this point, and the
                // delegate is built on that same data source object.
                Tab2DataSourceObj = new Tab2TableDataSource(nodeTree);
                Tab2Table.DataSource = Tab2DataSourceObj;
                Tab2Table.Delegate = new Tab2TableDelegate(Tab2DataSourceObj);
                NSColor red = NSColor.Red;
                // Rebuilds the help button's title as an attributed string coloured red over its
                // full length, from index 0 to Title.Length.
                NSMutableAttributedString strTitle = new NSMutableAttributedString(Tab3Box2THelp.Cell.Title);
                NSRange titleRange = new NSRange(0, Tab3Box2THelp.Cell.Title.Length);
                strTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, red, titleRange);
                Tab3Box2THelp.Cell.AttributedTitle = strTitle;
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.AwakeFromNib func");
            }
        }

        /// <summary>
        /// Close-confirming delegate, the window it is installed on, and the delegate that window
        /// had before. The earlier delegate is put back when ours is removed.
        /// </summary>
        private MyWindowDelegate _windowDelegate;
        private NSWindow _attachedWindow;
        private INSWindowDelegate _previousDelegate;
        /// <summary>
        /// Set to true when the user picks Exit in the close prompt. ViewWillDisappear then ends
        /// the process.
        /// </summary>
        bool exitFlag = false;
        /// <summary>
        /// If the close prompt was confirmed, the process is killed here and nothing after it runs.
        /// Otherwise our delegate is detached and disposed, and viewDisappeared is set for the next
        /// ViewWillAppear.
        /// </summary>
        public override void ViewWillDisappear()
        {
            if (exitFlag)
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

            if (_attachedWindow != null && _windowDelegate != null)
            {
                // The earlier delegate is restored only if ours is still the one installed, so a
                // delegate set later by other code is not replaced.
                if (_attachedWindow.Delegate == _windowDelegate)
                {
                    _attachedWindow.Delegate = _previousDelegate;
                }

                _windowDelegate.Dispose();
                _windowDelegate = null;
                _previousDelegate = null;
                _attachedWindow = null;
            }

            // ViewWillAppear reads this flag to skip its setup on the next appearance.
            viewDisappeared = true;
            base.ViewWillDisappear();
        }

        /// <summary>
        /// Sets a minimum content size and installs a window delegate that asks before the window
        /// closes. The window's existing delegate is recorded first so it can be restored.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();


            // Without a window there is nothing to attach to, so no delegate is installed on this
            // appearance.
            if (View?.Window == null) return;

            _attachedWindow = View.Window;

            try
            {
                // 734 by 595 points is the smallest content size the window can be resized to.
                // ResizableHeaderView also uses 734 as its width for a font scale of 1.
                _attachedWindow.ContentMinSize = new CGSize(734, 595);
            }
            catch (Exception es)
            {
                String strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.VDA.001");
            }
               

            // Recorded before replacing it, so that ViewWillDisappear and DetachWindowDelegate can
            // put it back.
            _previousDelegate = _attachedWindow.Delegate;

            _windowDelegate = new MyWindowDelegate(
                shouldClose: () =>
                {
                    var alert = new NSAlert
                    {
                        MessageText = "Exit Application",
                        InformativeText = "Are you sure, you want to exit the application?",
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
                    };
                    alert.AddButton("No");
                    alert.AddButton("Exit");

                    // The first added button is "No", so closing is refused and the exit flag is
                    // cleared.
                    if (alert.RunModal() == (long)NSAlertButtonReturn.First)
                    {
                        exitFlag = false;
                        return false;
                    }

                    // Returning true lets the close go ahead. exitFlag then makes
                    // ViewWillDisappear end the process.
                    exitFlag = true;
                    return true;
                },
                willClose: () =>
                {
                }
            );

            _attachedWindow.Delegate = _windowDelegate;
        }

        /// <summary>
        /// Restores the earlier delegate without checking which delegate is installed, and drops
        /// our references without disposing our delegate. Dispose calls it before the base dispose.
        /// </summary>
        private void DetachWindowDelegate()
        {
            if (_attachedWindow != null)
            {
                _attachedWindow.Delegate = _previousDelegate;
                _attachedWindow = null;
            }

            _windowDelegate = null;
        }

        protected override void Dispose(bool disposing)
        {
            DetachWindowDelegate();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates a fresh Constants.class1Obj. On a first appearance it then runs its setup calls,
        /// reads the licence globals, may verify them with an external process, and sets the
        /// activation button, window title and export popup by product type before calling
        /// initFunc.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            try
            {
                try
                {
                    Tab3PdfMID.Hidden = true;
                    Tab3PdfMID.State = NSCellStateValue.Off;
                }
                catch
                {

                }

                try
                {
                    // class1Obj is replaced on every appearance, including the early-return one
                    // below, so later code uses the instance made here.
                    Constants.class1Obj = new Class1();
                }
                catch
                {

                }


                // After ViewWillDisappear has run, the next appearance stops here. The popup,
                // fields and counters keep their current state.
                if (viewDisappeared)
                {
                    viewDisappeared = false;
                    return;
                }

                try
                {
                    // two() runs before one(). Each call is wrapped separately, so an exception in
                    // the first does not skip the second.
                    Constants.class1Obj.two();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF001001");
                }
                    

                try
                {
                    Constants.class1Obj.one();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF02");
                }

                try
                {
                    ECCheck.Hidden = true;
                    ECCheckLabel.Hidden = true;
                    ECCheck.State = NSCellStateValue.Off;
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.VWA01");
                }



                // TwentyOne fills the product type, e-mail and licence globals through ref. A
                // nonzero return forces the product type to ConstantsDll.ThreeFour.
                if (Constants.class1Obj.TwentyOne(ref ConstantsDll.strProdTypeG, ref ConstantsDll.strEmailG, ref ConstantsDll.strLicG) != 0)
                {
                    ConstantsDll.strProdTypeG = ConstantsDll.ThreeFour;
                    strProductType = ConstantsDll.ThreeFour;
                }


                ProdNameLabelText1.Hidden = true;
                ProdNameLabelText2.Hidden = true;

                // From here on strProductType mirrors the global, whichever branch above ran.
                strProductType = ConstantsDll.strProdTypeG;

                // The external check runs for every product type except ThreeFour.
                if (ConstantsDll.strProdTypeG != ConstantsDll.ThreeFour)
                {
                    int exitCode = 0;
                    try
                    {
                        // Starts ConstantsDll.efl with no window and redirected standard output.
                        // Its arguments are "2", the e-mail, the licence and PRODUCTNAMEDIR,
                        // separated by spaces, and only its exit code is used.
                        var processInfo = new System.Diagnostics.ProcessStartInfo();


                        processInfo.CreateNoWindow = true;
                        processInfo.UseShellExecute = false;
                        // *** Redirect the output ***
                        processInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        processInfo.RedirectStandardOutput = true;
                        processInfo.FileName = ConstantsDll.efl;
                        System.IO.File.Exists(processInfo.FileName);

                        string cmdArgs = "2";
                        cmdArgs += " " + ConstantsDll.strEmailG + " " + ConstantsDll.strLicG + " " + ConstantsDll.PRODUCTNAMEDIR;
                        processInfo.Arguments = cmdArgs;

                        // Removing these variables stops the child process from inheriting the
                        // parent's runtime option and diagnostics settings.
                        processInfo.EnvironmentVariables.Remove("MONO_ENV_OPTIONS");
                        processInfo.EnvironmentVariables.Remove("DOTNET_EnableDiagnostics");
                        processInfo.EnvironmentVariables.Remove("COMPlus_EnableDiagnostics");

                        using (var process = System.Diagnostics.Process.Start(processInfo))
                        {
                            // Standard output is read to the end before waiting, so the child
                            // cannot block on a full output pipe while the parent waits for it to
                            // exit.
                            var result = process.StandardOutput.ReadToEnd().Trim();
                            process.WaitForExit();
                            try
                            {
                                process.WaitForExit();
                            }
                            catch
                            {

                            }
                            // If starting or reading the process throws, exitCode stays 0 and the
                            // product type is left as it was.
                            exitCode = process.ExitCode;
                        }

                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        LogDll.WriteErrorLog(" " + strError + " in VC.VWA0501009");
                    }

                    // A nonzero exit code calls ActivateLic(1, "", "") and sets the product type
                    // to "1". Both completion handlers test for "1" to show their extra notice,
                    // and the worker's log header tests for it to pick the product name.
                    if (exitCode != 0)
                    {
                        try
                        {
                            Constants.class1Obj.ActivateLic(1, "", "");
                        }
                        catch
                        {
                        }

                        ConstantsDll.strProdTypeG = "1";
                        strProductType = "1";
                    }

                }




                // ThreeFive hides activation, uses the standard title and removes the ThreeSeven
                // and ThreeEight export items. ThreeSix hides activation and uses the pro title.
                // Any other type shows the activation button and the demo title.
                if (strProductType == ConstantsDll.ThreeFive)
                {
                    ActLic.Enabled = false;
                    ActLic.Hidden = true;

                    SetWindowTitle(ConstantsDll.STANDARD_PRODUCTNAME);

                    PopupExportType.RemoveItem(ConstantsDll.ThreeSeven);
                    PopupExportType.RemoveItem(ConstantsDll.ThreeEight);
                    PopupExportType.SelectItem(0);

                }
                else if (strProductType == ConstantsDll.ThreeSix)
                {
                    ActLic.Enabled = false;
                    ActLic.Hidden = true;
                    SetWindowTitle(ConstantsDll.PRO_PRODUCTNAME);

                    PopupExportType.SelectItem(0);
                }
                else
                {
                    ActLic.Enabled = true;
                    ActLic.Hidden = false;
                    SetWindowTitle(ConstantsDll.PRODUCTNAMEDEMO);

                    PopupExportType.SelectItem(0);
                }

                // initFunc is called after the product-specific popup items have been removed, so
                // its SelectItem(0) picks from the reduced menu.
                initFunc();
            }
            catch (Exception es)
            {
                // If anything above fails, the activation button is left visible and enabled.
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.ViewWillAppear func");
                ActLic.Enabled = true;
                ActLic.Hidden = false;
            }
        }
        /// <summary>
        /// Resets the wizard to its starting state. It loads the encoded licence, creates the
        /// report folder under the Desktop, hides the IMAP, PDF, default-folder and
        /// destination-help controls, rebuilds the naming popup, clears counters and status texts,
        /// and points every destination at the Desktop. Most steps have their own try block, so one
        /// failing control or path leaves the rest of the reset in place.
        /// </summary>
        public void initFunc()
        {
            try
            {
                Constants.class1Obj.ReadEncodedLic();

                try
                {
                    string strInputUsrDoc = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    // Desktop, then FourZero, then PRODUCTNAMEDIR, joined with the ThreeNine
                    // separator. StopButtonClick and both completion handlers open the FiveSix
                    // folder inside this directory.
                    strInputUsrDoc = strInputUsrDoc + ConstantsDll.ThreeNine + ConstantsDll.FourZero;
                    strInputUsrDoc = strInputUsrDoc + ConstantsDll.ThreeNine + ConstantsDll.PRODUCTNAMEDIR;
                    if (!System.IO.Directory.Exists(strInputUsrDoc))
                    {
                        System.IO.Directory.CreateDirectory(strInputUsrDoc);
                    }
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF01");
                }

                try
                {
                    // The beside-the-source radio starts off and disabled. PopupExportTypeClick
                    // enables it again for the formats that allow it.
                    Tab3Box2Radio.State = NSCellStateValue.Off;
                    Tab3Box2Radio.Enabled = false;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF02");
                }


                try
                {
                    Tab3Box2THelp.Hidden = true;
                    Tab3Box2THelp.ToolTip = ConstantsDll.TAB3_TB_HELP_TEXT;
                    // Cleared here. PopupExportTypeClick sets it to 1 when FindThunderbirdPath
                    // returns ConstantsDll.FiveZero.
                    ConstantsDll.TBInstallFlag = 0;


                    SkipFile = false;
                    imapClient = null;

                    Tab3Box4.Hidden = true;
                    Tab3Box4Text.Hidden = true;
                    Tab3Box4EditEmail.Hidden = true;
                    Tab3Box4EditPassword.Hidden = true;
                    Tab3Box4TeaxPass.Hidden = true;
                    Tab3Box4TextEmail.Hidden = true;
                    Tab3Box4TextHost.Hidden = true;
                    Tab3Box4EditHost.Hidden = true;
                    Tab3Box4TextPort.Hidden = true;
                    Tab3Box4EditPort.Hidden = true;
                    // The port field starts with the default text ConstantsDll.FourOne, so the
                    // IMAP check in NextButtonClick passes for the port unless the user clears it.
                    Tab3Box4EditPort.StringValue = ConstantsDll.FourOne;


                    ComboExportType.Hidden = true;

                    IMAPEmail = "";
                    IMAPPass = "";
                    IMAPHost = "";
                    IMAPPort = "";
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF03");
                }

                try
                {
                    BackButton.Enabled = false;
                    BackButton.Hidden = true;
                    StopButton.Hidden = true;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF04");
                }




                //          Initalization of Main page start
                try
                {
                    // Gives the first tab a new, empty row list. The table is rebound to it the
                    // next time a file or folder is added or removed.
                    Tab1DataSourceObj = new Tab1TableDataSource();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF05");
                }
                try
                {
                    // Returns the wizard to the first tab.
                    TabView.Select(TabView.Items[0]);
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF06");
                }

                try
                {
                    ComboExportType.Hidden = true;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF07");
                }

                try
                {
                    PopupExportType.SelectItem(0);
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF08");
                }

                try
                {
                    ComboNameCon.Hidden = true;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF09");
                }

                try
                {
                    // The order of these items is an index contract with the save helpers.
                    // SelectedNamingCon is IndexOfSelectedItem, so "Subject + Date (dd-mm-yyyy)"
                    // is 0 and "Original Name" is 10. The popup starts disabled until
                    // PopupExportTypeClick enables it.
                    PopupNameCon.RemoveAllItems();
                    PopupNameCon.AddItem("Subject + Date (dd-mm-yyyy)");
                    PopupNameCon.AddItem("From + Subject + Date (yyyy-mm-dd)");
                    PopupNameCon.AddItem("From + Subject + Date (dd-mm-yyyy)");
                    PopupNameCon.AddItem("Date (dd-mm-yyyy) + From + Subject");
                    PopupNameCon.AddItem("Date (yyyy-mm-dd hh:mm:ss) + From + Subject");
                    PopupNameCon.AddItem("Date (yyyy-mm-dd-hhmm)");
                    PopupNameCon.AddItem("From + Date(yyyy-mm-dd-hhmm)");
                    PopupNameCon.AddItem("Date (mm-dd-yyyy) + Subject + From");
                    PopupNameCon.AddItem("Date(yyyy-mm-dd) + From + Subject");
                    PopupNameCon.AddItem("Auto Increment");
                    PopupNameCon.AddItem("Original Name");
                    PopupNameCon.SelectItem(0);
                    PopupNameCon.Enabled = false;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF10");
                }

                //          Initalization of Main page end


                //        Global Initalization of all variable start
                try
                {
                    // Progress and counter fields go back to zero. ThreadInitializaion resets the
                    // worker's lists again at the start of each export.
                    strDestFilePathForDisplay = "";
                    StopFlag = false;
                    FirstProgressBar.Hidden = true;
                    Tab2WaitCursor.Hidden = true;
                    ProgressValue = 0;
                    Progress = 0;
                    iExportType = 0;

                    SelectedNamingCon = 0;
                    iFileCountForDispaly = 0;
                    IntermediateProgressValue = 0;
                    IntermediateProgress = 0;

                    ProgressValue = 0;
                    Progress = 0;
                    iExportType = 0;

                    SelectedNamingCon = 0;
                    iFileCountForDispaly = 0;
                    IntermediateProgressValue = 0;
                    IntermediateProgress = 0;

                    iTotMsgFilesCount = 0;
                    iTotFoldersCount = 0;
                    iCurFoldersCount = 0;

                    Tab4StatusText.StringValue = "";
                    Tab4StatusText2.StringValue = "";
                    Tab4StatusText3.StringValue = "";
                    Tab4FileStatusUpdateStr = "";
                    Tab4FolderStatusUpdateStr = "";
                    Tab4FolderCountStatusUpdateStr = "";
                    Tab4FilesCountStatusUpdateStr = "";
                    iCurConvertedMsgFilesPerFolder = 0;

                    viewDisappeared = false;
                    strExpString = " ";
                    Tab2StopFlag = 0;
                    Tab2StatusUpdateStr = "";

                    StopFlag = false;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF11");
                }

                try
                {
                    // A fresh report row list. NextButtonClick clears it again before each run.
                    Tab4DataSourceObj = new Tab4TableDataSource();
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF12");
                }


                //        Global Initalization of all variable end

                //        tab1	initalization start
                try
                {
                    Tab4DataSourceObj = new Tab4TableDataSource();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF13");
                }

                //        tab1	initalization end

                //        tab2	initalization start
                try
                {
                    FirstProgressBar.Hidden = true;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF14");
                }


                //        tab2	initalization end

                //        tab3	initalization start

                try
                {
                    Tab2WaitCursor.Hidden = true;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF15");
                }

                try
                {
                    // The Desktop is the default for both the field and strDestFilePathTab3. They
                    // must agree, because NextButtonClick checks the field but builds the path
                    // from strDestFilePathTab3.
                    DestPathField.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF16");
                }

                try
                {
                    strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF17");
                }

                try
                {
                    // strTempFolder also starts at the Desktop, and its length is kept in
                    // strTempFolderLen.
                    strTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    strTempFolderLen = strTempFolder.Length;
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF18");
                }

                try
                {
                    // The PDF attachment options stay hidden, disabled and off until the
                    // ThreeSeven export title is picked.
                    Tab3PdfAtt.Enabled = false;
                    Tab3PdfAtt.Hidden = true;
                    bTab3PdfAttFlag = false;
                    Tab3PdfAtt.State = NSCellStateValue.Off;

                    Tab3PdfSaveAtt.Enabled = false;
                    Tab3PdfSaveAtt.Hidden = true;
                    bTab3PdfAttSaveFlag = false;
                    Tab3PdfSaveAtt.State = NSCellStateValue.Off;
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF1801");
                }

                try
                {
                    // CheckDefault starts off and hidden. PopupExportTypeClick shows it again only
                    // for the ThreeEight title.
                    bDefaultFolder = false;
                    CheckDefault.State = NSCellStateValue.Off;
                    CheckDefault.Hidden = true;
                }
                catch(Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in VC.IF201");
                }

                //        tab3	initalization end
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.IF19 func");
            }
        }

        /// <summary>
        /// Adds a ResizableHeaderView along the top edge and a solid-coloured footer along the
        /// bottom of the view. If a header is already among the subviews, the call returns without
        /// adding anything.
        /// </summary>
        private void ConfigureResizableHeaderAndFooter()
        {
            try
            {
                if (View.Subviews.OfType<ResizableHeaderView>().Any())
                {
                    return;
                }

                // Header and footer heights in points. AppKit's origin is at the bottom-left, so
                // the header's y is bounds.Y + Height - 98; for a 595-point view that is 497.
                nfloat headerHeight = 98;
                nfloat footerHeight = 65;
                CGRect bounds = View.Bounds;

                // WidthSizable with MinYMargin keeps the header stretched across and pinned to the
                // top as the window grows. The footer uses MaxYMargin, which pins it to the
                // bottom.
                ResizableHeaderView header = new ResizableHeaderView(new CGRect(bounds.X, bounds.Y + bounds.Height - headerHeight, bounds.Width, headerHeight))
                {
                    AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin
                };
                header.MenuItemClicked += HandleHeaderMenuItemClick;

                NSView footer = new NSView(new CGRect(bounds.X, bounds.Y, bounds.Width, footerHeight))
                {
                    WantsLayer = true,
                    AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxYMargin
                };
                footer.Layer.BackgroundColor = NSColor.FromRgb(5, 122, 236).CGColor;

                // The footer is inserted behind the first existing subview so the designed content
                // draws over it. The header is added last so it draws above everything else.
                NSView firstSubview = View.Subviews.FirstOrDefault();
                if (firstSubview != null)
                {
                    View.AddSubview(footer, NSWindowOrderingMode.Below, firstSubview);
                }
                else
                {
                    View.AddSubview(footer);
                }

                View.AddSubview(header);
            }
            catch (Exception es)
            {
                // Only es.Message is logged here, without the stack trace that the other handlers
                // include.
                Log.WriteErrorLog(" Resizable header/footer setup failed: " + es.Message);
            }
        }

        /// <summary>
        /// Maps the index the header reports, which is the button's position in
        /// ConstantsDll.titles, to an action: 0 help URL, 1 support URL, 2 About dialog segue, 3
        /// buy URL, 4 open the run log. Any other index does nothing.
        /// </summary>
        private void HandleHeaderMenuItemClick(int itemIndex)
        {
            try
            {
                switch (itemIndex)
                {
                    case 0:
                        OpenHeaderUrl(ConstantsDll.HELPURL);
                        break;
                    case 1:
                        OpenHeaderUrl(ConstantsDll.SUPPORTURL);
                        break;
                    case 2:
                        PerformSegue("AbtModalSegue", this);
                        break;
                    case 3:
                        OpenHeaderUrl(ConstantsDll.BUYURL);
                        break;
                    case 4:
                        // Path.Combine builds Desktop, PRODUCTROOTDIR, PRODUCTNAMEDIR and
                        // SavingLog.txt. If the file does not exist, the click is ignored.
                        string strLogFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, "SavingLog.txt");
                        if (System.IO.File.Exists(strLogFile))
                        {
                            NSWorkspace.SharedWorkspace.OpenFile(strLogFile);
                        }
                        break;
                }
            }
            catch (Exception es)
            {
                Log.WriteErrorLog(" Header menu action failed: " + es.Message);
            }
        }

        /// <summary>
        /// Opens a URL with its default handler. A null, empty or blank string is ignored, and so
        /// is one that NSUrl.FromString cannot parse and returns null for.
        /// </summary>
        private static void OpenHeaderUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            NSUrl nsUrl = NSUrl.FromString(url);
            if (nsUrl != null)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
            }
        }

        /// <summary>
        /// Creates the scan tree's root before the base call, then adds the header and footer and
        /// shrinks the export menu icons.
        /// </summary>
        public override void ViewDidLoad()
        {
            try
            {
                // The root uses ConstantsDll.FourTwo for its text fields and 101 as its first
                // number. FillDataforTab2 gives top-level nodes Nid 101 and Pids from 102, and
                // GetSelectedItems recognises the root by the FourTwo name.
                nodeTree = new Node(ConstantsDll.FourTwo, ConstantsDll.FourTwo, ConstantsDll.FourTwo, 101, 0, 0, 0, 0, ConstantsDll.FourTwo);
                nodeTreeRoot = nodeTree;
                nodeTree.Parent = null;
                // With State 2, GetSelectedItems goes on into the root's children. A root in State
                // 1 would make it collect nothing.
                nodeTree.State = 2;

                base.ViewDidLoad();

                ConfigureResizableHeaderAndFooter();
                NormalizeDestinationMenuIconSizes();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.ViewDidLoad func");
            }
        }

        /// <summary>
        /// Sets the hosting window's title. If the view has no window yet, the exception is caught
        /// and logged and the title stays as it was.
        /// </summary>
        public void SetWindowTitle(string strTitle)
        {
            try
            {
                View.Window.Title = strTitle;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.SetWindowTitle func");
            }
        }

        /// <summary>
        /// Gives each export-type menu item that has an image an 18 by 18 copy of it. Nothing
        /// happens before the outlet is connected.
        /// </summary>
        private void NormalizeDestinationMenuIconSizes()
        {
            if (PopupExportType == null)
            {
                return;
            }

            CGSize iconSize = new CGSize(18, 18);
            for (nint i = 0; i < PopupExportType.ItemCount; i++)
            {
                NSMenuItem menuItem = PopupExportType.ItemAtIndex(i);
                if (menuItem?.Image != null)
                {
                    // The image is copied first, so resizing does not change an image object that
                    // other users of the same named image may share.
                    NSImage resizedImage = menuItem.Image.Copy() as NSImage;
                    if (resizedImage != null)
                    {
                        resizedImage.Size = iconSize;
                        menuItem.Image = resizedImage;
                    }
                }
            }
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        /// <summary>
        /// Connects the two modal dialogs. The licence dialog gets this controller as Presentor and
        /// reports through HideActButton; the About dialog only gets Presentor. Other segue
        /// identifiers go to the base call alone.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            switch (segue.Identifier)
            {
                case "LicModalSegue":
                    var licDlg = segue.DestinationController as ActivateLicDlg;
                    licDlg.HideActButton += OnHideActButton;
                    licDlg.Presentor = this;
                    break;
                case "AbtModalSegue":
                    var aboutDlg = segue.DestinationController as AboutUsDlg;
                    aboutDlg.Presentor = this;
                    break;
            }
        }

        /// <summary>
        /// Runs when the licence dialog raises HideActButton. It re-reads the licence globals with
        /// TwentyOne and applies the same product-type rules as ViewWillAppear to the button, title
        /// and popup. It does not run the external check and does not reset the popup selection.
        /// </summary>
        private void OnHideActButton(object sender, EventArgs e)
        {
            ActLic.Hidden = true;

            if (Constants.class1Obj.TwentyOne(ref ConstantsDll.strProdTypeG, ref ConstantsDll.strEmailG, ref ConstantsDll.strLicG) != 0)
            {
                ConstantsDll.strProdTypeG = ConstantsDll.ThreeFour;
                strProductType = ConstantsDll.ThreeFour;
            }

            strProductType = ConstantsDll.strProdTypeG;

            if (strProductType == ConstantsDll.ThreeFive)
            {
                ActLic.Enabled = false;
                ActLic.Hidden = true;
                SetWindowTitle(ConstantsDll.STANDARD_PRODUCTNAME);

                PopupExportType.RemoveItem(ConstantsDll.ThreeSeven);
                PopupExportType.RemoveItem(ConstantsDll.ThreeEight);
            }
            else if (strProductType == ConstantsDll.ThreeSix)
            {
                ActLic.Enabled = false;
                ActLic.Hidden = true;
                SetWindowTitle(ConstantsDll.PRO_PRODUCTNAME);
            }
            else
            {
                ActLic.Enabled = true;
                ActLic.Hidden = false;
                SetWindowTitle(ConstantsDll.PRODUCTNAMEDEMO);
            }
        }

        /// <summary>
        /// Steps back one tab and restores that tab's buttons. Each branch returns after switching,
        /// so no later check runs against the tab just selected. The export worker calls this with
        /// a null sender while the fourth tab is shown after a failed IMAP connection, which lands
        /// on the third tab.
        /// </summary>
        [Action("BackButtonClick:")]
        void BackButtonClick(NSObject sender)
        {
            try
            {
                if (TabView.Selected == Tab2)
                {
                    TabView.Select(TabView.Items[0]);

                    BackButton.Enabled = false;
                    BackButton.Hidden = true;
                    StopButton.Hidden = true;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                    NextButton.Title = ConstantsDll.FiveThree;
                    Tab2StopButton.Enabled = true;
                    Tab2StopFlag = 0;

                    // Emptying NodeList and reloading clears the outline. Coming forward again
                    // from the first tab starts a new scan.
                    nodeTree.NodeList.Clear();
                    Tab2OutlineView.ReloadData();
                    return;
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.BackButtonClick01 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
                return;
            }

            try
            {
                if (TabView.Selected == Tab3)
                {
                    TabView.Select(TabView.Items[1]);

                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Hidden = true;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                    NextButton.Title = ConstantsDll.FiveThree;
                    return;
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.BackButtonClick02 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
                return;
            }

            try
            {
                if (TabView.Selected == Tab4)
                {
                    TabView.Select(TabView.Items[2]);

                    // On the third tab, NextButton gets the FiveFour title and StopButton is set
                    // back to FiveFive, the title StopButtonClick treats as a stop request.
                    NextButton.Title = ConstantsDll.FiveFour;
                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Hidden = true;
                    StopButton.Title = ConstantsDll.FiveFive;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.BackButtonClick03 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Lets the user pick one folder and stores it in both DestPathField and
        /// strDestFilePathTab3. If anything throws, an alert is shown and both fall back to the
        /// Desktop.
        /// </summary>
        [Action("BrowseButtonClick:")]
        void BrowseButtonClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = false;
                openPanel.AllowsMultipleSelection = false;
                openPanel.CanChooseDirectories = true;
                if (openPanel.RunModal() == (long)NSModalResponse.OK)
                {
                    string directoryToStoreFiles = openPanel.Url.Path;
                    DestPathField.StringValue = directoryToStoreFiles;
                    strDestFilePathTab3 = directoryToStoreFiles;
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in BrowseButtonClick func");
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "Error003: Error occured during destination folder selection. " + strError + " Desktop has been set as a destination folder.",
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };

                alert.RunModal();
                // Both values are reset together, because NextButtonClick validates the field but
                // builds the output path from strDestFilePathTab3.
                DestPathField.StringValue = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                strDestFilePathTab3     = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            }
        }

        /// <summary>
        /// UseShellExecute hands the URL to the system's default handler instead of trying to run
        /// it as a program.
        /// </summary>
        [Action("BuyButtonClick:")]
        void BuyButtonClick(NSObject sender)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.BUYURL) { UseShellExecute = true });

            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.BuyBottonClick func");
            }
        }

        /// <summary>
        /// Mirrors the checkbox into the global ConstantsDll.iECCheck as 1 or 0, for code that
        /// reads it from there.
        /// </summary>
        [Action("ECCheckClick:")]
        void ECCheckClick(NSObject sender)
        {
            if (ECCheck.State == NSCellStateValue.On)
            {
                ConstantsDll.iECCheck = 1;
            }
            else
            {
                ConstantsDll.iECCheck = 0;
            }
        }

        [Action("HelpButtonClick:")]
        void HelpButtonClick(NSObject sender)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.HELPURL) { UseShellExecute = true });
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.HelpButtonClick func");
            }
        }

        /// <summary>
        /// Advances the wizard. From the first tab it checks for input, shows a busy cursor and
        /// starts the scan worker. From the second it flattens the checked nodes with
        /// GetSelectedItems. From the third it validates either the IMAP fields or the destination,
        /// copies options into fields, computes strDestFilePath and starts the export worker. The
        /// first two branches return after switching, because otherwise the next check would match
        /// the tab just selected.
        /// </summary>
        [Action("NextButtonClick:")]
        void NextButtonClick(NSObject sender)
        {
            try
            {


                if (TabView.Selected == Tab1)
                {
                    if(Tab1DataSourceObj.Tab1TableList.Count == 0)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            MessageText = "You have not selected any files or folders.",
                            Icon = NSImage.ImageNamed(NSImageName.Caution)
                        };

                        alert.RunModal();
                        return;
                    }

                    NextButton.Enabled = false;
                    Tab2WaitCursor.Hidden = false;
                    // The scan worker later stops this cursor. It enables NextButton only when
                    // FillDataforTab2 returns 0, so an error or an empty scan leaves the user
                    // unable to go on.
                    Tab2ShowBusyCursor();

                    TabView.Select(TabView.Items[1]);

                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Enabled = true;
                    StopButton.Hidden = true;
                    NextButton.Enabled = false;
                    NextButton.Hidden = false;
                    NextButton.Title = ConstantsDll.FiveThree;

                    // FillDataforTab2 runs off the main thread, and its outline and label updates
                    // are queued with BeginInvokeOnMainThread.
                    BackgroundWorker bkThreadTab1Next = new BackgroundWorker();
                    bkThreadTab1Next.DoWork += new DoWorkEventHandler(bkThreadTab1Next_DoWork);
                    bkThreadTab1Next.RunWorkerAsync();
                    return;
                }
            }
            catch(Exception es)
            {
                Tab2StopBusyCursor();
                NextButton.Enabled = true;
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.NextButtonClick01 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
                return;
            }

            try
            {
                if (TabView.Selected == Tab2)
                {

                    // The lists are rebuilt from the tree each time the second tab is left, so
                    // going back and forward between tabs two and three does not duplicate entries
                    // in them.
                    inputListFin.Clear();
                    inputListFolder.Clear();
                    inputListFinRoot.Clear();
                    inputListDir.Clear();
                    TotFilesPerFolderCountList.Clear();
                    GetSelectedItems(nodeTree);

                    // No checked node with files means there is nothing to convert. This check
                    // also keeps the division for ProgressValue on the third tab away from a zero
                    // count.
                    if (inputListFin.Count <= 0)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Warning,
                            MessageText = "You have not selected any files or folders.",
                            Icon = NSImage.ImageNamed(NSImageName.Caution)
                        };

                        alert.RunModal();
                        return;
                    }

                    TabView.Select(TabView.Items[2]);

                    BackButton.Enabled = true;
                    BackButton.Hidden = false;
                    StopButton.Hidden = true;
                    NextButton.Enabled = true;
                    NextButton.Hidden = false;
                    NextButton.Title = ConstantsDll.FiveFour;
                    return;
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);

                Log.WriteErrorLog(" " + strError + " in VC.NextButtonClick02 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
                return;
            }

            try
            {
                if (TabView.Selected == Tab3)
                {
                    // The report table is emptied and rebound before a run, so rows from an
                    // earlier run do not remain.
                    Tab4DataSourceObj.Tab4TableList.Clear();
                    Tab4Table.DataSource = Tab4DataSourceObj;
                    Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                    Tab4Table.ReloadData();


                    // ThreeEight is the title that shows the IMAP box. For it, the four fields are
                    // checked in the order e-mail, password, host, port, and the first empty one
                    // is reported. Any other title only needs a non-empty destination field.
                    if (PopupExportType.SelectedItem.Title == ConstantsDll.ThreeEight)
                    {
                        if (Tab3Box4EditEmail.StringValue.Length == 0)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "You have not entered IMAP email address.",
                            };

                            alert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPassword.StringValue.Length == 0)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "You have not entered IMAP password.",
                            };

                            alert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditHost.StringValue.Length == 0)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "You have not entered IMAP host.",
                            };

                            alert.RunModal();
                            return;
                        }
                        if (Tab3Box4EditPort.StringValue.Length == 0)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "You have not entered IMAP port.",
                            };

                            alert.RunModal();
                            return;
                        }

                        // Trimming only happens here, after the emptiness checks. A field holding
                        // only spaces therefore passes the check and becomes an empty setting.
                        IMAPEmail = Tab3Box4EditEmail.StringValue.Trim();
                        IMAPPass = Tab3Box4EditPassword.StringValue.Trim();
                        IMAPHost = Tab3Box4EditHost.StringValue.Trim();
                        IMAPPort = Tab3Box4EditPort.StringValue.Trim();
                    }
                    else
                    {
                        if (DestPathField.StringValue.Length == 0)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                MessageText = "You have not selected destination path.",
                                Icon = NSImage.ImageNamed(NSImageName.Caution)
                            };

                            alert.RunModal();
                            return;
                        }
                    }

                    TabView.Select(TabView.Items[3]);

                    FirstProgressBar.Hidden = false;
                    FirstProgressBar.StartAnimation(this);
                    BackButton.Enabled = false;
                    BackButton.Hidden = false;
                    StopButton.Hidden = false;
                    StopButton.Enabled = true;
                    NextButton.Enabled = false;
                    NextButton.Hidden = true;
                    // The bar, the file counter and the status text start from zero for the run.
                    Tab4ProgressBar.DoubleValue = 0;
                    Tab4FileCount.DoubleValue = 0;
                    Tab4StatusText.StringValue = "";
                    Progress = 0;
                    IntermediateProgress = 0;
                    // Each selected item gets an equal share of ConstantsDll.SixZero. inputListFin
                    // cannot be empty here, because the second tab refused to continue without
                    // selections.
                    ProgressValue = ConstantsDll.SixZero / inputListFin.Count;

                    if (Tab3PdfAtt.State == NSCellStateValue.On)
                    {
                        bTab3PdfAttFlag = true;
                    }
                    else
                    {
                        bTab3PdfAttFlag = false;
                    }

                    if (Tab3PdfSaveAtt.State == NSCellStateValue.On)
                    {
                        bTab3PdfAttSaveFlag = true;
                    }
                    else
                    {
                        bTab3PdfAttSaveFlag = false;
                    }

                    // Turns the popup title into the numeric format code that the worker and the
                    // completion handlers branch on.
                    iExportType = Constants.class1Obj.GetSelectedExportType(PopupExportType.SelectedItem.Title);

                    try
                    {
                        if (CheckDefault.State == NSCellStateValue.On)
                        {
                            bDefaultFolder = true;
                        }
                        else
                        {
                            bDefaultFolder = false;
                        }
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in VC.NBC.099");
                    }


                    // Options are copied into fields because the worker reads fields, not
                    // controls, from its background thread.
                    SelectedNamingCon = (int)PopupNameCon.IndexOfSelectedItem;
                    StopFlag = false;

                    // GetDateTimeFormats returns the current time in many standard patterns. Entry
                    // 15 becomes the run's folder and file name stamp here, and the worker takes
                    // the same entry again for its own names.
                    string[] DateString = DateTime.Now.GetDateTimeFormats();
                    string dirSaveDat = DateString[15];

                    // With the radio enabled, off means a new date-stamped subfolder under the
                    // base, and on means writing into the base itself with radioFlag 1. With the
                    // radio disabled, only the FourFour, FourSix, FourFive and TenNine titles get
                    // the dated subfolder.
                    if (Tab3Box2Radio.Enabled)
                    {
                        if (Tab3Box2Radio.State == NSCellStateValue.Off)
                        {
                            strDestFilePath = strDestFilePathTab3 + ConstantsDll.ThreeNine + dirSaveDat;
                            radioFlag = 0;
                        }
                        else
                        {
                            strDestFilePath = strDestFilePathTab3;
                            radioFlag = 1;
                        }
                    }
                    else
                    {
                        radioFlag = 0;
                        if (PopupExportType.SelectedItem.Title == ConstantsDll.FourFour || PopupExportType.SelectedItem.Title == ConstantsDll.FourSix || PopupExportType.SelectedItem.Title == ConstantsDll.FourFive || PopupExportType.SelectedItem.Title == ConstantsDll.TenNine)
                        {
                            strDestFilePath = strDestFilePathTab3 + ConstantsDll.ThreeNine + dirSaveDat;
                        }
                        else
                        {
                            strDestFilePath = strDestFilePathTab3;
                        }
                    }


                    // No folder is created here for the ThreeEight and FourSeven titles. For the
                    // others, if CreateDirectory fails the run falls back to the undated base
                    // path.
                    if (PopupExportType.SelectedItem.Title != ConstantsDll.ThreeEight && PopupExportType.SelectedItem.Title != ConstantsDll.FourSeven)
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(strDestFilePath);
                        }
                        catch (Exception es)
                        {
                            string strError = string.Format("{0} exception caught", es);
                            Log.WriteErrorLog(" " + strError + " in VC.NextButtonClick03 func");

                            strDestFilePath = strDestFilePathTab3;
                        }
                    }

                    // A global flag for code outside this class, taken from the checkbox on every
                    // run.
                    if (Tab3PdfMID.State == NSCellStateValue.On)
                    {
                        ConstantsDll.MIDFlag = true;
                    }
                    else
                    {
                        ConstantsDll.MIDFlag = false;
                    }

                    // The display path is fixed before the worker starts. Only the format 9 setup
                    // in the worker replaces it.
                    strDestFilePathForDisplay = strDestFilePath;

                    // The close button stays hidden while the worker runs. OnExportComplete,
                    // OnExportCompleteInCaseOfError and the IMAP failure path show it again.
                    HideXButton();

                    BackgroundWorker bkThreadTab4Next = new BackgroundWorker();
                    bkThreadTab4Next.DoWork += new DoWorkEventHandler(bkThreadTab4Next_DoWork);
                    bkThreadTab4Next.RunWorkerAsync();

                }
            }
            catch (Exception es)
            {
                HideFirstProgressBar();
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.NextButtonClick04 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();

            }

        }


        /// <summary>
        /// Reconfigures the options tab for the chosen export title. It first shows the destination
        /// controls and hides the IMAP, EC, PDF, CheckDefault and MID controls, then enables
        /// title-specific ones. It finally resets the destination, to the Desktop or to
        /// FindThunderbirdPath's result for FourSeven, so a path chosen for another format does not
        /// carry over.
        /// </summary>
        [Action("PopupExportTypeClick:")]
        void PopupExportTypeClick(NSObject sender)
        {
            try
            {
                Tab3Box2.Hidden = false;
                Tab3Box2DestText.Hidden = false;
                Tab3Box2DestEdit.Hidden = false;
                Tab3Box2Radio.Enabled = true;
                Tab3Box2DestBrowseButton.Hidden = false;
                Tab3Box3.Hidden = false;
                Tab3Box3C2.Hidden = false;
                Tab3Box3Text.Hidden = false;

                Tab3Box4.Hidden = true;
                Tab3Box4EditEmail.Hidden = true;
                Tab3Box4EditPassword.Hidden = true;
                Tab3Box4TeaxPass.Hidden = true;
                Tab3Box4TextEmail.Hidden = true;
                Tab3Box4Text.Hidden = true;
                Tab3Box4TextHost.Hidden = true;
                Tab3Box4EditHost.Hidden = true;
                Tab3Box4TextPort.Hidden = true;
                Tab3Box4EditPort.Hidden = true;

                Tab3Box2Radio.Enabled = true;

                ECCheck.Hidden = true;
                ECCheckLabel.Hidden = true;

                Tab3PdfAtt.Hidden = true;
                Tab3PdfSaveAtt.Hidden = true;

                CheckDefault.Hidden = true;
                Tab3PdfMID.Hidden = true;


                // FourFour, FourFive, FourSix, FourSeven and, further down, TenNine disable both
                // naming and the beside-the-source radio. A disabled radio makes NextButtonClick
                // use its radio-disabled path rules for them.
                if (PopupExportType.SelectedItem.Title == ConstantsDll.FourFour)
                {
                    PopupNameCon.Enabled = false;
                    Tab3Box2Radio.Enabled = false;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.FourFive)
                {
                    PopupNameCon.Enabled = false;
                    Tab3Box2Radio.Enabled = false;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.FourSix)
                {
                    PopupNameCon.Enabled = false;
                    Tab3Box2Radio.Enabled = false;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.FourSeven)
                {
                    PopupNameCon.Enabled = false;
                    Tab3Box2Radio.Enabled = false;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.ThreeEight)
                {
                    // For ThreeEight the destination and option boxes give way to the IMAP box,
                    // and the radio is switched off and disabled, so radioFlag ends up 0.
                    Tab3Box2.Hidden = true;
                    Tab3Box2DestText.Hidden = true;
                    Tab3Box2DestEdit.Hidden = true;
                    Tab3Box2Radio.Enabled = false;
                    Tab3Box2Radio.State = NSCellStateValue.Off;

                    Tab3Box2DestBrowseButton.Hidden = true;

                    Tab3Box3.Hidden = true;
                    Tab3Box3C2.Hidden = true;
                    Tab3Box3Text.Hidden = true;

                    Tab3Box4.Hidden = false;
                    Tab3Box4Text.Hidden = false;
                    Tab3Box4EditEmail.Hidden = false;
                    Tab3Box4EditPassword.Hidden = false;
                    Tab3Box4TeaxPass.Hidden = false;
                    Tab3Box4TextEmail.Hidden = false;
                    Tab3Box4TextHost.Hidden = false;
                    Tab3Box4EditHost.Hidden = false;
                    Tab3Box4TextPort.Hidden = false;
                    Tab3Box4EditPort.Hidden = false;

                    CheckDefault.Hidden = false;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.ThreeSeven)
                {
                    ECCheck.Hidden = false;
                    ECCheckLabel.Hidden = false;
                    PopupNameCon.Enabled = true;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.FourEight)
                {
                    ECCheck.Hidden = false;
                    ECCheckLabel.Hidden = false;
                    PopupNameCon.Enabled = true;
                }
                else if (PopupExportType.SelectedItem.Title == ConstantsDll.FourNine)
                {
                    ECCheck.Hidden = false;
                    ECCheckLabel.Hidden = false;
                    PopupNameCon.Enabled = true;
                }
                else
                {
                    PopupNameCon.Enabled = true;
                }


                // FindThunderbirdPath returns ConstantsDll.FiveZero when it finds nothing. Then
                // TBInstallFlag is set, the path is cleared and the help button and an alert are
                // shown. The empty field makes NextButtonClick refuse to continue until a folder
                // is browsed.
                if (PopupExportType.SelectedItem.Title == ConstantsDll.FourSeven)
                {
                    string TBPath = Constants.class1Obj.FindThunderbirdPath();

                    if (TBPath != ConstantsDll.FiveZero)
                    {
                        strDestFilePathTab3 = TBPath;
                        DestPathField.StringValue = TBPath;
                        Tab3Box2THelp.Hidden = true;
                    }
                    else
                    {
                        ConstantsDll.TBInstallFlag = 1;

                        DestPathField.StringValue = "";
                        Tab3Box2THelp.Hidden = false;
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Warning,
                                MessageText = ConstantsDll.TAB3_TB_HELP_TEXT,
                                Icon = NSImage.ImageNamed(NSImageName.Caution)
                            };

                            alert.RunModal();
                        }
                    }
                }
                else
                {
                    Tab3Box2THelp.Hidden = true;
                    strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    DestPathField.StringValue = strDestFilePathTab3;
                }
                

                // The PDF attachment and MID options appear for ThreeSeven. MID alone also appears
                // for FourEight, FourNine and ElevenOne.
                if (PopupExportType.SelectedItem.Title == ConstantsDll.ThreeSeven)
                {
                    Tab3PdfAtt.Hidden = false;
                    Tab3PdfAtt.Enabled = true;
                    Tab3PdfSaveAtt.Hidden = false;
                    Tab3PdfSaveAtt.Enabled = true;
                    Tab3PdfMID.Hidden = false;
                }

                if (PopupExportType.SelectedItem.Title == ConstantsDll.FourEight || PopupExportType.SelectedItem.Title == ConstantsDll.FourNine || PopupExportType.SelectedItem.Title == ConstantsDll.ElevenOne)
                {
                    Tab3PdfMID.Hidden = false;
                }

                // TenNine is checked after the general branches above, so its disabling of naming
                // and the radio overrides the "else" branch that enabled naming.
                if (PopupExportType.SelectedItem.Title == ConstantsDll.TenNine)
                {
                    PopupNameCon.Enabled = false;
                    Tab3Box2Radio.Enabled = false;
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.PETC.001");
            }
        }

        /// <summary>
        /// The same button first stops a run and later opens the report. Only two titles act:
        /// FiveFive asks for confirmation, and the literal "Show Report" opens the FiveSix folder
        /// inside the product directory that initFunc creates.
        /// </summary>
        [Action("StopButtonClick:")]
        void StopButtonClick(NSObject sender)
        {
            try
            {
                if (StopButton.Title == ConstantsDll.FiveFive)
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = "Are you sure, you want to stop ?",
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Aborted"
                    };
                    alert.AddButton("Ok");
                    alert.AddButton("Cancel");
                    // The first button is "Ok". The worker reads StopFlag between files and
                    // folders, so stopping is not immediate.
                    if (alert.RunModal() == (long)NSAlertButtonReturn.First)
                    {
                        StopFlag = true;
                    }
                }
                else if (StopButton.Title == "Show Report")
                {
                    string strDestViewFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + ConstantsDll.ThreeNine + ConstantsDll.FourZero + ConstantsDll.ThreeNine + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.ThreeNine + ConstantsDll.FiveSix;
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strDestViewFolderPath) { UseShellExecute = true });
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.T4StopButtonClick func");
            }
        }

        [Action("SuportBottonClick:")]
        void SuportBottonClick(NSObject sender)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.SUPPORTURL) { UseShellExecute = true });

            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.SuportBottonClick func");
            }
        }

        /// <summary>
        /// Adds chosen files of type ConstantsDll.FiveOne, the same ending the export loop filters
        /// on. Paths that FindFileInInputList already finds in inputList are skipped. Each path
        /// added gets a row, keeping inputList and the rows index-aligned.
        /// </summary>
        [Action("Tab1AddFilesClick:")]
        void Tab1AddFilesClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = true;
                openPanel.AllowsMultipleSelection = true;
                openPanel.CanChooseDirectories = false;
                string[] fileTypes = new string[1];
                fileTypes[0] = ConstantsDll.FiveOne;
                openPanel.AllowedFileTypes = fileTypes;

                if (openPanel.RunModal() == (long)NSModalResponse.OK)
                {
                    foreach (NSUrl url in openPanel.Urls)
                    {
                        string strFile = url.Path;
                        // The duplicate test runs against inputList, not the rows, so both lists
                        // must keep the same entries in the same order.
                        if (!Constants.class1Obj.FindFileInInputList(strFile, inputList))
                        {
                            inputList.Add(strFile);
                            Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(strFile));
                        }
                    }

                    Tab1Table.DataSource = Tab1DataSourceObj;
                    Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    Tab1Table.ReloadData();
                }
            }
            catch (NullReferenceException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFilesClick01 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
            }
            catch (ArgumentNullException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFilesClick02 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFilesClick03 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = strError
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Adds folders. The stored path has ConstantsDll.FiveSeven appended so FillDataforTab2 can
        /// tell it from a file, while the row shows the plain path.
        /// </summary>
        [Action("Tab1AddFolderClick:")]
        void Tab1AddFolderClick(NSObject sender)
        {
            try
            {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                openPanel.CanChooseFiles = false;
                openPanel.AllowsMultipleSelection = true;
                openPanel.CanChooseDirectories = true;

                if (openPanel.RunModal() == (long)NSModalResponse.OK)
                {
                    foreach (NSUrl url in openPanel.Urls)
                    {
                        string strFolder = url.Path;
                        string strDisplayFolder = strFolder;
                        // The duplicate check runs on the marked path, so choosing the same folder
                        // twice keeps one entry, and a file path can never equal a folder entry.
                        strFolder += ConstantsDll.FiveSeven;
                        if (!Constants.class1Obj.FindFileInInputList(strFolder, inputList))
                        {
                            inputList.Add(strFolder);
                            Tab1DataSourceObj.Tab1TableList.Add(new Tab1Table(strDisplayFolder));
                        }
                    }

                    Tab1Table.DataSource = Tab1DataSourceObj;
                    Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                    Tab1Table.ReloadData();
                }
            }
            catch (NullReferenceException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFolderClick01 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
            catch (ArgumentNullException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFolderClick02 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1AddFolderClick03 func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Clears the rows and inputList together, so their indices stay aligned.
        /// </summary>
        [Action("Tab1RemoveAllClick:")]
        void Tab1RemoveAllClick(NSObject sender)
        {
            try
            {
                Tab1DataSourceObj.Tab1TableList.Clear();
                Tab1Table.DataSource = Tab1DataSourceObj;
                Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                Tab1Table.ReloadData();
                inputList.Clear();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1RemoveAllClick func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Removes the selected rows from the row list and from inputList at the same index, then
        /// rebinds the table.
        /// </summary>
        [Action("Tab1RemoveClick:")]
        void Tab1RemoveClick(NSObject sender)
        {
            try
            {
                NSIndexSet selectedRows = Tab1Table.SelectedRows;
                if (selectedRows.Count == 0)
                {
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        MessageText = "You have not selected any files or folders.",
                        Icon = NSImage.ImageNamed(NSImageName.Caution)
                    };
                    alert.RunModal();
                    return;
                }

                // NSIndexSet enumerates in ascending order, so each removal shifts later rows down
                // by one, and subtracting iRemoved makes up for it. With rows 1 and 3 selected,
                // index 1 is removed first and then 3 - 1 = 2, which was the original row 3.
                int iRemoved = 0;
                foreach (nuint row in selectedRows)
                {
                    int iRow = (int)row;
                    inputList.RemoveAt(iRow - iRemoved);
                    Tab1DataSourceObj.Tab1TableList.RemoveAt(iRow - iRemoved);
                    iRemoved++;
                }

                Tab1Table.DataSource = Tab1DataSourceObj;
                Tab1Table.Delegate = new Tab1TableDelegate(Tab1DataSourceObj);
                Tab1Table.ReloadData();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab1RemoveClick func");

                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = strError,
                    Icon = NSImage.ImageNamed(NSImageName.Caution)
                };
                alert.RunModal();
            }
        }

        /// <summary>
        /// Asks for confirmation and sets Tab2StopFlag to 1. FillDataforTab2 stops before the next
        /// top-level input, so the folder tree being scanned is finished first.
        /// </summary>
        [Action("Tab2StopButtonClick:")]
        void Tab2StopButtonClick(NSObject sender)
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Informational,
                InformativeText = "Are you sure, you want to stop ?",
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "Aborted"
            };
            alert.AddButton("Ok");
            alert.AddButton("Cancel");
            if (alert.RunModal() == (long)NSAlertButtonReturn.First)
            {
                Tab2StopFlag = 1;
            }
        }

        /// <summary>
        /// Switches the destination between the Desktop (off) and inputListDir[0], the directory of
        /// the first selected item (on). inputListDir must hold at least one entry, which
        /// GetSelectedItems provides when the second tab is left with a selection.
        /// </summary>
        [Action("Tab3Box2RadioClick:")]
        void Tab3Box2RadioClick(NSObject sender)
        {
            if (Tab3Box2Radio.State == NSCellStateValue.Off)
            {
                strDestFilePathTab3 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                DestPathField.StringValue = strDestFilePathTab3;
                radioFlag = 0;
            }
            else
            {
                strDestFilePathTab3 = inputListDir[0];
                DestPathField.StringValue = strDestFilePathTab3;
                radioFlag = 1;
            }
        }


        public delegate void RefreshNode();

        /// <summary>
        /// Reloads the outline and expands the root and each of its direct children by one level.
        /// Passing false to ExpandItem does not expand grandchildren.
        /// </summary>
        public void RefreshTab2()
        {
            try
            {
                Tab2OutlineView.ReloadData();
                Tab2OutlineView.ExpandItem(nodeTree, false);



                if (nodeTree.HasChildren == true)
                {
                    foreach (Node child in nodeTree.leaf)
                    {
                        Tab2OutlineView.ExpandItem(child, false);
                    }
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.RefreshTab2 func");
            }
        }


        /// <summary>
        /// Recurses through the children of each node that has children and a parent. The root,
        /// whose Parent is null, ends the walk immediately.
        /// </summary>
        public void ShowAllNodes(Node node)
        {
            try
            {
                if (node.HasChildren == true && node.Parent != null)
                {
                    foreach (Node child in node.leaf)
                    {
                        ShowAllNodes(child);
                    }
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.ShowAllNodes func");
            }
        }


        /// <summary>
        /// Signature of getDir1, which FillDataforTab2 invokes through this delegate. Pid is by ref
        /// so the numbering carries on through the recursion.
        /// </summary>
        public delegate void getDir(string dir, string root, string superRoot, ref long Pid, Node parentNode);



        /// <summary>
        /// Descends from node through the folder names in folder's path below root, leaving out the
        /// last segment, and finds each one with searchFolder. It returns 1 with node set to the
        /// deepest folder found. It returns 0 if the first segment is not found or there is only
        /// one segment. foundLevel counts the matched segments.
        /// </summary>
        public int FindNode(ref Node node, string root, string folder, ref int foundLevel)
        {
            try
            {
                // Adding 1 to root.Length also drops the separator after root. For root "/m" and
                // folder "/m/a/b/x", the rest "a/b/x" splits into three parts and only "a" and "b"
                // are searched.
                string[] subDir = folder.Remove(0, root.Length + 1).Split('/');
                int size = subDir.Length;
                int ifound = 0;
                int i = 0;
                foundLevel = 0;
                Node lastFoundNode = null;

                for (i = 0; i < (size - 1); i++)
                {
                    ifound = 0;
                    // Each search starts at the node found for the previous segment. searchFolder
                    // tests that node itself first, so a segment with the same name as its parent
                    // matches the parent again.
                    node = searchFolder(node, subDir[i], ref ifound);
                    if (node == null)
                    {
                        ifound = 0;
                        break;
                    }
                    else
                    {
                        lastFoundNode = node;
                        foundLevel++;
                    }
                }

                // A later segment that is not found sets node to null. It is reset here to the
                // last match, so a partial path still returns 1.
                if (lastFoundNode != null && foundLevel > 0)
                {
                    node = lastFoundNode;
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.FindNode func");
                return 0;
            }
        }

        /// <summary>
        /// Depth-first search for the first node whose Name equals folder, starting with node
        /// itself. It sets found to 1 and returns that node, or returns null. found is only ever
        /// set to 1 here, so callers must clear it before each search.
        /// </summary>
        public Node searchFolder(Node node, string folder, ref int found)
        {
            try
            {
                if (node == null)
                {
                    return null;
                }

                // A child search that sets found ends the loop with its result, so the first match
                // in child order wins.
                if (node.Name == folder)
                {
                    found = 1;
                    return node;
                }

                if (node.HasChildren == true)
                {
                    foreach (Node child in node.leaf)
                    {
                        Node foundNode = searchFolder(child, folder, ref found);
                        if (found == 1)
                        {
                            return foundNode;
                        }
                    }
                }
                return null;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.searchFolder func");
                return null;
            }
        }

        /// <summary>
        /// Flattens the checked part of the tree into the parallel lists, depth first. State 1 cuts
        /// off a node and everything below it. State 2, or State 3 with fileCount above 0, adds the
        /// node. A folder that is added still has its children visited, so checked subfolders
        /// produce their own entries.
        /// </summary>
        public void GetSelectedItems(Node node)
        {
            try
            {
                // A node named ConstantsDll.FourTwo, as the root is, is not added itself. It
                // either stops the walk (State 1, or State 2 with no children) or falls through to
                // its children.
                if (node.Name == ConstantsDll.FourTwo)
                {

                    if (node.State == 1)
                    {
                        return;
                    }
                    else if (node.State == 2 && node.HasChildren == false)
                    {
                        return;
                    }
                }
                else if (node.HasChildren == true)
                {
                    if (node.State == 1)
                    {
                        return;
                    }
                    else if (node.State == 2 || (node.State == 3 && node.fileCount > 0))
                    {
                        // The entry starts with itemFlag as a digit, which the worker reads back
                        // as isDir. An itemFlag string equal to ConstantsDll.ThreeFour also adds
                        // one to iTotFoldersCount.
                        string strTemp = node.itemFlag.ToString();
                        if (strTemp == ConstantsDll.ThreeFour)
                        {
                            iTotFoldersCount = iTotFoldersCount + 1;
                        }

                        strTemp = strTemp + node.FullName;
                        inputListFin.Add(strTemp);

                        inputListFolder.Add(node.folder);
                        inputListFinRoot.Add(node.root);
                        TotFilesPerFolderCountList.Add(node.fileCount);

                        // For itemFlag 1, inputListDir gets node.root joined to FullName with the
                        // ThreeNine separator. Otherwise it gets FullName up to its last
                        // separator, which is the directory holding a file item. If FullName
                        // contains no separator, nothing is added to inputListDir.
                        if (node.itemFlag == 1)
                        {
                            inputListDir.Add(node.root + ConstantsDll.ThreeNine + node.FullName);
                        }
                        else
                        {
                            int dirInd = node.FullName.LastIndexOf(ConstantsDll.ThreeNine);
                            if (dirInd != -1)
                            {
                                string strTempDir = node.FullName.Remove(dirInd, node.FullName.Length - dirInd);
                                inputListDir.Add(strTempDir);
                            }
                        }
                    }
                }
                else
                {
                    if (node.State == 2 || (node.State == 3 && node.fileCount > 0))
                    {
                        string strTemp = node.itemFlag.ToString();
                        if (strTemp == ConstantsDll.ThreeFour)
                        {
                            iTotFoldersCount = iTotFoldersCount + 1;
                        }

                        strTemp = strTemp + node.FullName;
                        inputListFin.Add(strTemp);

                        inputListFolder.Add(node.folder);
                        inputListFinRoot.Add(node.root);
                        TotFilesPerFolderCountList.Add(node.fileCount);

                        if (node.itemFlag == 1)
                        {
                            inputListDir.Add(node.root + ConstantsDll.ThreeNine + node.FullName);
                        }
                        else
                        {
                            int dirInd = node.FullName.LastIndexOf(ConstantsDll.ThreeNine);
                            if (dirInd != -1)
                            {
                                string strTempDir = node.FullName.Remove(dirInd, node.FullName.Length - dirInd);
                                inputListDir.Add(strTempDir);
                            }
                        }
                    }

                    return;
                }

                // Reached for the root and for folder nodes not in State 1, whether or not the
                // folder itself was added above.
                foreach (Node child in node.leaf)
                {
                    GetSelectedItems(child);
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.GetSelectedItems func");
            }
        }

        public delegate void UpdateTab4Status();

        /// <summary>
        /// Rebuilds the fourth tab's table from the per-item lists and updates the file counter, on
        /// the main thread. Before the worker's first insert it shows one row for item 0 with zero
        /// counts. After that it adds a row for each of the first iFileCountForDispaly items whose
        /// entries exist in all five lists, so rows the worker has not filled yet are left out.
        /// </summary>
        public void UpdateExportStatus()
        {
            try
            {
                Tab4DataSourceObj.Tab4TableList.Clear();
                if (CurConvertedFilesPerFolderCountList.Count == 0)
                {
                    // Remove(0, 1) strips the leading itemFlag digit from the stored entry before
                    // showing it.
                    Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(inputListFin[0].Remove(0, 1), TotFilesPerFolderCountList[0].ToString(), "0", "0", ExportedStatusList[0]));
                }
                else
                {
                    // Each row requires index i in every list. The worker inserts into these lists
                    // one item at a time, so a row appears only once its item has started.
                    for (int i = 0; i < iFileCountForDispaly; i++)
                    {
                        if (inputListFin.Count >= (i + 1) && TotFilesPerFolderCountList.Count >= (i + 1) && CurConvertedFilesPerFolderCountList.Count >= (i + 1) && FailedFilesPerFolderCountList.Count >= (i + 1) && ExportedStatusList.Count >= (i + 1))
                        {
                            Tab4DataSourceObj.Tab4TableList.Add(new Tab4Table(inputListFin[i].Remove(0, 1), TotFilesPerFolderCountList[i].ToString(), CurConvertedFilesPerFolderCountList[i].ToString(), FailedFilesPerFolderCountList[i].ToString(), ExportedStatusList[i]));
                        }
                    }
                }


                Tab4Table.DataSource = Tab4DataSourceObj;
                Tab4Table.Delegate = new Tab4TableDelegate(Tab4DataSourceObj);
                Tab4Table.ReloadData();
                // Scrolls to the most recently started item.
                Tab4Table.ScrollRowToVisible(iFileCountForDispaly - 1);
            
                Tab4FileCount.DoubleValue = iCurMsgFilesCount;
                Tab4ItemCountStatusText.StringValue = Tab4ItemCountStatusUpdateStr;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in UpdateExportStatus func");
            }
        }

        /// <summary>
        /// Adds ProgressValue to Progress and shows the total on the bar.
        /// </summary>
        public void UpdateProgressBar()
        {
            try
            {
                Progress = Progress + ProgressValue;
                Tab4ProgressBar.DoubleValue = Progress;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in UpdateProgressBar func");
            }
        }

        /// <summary>
        /// Shows IntermediateProgress without changing it; the caller advances the value before
        /// queuing this.
        /// </summary>
        public void UpdateIntermediateProgressBar()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = IntermediateProgress;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in UpdateIntermediateProgressBar func");
            }
        }

        /// <summary>
        /// Same as UpdateIntermediateProgressBar. The export worker queues this one after each
        /// file's increment.
        /// </summary>
        public void UpdateIntermediateProgressBarLevel2()
        {
            try
            {
                Tab4ProgressBar.DoubleValue = IntermediateProgress;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in UpdateIntermediateProgressBar func");
            }
        }

        /// <summary>
        /// Shows strExpString in a critical alert. The text has to be placed in that field before
        /// this method is queued.
        /// </summary>
        public void OnExceptionRaisedInThread()
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                MessageText = strExpString,
                Icon = NSImage.ImageNamed(NSImageName.Caution)
            };
            alert.RunModal();
        }

        /// <summary>
        /// Runs on the main thread at the end of a run. It restores the close and back buttons,
        /// retitles the stop button, fills the bar, and shows a stopped or completed alert with the
        /// destination. For product type "1" a second notice follows, with different text for
        /// format ConstantsDll.ThirteenEight. Ok then opens the report folder, and any format
        /// except 10 also opens strDestFilePathForDisplay.
        /// </summary>
        public void OnExportComplete()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;
                StopButton.Title = ConstantsDll.ThirteenFour;
                Tab4ProgressBar.DoubleValue = 100.0;
                NSAlert alert;
                if (StopFlag)
                {
                    alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = ConstantsDll.ElevenZero + ConstantsDll.ThirteenFive + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = ConstantsDll.TwelveNine
                    };
                }
                else
                {

                    alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = ConstantsDll.ElevenZero + ConstantsDll.ThirteenSix + strDestFilePath,
                        Icon = NSImage.ImageNamed(NSImageName.Information),
                        MessageText = ConstantsDll.ThirteenSeven
                    };

                }
                alert.AddButton("Ok");
                alert.AddButton("Cancel");
                // The button choice is read now but acted on after the optional notice, so both
                // dialogs appear before any folder opens.
                nint returnValue = alert.RunModal();

                // The notice does not depend on which button was pressed in the first alert.
                if (strProductType == "1")
                {
                    string strTemp = ConstantsDll.ThirteenOne;
                    if (iExportType == ConstantsDll.ThirteenEight)
                    {
                        strTemp = ConstantsDll.ThirteenTwo;
                    }

                    var alert2 = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = strTemp,
                        Icon = NSImage.ImageNamed(NSImageName.Information),
                        MessageText = ConstantsDll.ThirteenThree
                    };


                    alert2.RunModal();
                }

                // "Ok" opens the report folder.
                if (returnValue == (long)NSAlertButtonReturn.First)
                {
                    string strDestViewFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + ConstantsDll.ThreeNine + ConstantsDll.FourZero + ConstantsDll.ThreeNine + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.ThreeNine + ConstantsDll.FiveSix;
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strDestViewFolderPath) { UseShellExecute = true });

                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in OEC01");
                    }
                }

                // Format 10 skips this shell open; every other format opens the display path,
                // whether or not the run was stopped.
                if (iExportType != 10)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strDestFilePathForDisplay) { UseShellExecute = true });
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in OEC02");
            }

        }

        /// <summary>
        /// Like OnExportComplete, but with a fixed "Aborted" message. For formats other than 10 it
        /// opens strDestFilePathForDisplay and also runs open on strDestFilePathTab3, the base
        /// destination.
        /// </summary>
        public void OnExportCompleteInCaseOfError()
        {
            try
            {
                ShowXButton();
                BackButton.Enabled = true;
                StopButton.Title = ConstantsDll.ThirteenFour;
                Tab4ProgressBar.DoubleValue = 100.0;


                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Informational,
                    InformativeText = ConstantsDll.ElevenZero + " file conversion is not complete due to some error. Please check destination folder " + strDestFilePath,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Aborted"
                };

                alert.AddButton("Ok");
                alert.AddButton("Cancel");

                nint returnValue = alert.RunModal();

                if (strProductType == "1")
                {
                    string strTemp = ConstantsDll.ThirteenOne;
                    if (iExportType == ConstantsDll.ThirteenEight)
                    {
                        strTemp = ConstantsDll.ThirteenTwo;
                    }
                    var alert2 = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Informational,
                        InformativeText = strTemp,
                        Icon = NSImage.ImageNamed(NSImageName.Information),
                        MessageText = ConstantsDll.ThirteenThree
                    };

                    alert2.RunModal();
                }

                if (returnValue == (long)NSAlertButtonReturn.First)
                {
                    string strDestViewFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + ConstantsDll.ThreeNine + ConstantsDll.FourZero + ConstantsDll.ThreeNine + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.ThreeNine + ConstantsDll.FiveSix;
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strDestViewFolderPath) { UseShellExecute = true });

                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in OECICOE01");
                    }
                }

                if (iExportType != 10)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strDestFilePathForDisplay) { UseShellExecute = true });
                    // The second open targets the base path chosen on the options tab, which
                    // differs from the display path when a dated subfolder was added.
                    System.Diagnostics.Process.Start("open", strDestFilePathTab3);
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in OECICOE02");
            }
        }


        /// <summary>
        /// Shows the scan's busy indicator and starts its animation.
        /// </summary>
        public void Tab2ShowBusyCursor()
        {
            Tab2WaitCursor.Hidden = false;
            Tab2WaitCursor.StartAnimation(this);
        }

        /// <summary>
        /// Stops the animation but leaves the indicator visible.
        /// </summary>
        public void Tab2StopBusyCursor()
        {
            Tab2WaitCursor.StopAnimation(this);
        }

        public void ShowFirstProgressBar()
        {
            FirstProgressBar.Hidden = false;
            FirstProgressBar.StartAnimation(this);
        }

        public void HideFirstProgressBar()
        {
            FirstProgressBar.StopAnimation(this);
            FirstProgressBar.Hidden = true;
        }

        /// <summary>
        /// Needs View.Window to be set. NextButtonClick calls it right before starting the export
        /// worker.
        /// </summary>
        public void HideXButton()
        {
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
        }

        public void ShowXButton()
        {
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = false;
        }

        /// <summary>
        /// Clears the per-run counters and the lists the worker inserts into. A second run
        /// therefore starts with empty lists, and indexRef 0 lines up with inputListFin[0].
        /// TotFilesPerFolderCountList and the input lists stay as GetSelectedItems built them.
        /// </summary>
        public void ThreadInitializaion()
        {
            iFileCountForDispaly = 0;
            TotOtherCountList.Clear();
            ExportedStatusList.Clear();
            CurConvertedFilesPerFolderCountList.Clear();
            iCurConvertedMailOverall = 0;
            iCurFailedMailOverall = 0;
            iCurFoldersCount = 0;
            Tab4ItemCountStatusUpdateStr = "";
            iCurMsgFilesinFolderCount = 0;
            FailedFilesPerFolderCountList.Clear();
            FailedFilesNamesPerFolderList.Clear();
            iTotConvertedMsgFiles = 0;
        }

        /// <summary>
        /// Queued by the worker when ConnectImap returns 1.
        /// </summary>
        public void IMAPLoginAlert()
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Email or password is wrong. Please enter valid IMAP Email Address or Password.",
                    MessageText = "Authentication failed"
                };

                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.ILA01");
            }
        }

        /// <summary>
        /// Queued by the worker when ConnectImap returns 2.
        /// </summary>
        public void IMAPTimeOutAlert()
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please enter valid IMAP host address.",
                    MessageText = "Authentication failed"
                };

                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.ITOA01");
            }
        }

        /// <summary>
        /// Queued by the worker when ConnectImap returns 3.
        /// </summary>
        public void IMAPAlert()
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    InformativeText = "Please check your internet connection or IMAP host address.",
                    MessageText = "Authentication failed"
                };

                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.IA01");
            }
        }

        /// <summary>
        /// Lets the user leave the progress tab and disables stop. It is queued after a failed IMAP
        /// connection.
        /// </summary>
        public void EnableTab4BackButton()
        {
            BackButton.Enabled = true;
            StopButton.Enabled = false;
        }

        /// <summary>
        /// Queued when an mbox or per-folder writer cannot be opened. The run goes on; the item is
        /// skipped where the opening helper reports failure.
        /// </summary>
        public void MboxErrorAlert()
        {
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Caution),
                    MessageText = "Error in creating mbox file."
                };

                alert.RunModal();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.MEA01");
            }
        }

        /// <summary>
        /// Turns a display name into one file-name segment. Characters from
        /// Path.GetInvalidFileNameChars, '/' and '\\' become '_'. A result of "." or ".." becomes
        /// "_" or "__". Null or empty input is returned unchanged. For example "a/b\\c" becomes
        /// "a_b_c".
        /// </summary>
        private static string ToFileNameSegment(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] invalid = System.IO.Path.GetInvalidFileNameChars();
            string segment = new string(name.Select(c => (invalid.Contains(c) || c == '/' || c == '\\') ? '_' : c).ToArray());
            // A name made of only dots would refer to the current or parent directory, so those
            // two results have their dots replaced.
            return (segment == "." || segment == "..") ? segment.Replace('.', '_') : segment;
        }

        /// <summary>
        /// Export worker started by NextButtonClick. It writes a log header and opens run-wide
        /// outputs: a new PST for format 0, an IMAP connection and run folder for 10, a dated
        /// subdirectory and root mbox for 9. It then processes inputListFin in order, with indexRef
        /// as the shared index into the parallel lists. For each item it prepares a folder or
        /// single-file destination, converts matching files with the format's helper, and records
        /// counts, status and a log summary. It ends by queuing OnExportComplete, or
        /// OnExportCompleteInCaseOfError on failure.
        /// </summary>
        private void bkThreadTab4Next_DoWork(object sender, DoWorkEventArgs eArgs)
        {
            string strMc_Name = string.Empty;
            string strMc_UserName = string.Empty;
            string strMc_HWid = string.Empty;
            string strMc_UUID = string.Empty;

            bool isAppleSilicon = false; 
            // Machine details only feed the log header. Any failure leaves them empty and the run
            // continues.
            try
            {
                isAppleSilicon = Constants.class1Obj.IsAppleSiliconHardware();
                Constants.class1Obj.GetMcInfoSw(ref strMc_Name, ref strMc_UserName, ref strMc_HWid, ref strMc_UUID);
            }
            catch { }

            // iDLMemberCount counts members within one distribution list file, iTotDLMemberCount
            // counts them for the whole run, and bDistributionList marks whether the current file
            // is a list.
            int iDLMemberCount = 0;
            int iTotDLMemberCount = 0;
            bool bDistributionList = false;

            //Log Data
            try
            {
                LogDll.WriteLog("\n\n");
                LogDll.WriteLog("----------------------------------------------");
                // Product type "1" logs the demo name, and every other type logs the standard
                // name.
                if (strProductType == "1")
                {
                    LogDll.WriteLog("Product: " + ConstantsDll.PRODUCTNAMEDEMO);
                }
                else
                {
                    LogDll.WriteLog("Product: " + ConstantsDll.STANDARD_PRODUCTNAME);
                }

                LogDll.WriteLog("Mac OS: " + strMc_Name);

                if (isAppleSilicon)
                {
                    LogDll.WriteLog("Mac Hardware: Apple Silicon");
                }
                else
                {
                    LogDll.WriteLog("Mac Hardware: Intel");
                }


                LogDll.WriteLog("\n");
                LogDll.WriteLog("Start Date & Time : " + DateTime.Now.ToString());
                LogDll.WriteLog("----------------------------------------------");
                LogDll.WriteLog("\n");
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.001");
            }
            //Log Data

            try
            {
                Log.WriteLog("Saving Type : " + Constants.class1Obj.GetExportTypeString(iExportType));
                Log.WriteLog("\n");

                // Must run before the loop, so the lists start empty and the Insert at indexRef
                // begins at index 0.
                ThreadInitializaion();
                
                string[] DateString = DateTime.Now.GetDateTimeFormats();

                Aspose.Email.Storage.Pst.FolderInfo folderInfo = null;
                Aspose.Email.Storage.Pst.FolderInfo rootfolderInfo = null;
                Aspose.Email.Storage.Mbox.MboxrdStorageWriter writer = null;
                Aspose.Email.Storage.Pst.PersonalStorage pst = null;
                Aspose.Email.Storage.Mbox.MboxrdStorageWriter mboxWriter = null;
                System.IO.FileStream mboxStream = null;
                int indexRef;
                string dirSaveDat;

                // Format 0 writes one PST file per run under strDestFilePath, named from the date
                // stamp.
                if (iExportType == 0)	//pst export
                {
                    
                    dirSaveDat = DateString[15];

                    try
                    {
                        string strPstFileName = strDestFilePath + ConstantsDll.ThreeNine + dirSaveDat + ConstantsDll.SixNine + ConstantsDll.FourZero + ConstantsDll.SixEight;

                        // If the name exists, SixNine and a counter are inserted before SixEight,
                        // trying 1, 2, 3 and so on until a name is free. With the plain name and
                        // counter 1 both taken, counter 2 is used.
                        int count = 1;
                        while (System.IO.File.Exists(strPstFileName))
                        {
                            strPstFileName = strDestFilePath + ConstantsDll.ThreeNine + dirSaveDat + ConstantsDll.SixNine + ConstantsDll.FourZero + ConstantsDll.SixNine + count + ConstantsDll.SixEight;
                            count++;
                        }

                        // Initialize Personal Storage Table (PST)
                        pst = Aspose.Email.Storage.Pst.PersonalStorage.Create(strPstFileName, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                        // Get the folder information
                        folderInfo = pst.RootFolder;
                        // rootfolderInfo keeps the PST root, so each item can start again from it.
                        rootfolderInfo = folderInfo;
                        pst.Store.ChangeDisplayName(dirSaveDat + ConstantsDll.SixNine + ConstantsDll.FourZero);
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in VC.002");
                        // If the PST cannot be created, the run ends before any item is processed,
                        // through the error completion.
                        BeginInvokeOnMainThread(() => { OnExportCompleteInCaseOfError(); });
                        return;
                    }
                }
                else if (iExportType == 10)//imap export
                {
                    // An empty selection skips the connection. The folder steps below then run
                    // with objMailBeeDest as it is.
                    if (inputListFin.Count > 0)
                    {
                        // ConnectImap returns 0 on success and 1, 2 or 3 for the three alerts. Any
                        // other nonzero value shows no alert but still ends the run and sends the
                        // UI back to the third tab.
                        int iImapRet = Constants.class1Obj.ConnectImap(IMAPEmail, IMAPPass, IMAPHost, IMAPPort, ref objMailBeeDest, ref MailBeeDelimeterDest);
                        if (iImapRet != 0)
                        {
                            if (iImapRet == 1)
                            {
                                BeginInvokeOnMainThread(() => { IMAPLoginAlert(); });
                            }
                            else if (iImapRet == 2)
                            {
                                BeginInvokeOnMainThread(() => { IMAPTimeOutAlert(); });
                            }
                            else if (iImapRet == 3)
                            {
                                BeginInvokeOnMainThread(() => { IMAPAlert(); });
                            }

                            BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                            BeginInvokeOnMainThread(() => { ShowXButton(); });
                            BeginInvokeOnMainThread(() => { EnableTab4BackButton(); });
                            // BackButtonClick runs on the main thread while the fourth tab is
                            // selected, so it switches to the third tab and restores its buttons.
                            BeginInvokeOnMainThread(() => { BackButtonClick(null); });

                            return;
                        }
                    }

                    dirSaveDat = DateString[15];
                    // The IMAP run folder is FourZero, SixNine and the date stamp. When the server
                    // delimiter equals FiveEight, those characters in the name are replaced by
                    // SixNine, so the name contains no delimiter.
                    strDestFilePath = ConstantsDll.FourZero + ConstantsDll.SixNine + dirSaveDat;
                    if (MailBeeDelimeterDest == ConstantsDll.FiveEight)
                    {
                        strDestFilePath = strDestFilePath.Replace(ConstantsDll.FiveEight, ConstantsDll.SixNine);
                    }
                    if (bDefaultFolder == false)
                    {
                        try
                        {
                            // CreateImapFolder receives the path by ref and may change it. The
                            // result becomes the parent for item folders and is what
                            // MainStrDestFolder captures below.
                            Constants.class1Obj.CreateImapFolder(ref strDestFilePath, objMailBeeDest, MailBeeDelimeterDest);
                        }
                        catch (Exception es)
                        {
                            string strError = string.Format("{0} exception caught", es);
                            Log.WriteErrorLog(" " + strError + " in VC.Thread020401");
                        }
                    }
                }
                else if (iExportType == 9)//Thunderbird export
                {
                    
                    // Format 9 works from strDestFilePath as its base. An empty base sets
                    // iNoTBProfileFlag, which is passed on to OpenThunderbirdFolder.
                    string strMboxPath = strDestFilePath;
                    try
                    {
                        if (strMboxPath.Length > 0)
                        {
                            TBProfilePath = strMboxPath;

                            if (TBProfilePath.Length <= 0)
                            {
                                iNoTBProfileFlag = 1;
                            }

                            else
                            {
                                dirSaveDat = DateString[15];
                                String strPathTB = TBProfilePath;
                                // The subdirectory is FourZero, SixNine, the date stamp and
                                // FiveNine under the base. It becomes both strDestFilePath and the
                                // display path.
                                TBProfilePath = TBProfilePath + ConstantsDll.ThreeNine + ConstantsDll.FourZero + ConstantsDll.SixNine + dirSaveDat + ConstantsDll.FiveNine;

                                strDestFilePathForDisplay = TBProfilePath;
                                strDestFilePath = TBProfilePath;

                                try
                                {
                                    System.IO.Directory.CreateDirectory(TBProfilePath);
                                }
                                catch (Exception es)
                                {
                                    string strError = string.Format("{0} exception caught", es);
                                    Log.WriteErrorLog(" " + strError + " in VC.Thread0205");
                                }

                                if (System.IO.Directory.Exists(TBProfilePath))
                                {
                                    try
                                    {
                                        //create file
                                        string strFilePath = strPathTB + ConstantsDll.ThreeNine + (ConstantsDll.FourZero + ConstantsDll.SixNine + dirSaveDat);

                                        // The root mbox file sits next to the subdirectory in the
                                        // base, named like it but without FiveNine. writer stays
                                        // open for the whole run and is disposed after the loop.
                                        // If opening fails, writer stays null and the run goes on
                                        // after an alert.
                                        try
                                        {
                                            writer = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new System.IO.FileStream(strFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write), false);
                                        }
                                        catch (Exception es)
                                        {
                                            string strError = string.Format("{0} exception caught", es);
                                            Log.WriteErrorLog(" " + strError + " in VC.Thread0206");

                                            if (writer != null)
                                            {
                                                writer.Dispose();
                                            }

                                            BeginInvokeOnMainThread(() => { MboxErrorAlert(); });
                                        }
                                    }
                                    catch (Exception es)
                                    {
                                        string strError = string.Format("{0} exception caught", es);
                                        Log.WriteErrorLog(" " + strError + " in VC.Thread0207");
                                    }
                                }
                            }
                        }
                        else
                        {
                            iNoTBProfileFlag = 1;
                        }
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in VC.Thread0208");
                    }
                }
                // Per-item mbox handles start empty, and indexRef 0 lines up with inputListFin[0]
                // and the freshly cleared lists.
                mboxWriter = null;
                mboxStream = null;
                indexRef = 0;

                BeginInvokeOnMainThread(() => { HideFirstProgressBar(); });
                IntermediateProgress = 0;
                iCurMsgFilesCount = 0;

                // Item branches overwrite strDestFilePath, so it is restored from
                // MainStrDestFolder at the start of each item.
                String MainStrDestFolder = strDestFilePath;
                IntermediateProgress = 0;

                foreach(string str in inputListFin)
                {
                    // The run stops on StopFlag or, for the ThreeFour product type, once 25 files
                    // have been converted. The same test is repeated before each file.
                    if (StopFlag || ((strProductType == ConstantsDll.ThreeFour) && (iTotConvertedMsgFiles >= 25)))
                    {
                        break;
                    }


                    Aspose.Email.Storage.Mbox.MboxrdStorageWriter TBProfileMailStorageWriter = null;
                    System.IO.FileStream tbFolderStream = null;

                    // The first character is the itemFlag digit stored by GetSelectedItems. 1
                    // takes the folder path below, and any other digit is handled as a single
                    // file. A non-digit would throw and end the run through the outer catch.
                    int isDir = int.Parse(str.Substring(0, 1));
                    string itemName = str.Remove(0, 1);
                    string roots = "";
                    string[] FilesInTheFolder;
                    string FT = string.Empty;
                    string FL = string.Empty;


                    strDestFilePath = MainStrDestFolder;

                    // The item counts as started before any skip, so UpdateExportStatus shows a
                    // row for it even if it is skipped.
                    iFileCountForDispaly = iFileCountForDispaly + 1;


                    // These counters use ConstantsDll.ThreeNine between current and total, while
                    // the final update after the loop uses "/".
                    Tab4FolderCountStatusUpdateStr = iCurFoldersCount + ConstantsDll.ThreeNine + iTotFoldersCount;
                    Tab4FilesCountStatusUpdateStr = iCurMsgFilesCount + ConstantsDll.ThreeNine + iTotMsgFilesCount;
                    // Inserting at indexRef keeps this list aligned with inputListFin. indexRef
                    // must be advanced exactly once for each item, also for one that is skipped.
                    ExportedStatusList.Insert(indexRef, "in progress");
                    // Per-item counters start at zero. Their list entries are inserted at indexRef
                    // so the item's row exists before its files are processed.
                    iCurMsgFilesinFolderCount = 0;
                    iCurConvertedMsgFilesPerFolder = 0;
                    CurConvertedFilesPerFolderCountList.Insert(indexRef, iCurConvertedMsgFilesPerFolder);
                    FailedFilesPerFolderCountList.Insert(indexRef, 0);
                    FailedFilesNamesPerFolderList.Insert(indexRef, "");


                    try
                    {

                        // Both updates are queued, so the labels and table catch up when the main
                        // thread runs them.
                        BeginInvokeOnMainThread(() => { Tab4FolderStatusUpdate(); });
                        BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in VC.Thread03");
                    }


                    // Each PST item starts again from the root folder, so the folder lookups below
                    // are relative to the root.
                    if (iExportType == 0)
                    {
                        folderInfo = rootfolderInfo;
                    }


                    if (radioFlag == 1)
                    {
                        // With radioFlag 1, this item's destination is the directory
                        // GetSelectedItems stored for it.
                        strDestFilePath = inputListDir[indexRef];
                    }

                    if (isDir == 1)
                    {
                        try
                        {
                            // The folder's files are listed from its root plus its name, top level
                            // only, with the pattern ConstantsDll.SixOne. Subfolders come through
                            // as separate items in inputListFin.
                            roots = inputListFinRoot[indexRef] + ConstantsDll.ThreeNine + itemName;
                            FilesInTheFolder = System.IO.Directory.GetFiles(roots, ConstantsDll.SixOne, System.IO.SearchOption.TopDirectoryOnly);
                        }
                        catch (Exception es)
                        {
                            string strError = string.Format("{0} exception caught", es);
                            Log.WriteErrorLog(" " + strError + " in VC.Thread04");
                            // An unreadable folder is skipped. indexRef still moves on to the next
                            // item's index.
                            indexRef = indexRef + 1;
                            continue;
                        }

                        if (iExportType == 0)
                        {
                            // FindOrAddPstFolder moves folderInfo to this item's PST folder. A
                            // return of 1 skips the item.
                            if (Constants.class1Obj.FindOrAddPstFolder(itemName, ref folderInfo) == 1)
                            {
                                indexRef = indexRef + 1;
                                continue;
                            }
                        }
                        else if (iExportType != 0)
                        {
                            if (iExportType == 9)
                            {
                                // OpenThunderbirdFolder opens a per-folder stream and writer
                                // through ref. Returns 1, 2 and 3 all skip the item, and only 1
                                // shows an alert.
                                int iThunderbirdRet = Constants.class1Obj.OpenThunderbirdFolder(iNoTBProfileFlag, strDestFilePath, TBProfilePath, inputListFinRoot, indexRef, itemName, ref tbFolderStream, ref TBProfileMailStorageWriter);
                                if (iThunderbirdRet == 1)
                                {
                                    BeginInvokeOnMainThread(() => { MboxErrorAlert(); });
                                    // These skips advance indexRef themselves, because the
                                    // shared increment at the end of the loop body is bypassed.
                                    indexRef = indexRef + 1;
                                    continue;
                                }
                                else if (iThunderbirdRet == 2)
                                {
                                    indexRef = indexRef + 1;
                                    continue;
                                }
                                else if (iThunderbirdRet == 3)
                                {
                                    indexRef = indexRef + 1;
                                    continue;
                                }
                            }
                            else if (iExportType == 10)//imap
                            {
                                string strDestFilePathOrginal = strDestFilePath;

                                // With bDefaultFolder the IMAP folder takes the item's own name;
                                // otherwise it goes under the run folder, joined with the server
                                // delimiter. For a FiveEight delimiter, FiveEight characters in
                                // the name first become SixNine, and only then do ThreeNine
                                // separators become FiveEight, so the new delimiters are not
                                // replaced again.
                                if (bDefaultFolder)
                                {
                                    if (MailBeeDelimeterDest == ConstantsDll.FiveEight)
                                    {
                                        itemName = itemName.Replace(ConstantsDll.FiveEight, ConstantsDll.SixNine);
                                        itemName = itemName.Replace(ConstantsDll.ThreeNine, ConstantsDll.FiveEight);
                                    }
                                    strDestFilePathOrginal = itemName;
                                }
                                else
                                {
                                    if (MailBeeDelimeterDest == ConstantsDll.FiveEight)
                                    {
                                        itemName = itemName.Replace(ConstantsDll.FiveEight, ConstantsDll.SixNine);
                                        itemName = itemName.Replace(ConstantsDll.ThreeNine, ConstantsDll.FiveEight);
                                    }

                                    if (MailBeeDelimeterDest == ConstantsDll.FiveEight)
                                    {
                                        strDestFilePathOrginal = strDestFilePathOrginal.Replace(ConstantsDll.ThreeNine, ConstantsDll.FiveEight);
                                    }
                                    strDestFilePathOrginal = strDestFilePathOrginal + MailBeeDelimeterDest + itemName;
                                }

                                try
                                {
                                    Constants.class1Obj.CreateImapFolder(ref strDestFilePathOrginal, objMailBeeDest, MailBeeDelimeterDest);
                                    strDestFilePath = strDestFilePathOrginal;
                                }
                                catch (Exception es)
                                {
                                    string strError = string.Format("{0} exception caught", es);
                                    Log.WriteErrorLog(" " + strError + " in VC.Thread020401");
                                }
                            }
                            else
                            {
                                // Other formats give a folder item its own subfolder under the
                                // destination, unless radioFlag is 1 and output goes beside the
                                // source. If the subfolder cannot be created, the item is written
                                // to the destination itself.
                                if (radioFlag == 0)
                                {
                                    string strTempDir = strDestFilePath + ConstantsDll.ThreeNine + itemName;
                                    try
                                    {
                                        System.IO.Directory.CreateDirectory(strTempDir);
                                        strDestFilePath = strTempDir;
                                    }
                                    catch (Exception es)
                                    {
                                        string strError = string.Format("{0} exception caught", es);
                                        Log.WriteErrorLog(" " + strError + " in VC.Thread06");
                                    }
                                }
                            }
                        }
                        if (iExportType == 8)
                        {
                            // OpenMboxForFolder opens mboxStream and mboxWriter for this item and
                            // fills FL and FT through ref. The pair is closed at the end of the
                            // item.
                            if (Constants.class1Obj.OpenMboxForFolder(itemName, strDestFilePath, ref FL, ref FT, ref mboxStream, ref mboxWriter, TotFilesPerFolderCountList, indexRef) == 1)
                            {
                                BeginInvokeOnMainThread(() => { MboxErrorAlert(); });
                                indexRef = indexRef + 1;
                                continue;
                            }
                        }
                        else if (iExportType == 6)
                        {
                            // For format 6, SetHtmlFolderItemFolders fills FL and FT through ref,
                            // and SaveHtmlPage reads them for each file of this item.
                            Constants.class1Obj.SetHtmlFolderItemFolders(itemName, strDestFilePath, ref FL, ref FT);
                        }
                    }
                    else
                    {
                        // A single-file item becomes a one-entry file list, and roots holds its
                        // path for the log.
                        FilesInTheFolder = new string[1];
                        FilesInTheFolder[0] = itemName;
                        roots = itemName;

                        if (iExportType == 0)
                        {
                            try
                            {
                                // For PST, a file goes into a subfolder named after its parent
                                // directory, found or created under the root. A path with no
                                // separator uses ConstantsDll.SixFive as the folder name. For
                                // example, a file whose last two path segments are Inbox and the
                                // file name goes into the PST folder Inbox.
                                int sepInd = itemName.LastIndexOf(ConstantsDll.ThreeNine);
                                if (sepInd != -1)
                                {
                                    string parentDirName = itemName.Remove(sepInd, itemName.Length - sepInd);
                                    sepInd = parentDirName.LastIndexOf(ConstantsDll.ThreeNine);
                                    if (sepInd != -1)
                                    {
                                        parentDirName = parentDirName.Substring(sepInd + 1, parentDirName.Length - sepInd - 1);
                                    }
                                    Aspose.Email.Storage.Pst.FolderInfo existingSubFolder = folderInfo.GetSubFolder(parentDirName, true);
                                    if (existingSubFolder == null)
                                    {
                                        folderInfo = folderInfo.AddSubFolder(parentDirName);
                                    }
                                    else
                                    {
                                        folderInfo = existingSubFolder;
                                    }
                                }
                                else
                                {
                                    Aspose.Email.Storage.Pst.FolderInfo existingSubFolder = folderInfo.GetSubFolder(ConstantsDll.SixFive, true);
                                    if (existingSubFolder == null)
                                    {
                                        folderInfo = folderInfo.AddSubFolder(ConstantsDll.SixFive);
                                    }
                                    else
                                    {
                                        folderInfo = existingSubFolder;
                                    }
                                }
                            }
                            catch (Exception es)
                            {
                                string strError = string.Format("{0} exception caught", es);
                                Log.WriteErrorLog(" " + strError + " in VC.Thread12");
                                indexRef = indexRef + 1;
                                continue;
                            }
                        }
                        else if (iExportType == 6)
                        {
                            try
                            {
                                Constants.class1Obj.SetHtmlFileItemFolders(itemName, ref FL, strDestFilePath, ref FT);
                            }
                            catch (Exception es)
                            {
                                string strError = string.Format("{0} exception caught", es);
                                Log.WriteErrorLog(" " + strError + " in VC.Thread14");
                            }
                        }
                        else if (iExportType == 8)
                        {
                            if(Constants.class1Obj.OpenMboxForFile(itemName, strDestFilePath, ref FL, ref FT, ref mboxStream, ref mboxWriter) == 1)
                            {

                                BeginInvokeOnMainThread(() => { MboxErrorAlert(); });
                                indexRef = indexRef + 1;
                                continue;
                            }
                        }

                        // For format 10 with bDefaultFolder, the destination path is converted
                        // with the same delimiter rules as folder names and created before the
                        // file is uploaded.
                        if(iExportType == 10 && bDefaultFolder)
                        {
                            if (MailBeeDelimeterDest == ConstantsDll.FiveEight)
                            {
                                strDestFilePath = strDestFilePath.Replace(ConstantsDll.FiveEight, ConstantsDll.SixNine);
                                strDestFilePath = strDestFilePath.Replace(ConstantsDll.ThreeNine, ConstantsDll.FiveEight);
                            }
                            try
                            {
                                Constants.class1Obj.CreateImapFolder(ref strDestFilePath, objMailBeeDest, MailBeeDelimeterDest);
                            }
                            catch (Exception es)
                            {
                                string strError = string.Format("{0} exception caught", es);
                                Log.WriteErrorLog(" " + strError + " in VC.Thread020401");
                            }
                        }
                    }
                    // The item's file count divides its progress share among its files. A count of
                    // 0 or less is treated as 1 so the division is defined. A share of 30 over 6
                    // files advances the bar by 5 per file.
                    int iFileShareDivisor = 0;
                    if (TotFilesPerFolderCountList[indexRef] <= 0)
                    {
                        iFileShareDivisor = 1;
                    }
                    else
                    {
                        iFileShareDivisor = TotFilesPerFolderCountList[indexRef];
                    }

                    IntermediateProgressValue = ProgressValue / iFileShareDivisor;

                    foreach (string ifile in FilesInTheFolder)//loop to save in desired destination folder. 
                    {
                        // Only names ending in FiveOne, compared in lower case, are converted.
                        // Files that fail this test still reach the two counters at the end of
                        // this loop body.
                        if (ifile.ToLower().EndsWith(ConstantsDll.FiveOne))
                        {
                            if (StopFlag || ((strProductType == ConstantsDll.ThreeFour) && (iTotConvertedMsgFiles >= 25)))
                            {
                                break;
                            }

                            iDLMemberCount = 0;
                            bDistributionList = false;

                            System.IO.FileInfo fInfo;
                            string fName = "";

                            try
                            {
                                fInfo = new System.IO.FileInfo(ifile);
                                // A zero-length file is passed over without being counted toward
                                // iCurMsgFilesCount or iCurMsgFilesinFolderCount.
                                if (fInfo.Length <= 0)
                                {
                                    continue;
                                }
                                // Strips the last four characters, the dot and extension, so
                                // "note.eml" becomes "note". If this throws, fName stays empty.
                                fName = fInfo.Name.Remove(fInfo.Name.Length - 4, 4);
                            }
                            catch (Exception)
                            {
                            }

                            // The folder label shows the folder name for folder items and
                            // ConstantsDll.FourTwo for single files.
                            if (isDir == 1)// if dir, dispaly folder name
                            {
                                Tab4FolderStatusUpdateStr = itemName;
                            }
                            else
                            {
                                Tab4FolderStatusUpdateStr = ConstantsDll.FourTwo;
                            }

                            // Status text goes into the shared fields before queuing. The queued
                            // methods read the fields when they run, which may be after later
                            // files have changed them.
                            Tab4FolderCountStatusUpdateStr = iCurFoldersCount + ConstantsDll.ThreeNine + iTotFoldersCount;
                            Tab4FilesCountStatusUpdateStr = iCurMsgFilesCount + ConstantsDll.ThreeNine + iTotMsgFilesCount;

                            try
                            {
                                BeginInvokeOnMainThread(() => { Tab4FolderStatusUpdate(); });
                            }
                            catch (Exception es)
                            {
                                string strError = string.Format("{0} exception caught", es);
                                Log.WriteErrorLog(" " + strError + " in VC.Thread19");
                            }


                            Tab4FileStatusUpdateStr = ifile;
                            BeginInvokeOnMainThread(() => { Tab4FileStatusUpdate(); });

                            Tab4ItemCountStatusUpdateStr = iCurMsgFilesinFolderCount.ToString();
                            BeginInvokeOnMainThread(() => { UpdateExportStatus(); });

                            // IntermediateProgress is never reset between items, so the bar keeps
                            // rising from one item to the next.
                            IntermediateProgress = IntermediateProgress + IntermediateProgressValue;
                            BeginInvokeOnMainThread(() => { UpdateIntermediateProgressBarLevel2(); });


                            Aspose.Email.MailMessage message = null;
                            Aspose.Email.Mapi.MapiMessage oMapiMessage = null;
                            Aspose.Email.Mapi.IMapiMessageItem mapiMessageItem = null;

                            try
                            {
                                // The file is loaded both as a MailMessage and as a MapiMessage,
                                // and both forms are passed to the save helpers. mapiMessageItem
                                // is used to detect distribution lists.
                                Aspose.Email.MsgLoadOptions opts = new Aspose.Email.MsgLoadOptions();
                                opts.PreserveEmbeddedMessageFormat = true;
                                opts.PreserveTnefAttachments = true;

                                Aspose.Email.Mapi.MapiConversionOptions conversionOptions = new Aspose.Email.Mapi.MapiConversionOptions();
                                message = Aspose.Email.MailMessage.Load(ifile);
                                oMapiMessage = Aspose.Email.Mapi.MapiMessage.Load(ifile);
                                mapiMessageItem = oMapiMessage.ToMapiMessageItem();
                            }
                            catch (Exception es)
                            {
                                // A file that cannot be loaded counts as processed but not as
                                // converted, and it is not added to the failed list.
                                string strError = string.Format("{0} exception caught", es);
                                Log.WriteErrorLog(" " + strError + " in VC.Thread20");

                                if (oMapiMessage != null)
                                {
                                    oMapiMessage.Dispose();
                                }
                                if (message != null)
                                {
                                    message.Dispose();
                                }
                                iCurMsgFilesCount++;
                                iCurMsgFilesinFolderCount++;
                                continue;
                            }

                            

                            // For every format except ThirteenEight, which has its own branch
                            // below, a distribution list goes through the list branch, and the
                            // format's normal output is not written for it.
                            if (mapiMessageItem is Aspose.Email.Mapi.MapiDistributionList && iExportType != ConstantsDll.ThirteenEight)
                            {
                                bDistributionList = true;
                            }
                            

                            if (bDistributionList == true)
                            {
                                Aspose.Email.Mapi.MapiDistributionList mapDisList = mapiMessageItem as Aspose.Email.Mapi.MapiDistributionList;
                                if (mapDisList != null)
                                {
                                    // The list file takes the sanitised display name plus
                                    // ConstantsDll.SixThree, and an existing name gets _1, _2 and
                                    // so on. After _500 the loop gives up, and that last
                                    // candidate, which exists, is overwritten.
                                    string strFileBaseName = ToFileNameSegment(oMapiMessage.DisplayName);
                                    string strDLFilePath = strDestFilePath + "/" + strFileBaseName + ConstantsDll.SixThree;

                                    int iSuffix = 1;
                                    while (System.IO.File.Exists(strDLFilePath))
                                    {
                                        if (iSuffix > 500)
                                        {
                                            break;
                                        }
                                        strDLFilePath = strDestFilePath + "/" + strFileBaseName + "_" + iSuffix + ConstantsDll.SixThree;
                                        iSuffix = iSuffix + 1;
                                    }

                                    // The file starts with ConstantsDll.strDContents and a TenTen.
                                    // Then each member adds its quoted display name, szSep, its
                                    // quoted address and another TenTen.
                                    System.IO.File.WriteAllText(strDLFilePath, ConstantsDll.strDContents, System.Text.Encoding.UTF8);
                                    System.IO.File.AppendAllText(strDLFilePath, ConstantsDll.TenTen);

                                    foreach (Aspose.Email.Mapi.MapiDistributionListMember member in mapDisList.Members)
                                    {
                                        // The ThreeFour product type writes at most five members
                                        // per list.
                                        if (strProductType == ConstantsDll.ThreeFour && iDLMemberCount >= 5)
                                        {
                                            break;
                                        }

                                        string szEmailAddr = ConstantsDll.szQuotes + member.DisplayName + ConstantsDll.szQuotes + ConstantsDll.szSep + ConstantsDll.szQuotes + member.EmailAddress + ConstantsDll.szQuotes;
                                        System.IO.File.AppendAllText(strDLFilePath, szEmailAddr);
                                        System.IO.File.AppendAllText(strDLFilePath, ConstantsDll.TenTen);
                                        iDLMemberCount++;
                                        iTotDLMemberCount++;
                                    }

                                    // A list counts as one converted file, however many members it
                                    // has.
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 0)	//pst
                            {
                                try
                                {
                                    // AddMessage adds the MAPI form to the current PST folder. A
                                    // failure is logged but not counted as failed.
                                    folderInfo.AddMessage(oMapiMessage);

                                    iTotConvertedMsgFiles++;

                                    iCurConvertedMsgFilesPerFolder++;
                                }
                                catch (Exception es)
                                {
                                    string strError = string.Format("{0} exception caught", es);
                                    Log.WriteErrorLog(" " + strError + " in VC.Thread21");
                                }
                            }
                            else if (iExportType == 1 || iExportType == 2)//eml and emlx
                            {
                                // The save helpers return 0 on success. Any other value leaves the
                                // converted counts unchanged.
                                if (Constants.class1Obj.SaveEmlOrEmlx(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag, iExportType) == 0)
                                {
                                    iTotConvertedMsgFiles++;

                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 3)//msg
                            {
                                if (Constants.class1Obj.SaveMsg(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag) == 0)
                                {
                                    iTotConvertedMsgFiles++;

                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 4 || iExportType == 5)//12x or 09x
                            {
                                if (Constants.class1Obj.SaveDocxOrDoc(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag, iExportType) == 0)
                                {
                                    iTotConvertedMsgFiles++;

                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 6)//html
                            {
                                // When SaveHtmlPage returns 1, the file is counted as processed
                                // here and the rest of this iteration is skipped.
                                int htmlRet = Constants.class1Obj.SaveHtmlPage(oMapiMessage, message, FL, FT);
                                if (htmlRet == 0)
                                {
                                    iTotConvertedMsgFiles++;

                                    iCurConvertedMsgFilesPerFolder++;
                                }
                                else if (htmlRet == 1)
                                {
                                    iCurMsgFilesCount++;
                                    iCurMsgFilesinFolderCount++;
                                    continue;
                                }
                            }
                            else if (iExportType == 7)//pdf
                            {
                                if (Constants.class1Obj.SavePdf(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag, bTab3PdfAttSaveFlag, bTab3PdfAttFlag) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                                else
                                {
                                    // Format 7 is the only one that records failures. The count
                                    // goes up and the file path is appended to the item's name
                                    // list, joined with ConstantsDll.FourZero; the log later
                                    // splits that list on the same string.
                                    FailedFilesPerFolderCountList[indexRef]++;
                                    if (FailedFilesNamesPerFolderList[indexRef].Length == 0)
                                    {
                                        FailedFilesNamesPerFolderList[indexRef] = ifile;
                                    }
                                    else
                                    {
                                        FailedFilesNamesPerFolderList[indexRef] = FailedFilesNamesPerFolderList[indexRef] + ConstantsDll.FourZero + ifile;
                                    }
                                }
                            }
                            else if (iExportType == 8)//mbox
                            {
                                // Write the MailMessage object.
                                try
                                {
                                    // mboxWriter is null if format 8 setup failed, and this branch
                                    // is then skipped by the continue above. After a failed write
                                    // it is disposed but not nulled.
                                    mboxWriter.WriteMessage(message);
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                                catch (Exception es)
                                {
                                    string strError = string.Format("{0} exception caught", es);
                                    Log.WriteErrorLog(" " + strError + " in VC.Thread75");

                                    if (mboxWriter != null)
                                    {
                                        mboxWriter.Dispose();
                                    }
                                }
                            }
                            else if (iExportType == 9)//Thunderbird
                            {
                                // AppendThunderbirdMessage gets isDir and both writers by ref: the
                                // per-folder one and the run's root writer.
                                if (Constants.class1Obj.AppendThunderbirdMessage(isDir, message, ref TBProfileMailStorageWriter, ref writer) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 10)//imap
                            {
                                // UploadImapMessage appends to the IMAP folder named by
                                // strDestFilePath. It also gets the credentials, and the delimiter
                                // by ref.
                                if (Constants.class1Obj.UploadImapMessage(message, objMailBeeDest, strDestFilePath, IMAPEmail, IMAPPass, IMAPHost, IMAPPort, ref MailBeeDelimeterDest) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 11)//Notes
                            {
                                if (Constants.class1Obj.SaveNotesDxl(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 12)//csv
                            {
                                if (Constants.class1Obj.AppendCsvRow(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == 13)//txt
                            {
                                if (Constants.class1Obj.SaveTxt(oMapiMessage, message, iCurMsgFilesinFolderCount, fName, SelectedNamingCon, isDir, strDestFilePath, radioFlag) == 0)
                                {
                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;
                                }
                            }
                            else if (iExportType == ConstantsDll.ThirteenEight)//vcf
                            {
                                // Format ThirteenEight writes only distribution lists, using the
                                // same naming and member rules as the list branch above. Other
                                // messages in this format produce no output and no count.
                                Aspose.Email.Mapi.MapiDistributionList mapDisList = mapiMessageItem as Aspose.Email.Mapi.MapiDistributionList;
                                if (mapDisList != null)
                                {
                                    string strFileBaseName = ToFileNameSegment(oMapiMessage.DisplayName);
                                    string strDLFilePath;
                                    {
                                        strDLFilePath = strDestFilePath + "/" + strFileBaseName + ConstantsDll.SixThree;

                                        int iSuffix = 1;
                                        while (System.IO.File.Exists(strDLFilePath))
                                        {
                                            if (iSuffix > 500)
                                            {
                                                break;
                                            }
                                            strDLFilePath = strDestFilePath + "/" + strFileBaseName + "_" + iSuffix + ConstantsDll.SixThree;
                                            iSuffix = iSuffix + 1;
                                        }

                                        System.IO.File.WriteAllText(strDLFilePath, ConstantsDll.strDContents, System.Text.Encoding.UTF8);
                                        System.IO.File.AppendAllText(strDLFilePath, ConstantsDll.TenTen);

                                        foreach (Aspose.Email.Mapi.MapiDistributionListMember member in mapDisList.Members)
                                        {
                                            if (strProductType == ConstantsDll.ThreeFour && iDLMemberCount >= 5)
                                            {
                                                break;
                                            }

                                            string szEmailAddr = ConstantsDll.szQuotes + member.DisplayName + ConstantsDll.szQuotes + ConstantsDll.szSep + ConstantsDll.szQuotes + member.EmailAddress + ConstantsDll.szQuotes;
                                            System.IO.File.AppendAllText(strDLFilePath, szEmailAddr);
                                            System.IO.File.AppendAllText(strDLFilePath, ConstantsDll.TenTen);
                                            iDLMemberCount++;
                                            iTotDLMemberCount++;
                                        }
                                    }



                                    iTotConvertedMsgFiles++;
                                    iCurConvertedMsgFilesPerFolder++;

                                }
                            }

                            // Both loaded forms are disposed after each file that reaches this
                            // point.
                            if (oMapiMessage != null)
                            {
                                oMapiMessage.Dispose();
                            }
                            if (message != null)
                            {
                                message.Dispose();
                            }

                            // The item's converted count is written back to its list entry so
                            // UpdateExportStatus can show it.
                            CurConvertedFilesPerFolderCountList[indexRef] = iCurConvertedMsgFilesPerFolder;
                        }
                        iCurMsgFilesCount++;
                        iCurMsgFilesinFolderCount++;
                    }



                    // Run totals add the item's counts once its files are done. Skipped items
                    // never reach this point.
                    iCurConvertedMailOverall = iCurConvertedMailOverall + CurConvertedFilesPerFolderCountList[indexRef];
                    iCurFailedMailOverall = iCurFailedMailOverall + FailedFilesPerFolderCountList[indexRef];

                    // The item just finished is marked SevenZero if the run was stopped and
                    // SevenOne otherwise. Items not yet reached get no entry.
                    if (StopFlag == true)
                    {
                        ExportedStatusList[indexRef] = ConstantsDll.SevenZero;
                    }
                    else
                    {
                        ExportedStatusList[indexRef] = ConstantsDll.SevenOne;
                    }


                    if (isDir == 1)
                    {
                        // Folder items log their path, their total, the converted count (or the
                        // run's list member total when lists were handled), the failed count, and
                        // the numbered failed files.
                        Log.WriteLog(ConstantsDll.ElevenTwo + roots);
                        Log.WriteLog(ConstantsDll.ElevenThree + ConstantsDll.ElevenZero + ConstantsDll.ElevenFour + TotFilesPerFolderCountList[indexRef]);
                        if (bDistributionList == true || iExportType == ConstantsDll.ThirteenEight)
                        {
                            Log.WriteLog(ConstantsDll.ElevenFive + iTotDLMemberCount);
                        }
                        else
                        {
                            Log.WriteLog(ConstantsDll.ElevenSix + iCurConvertedMsgFilesPerFolder);
                        }
                        Log.WriteLog(ConstantsDll.ElevenSeven + FailedFilesPerFolderCountList[indexRef]);
                        if (FailedFilesPerFolderCountList[indexRef] > 0)
                        {
                            string[] FailedFilesName = FailedFilesNamesPerFolderList[indexRef].Split(ConstantsDll.FourZero);
                            Log.WriteLog(ConstantsDll.ElevenEight);
                            int iFailedIndex = 1;
                            foreach (string strFailedFile in FailedFilesName)
                            {
                                Log.WriteLog(iFailedIndex + " : " + strFailedFile);
                                iFailedIndex++;
                            }
                        }
                        Log.WriteLog("\n");
                    }
                    else
                    {
                        // Single files log their path and, for lists, the member count. Then
                        // ElevenTen is logged when the total exceeds the converted count, else
                        // TwelveOne.
                        Log.WriteLog(ConstantsDll.TwelveTwo + inputListFin[indexRef].Remove(0, 1));
                        if (bDistributionList == true || iExportType == ConstantsDll.ThirteenEight)
                        {
                            Log.WriteLog(ConstantsDll.ElevenNine + iDLMemberCount);
                        }
                        if (TotFilesPerFolderCountList[indexRef] > CurConvertedFilesPerFolderCountList[indexRef])
                        {
                            Log.WriteLog(ConstantsDll.ElevenTen);
                        }
                        else
                        {
                            Log.WriteLog(ConstantsDll.TwelveOne);
                        }
                    }

                    // indexRef moves on here for items that ran to the end. Each skip path above
                    // advances it itself before its continue.
                    indexRef = indexRef + 1;

                    if (isDir == 1)
                    {
                        iCurFoldersCount = iCurFoldersCount + 1;
                    }

                    // Format 8 closes the item's stream and writer here, so the next item opens
                    // its own mbox.
                    if (iExportType == 8)
                    {
                        try
                        {
                            if (mboxStream != null)
                            {
                                mboxStream.Close();
                                mboxStream = null;
                            }
                            if (mboxWriter != null)
                            {
                                mboxWriter.Dispose();
                                mboxWriter = null;
                            }
                        }
                        catch (Exception es)
                        {
                            string strError = string.Format("{0} exception caught", es);
                            Log.WriteErrorLog(" " + strError + " in VC.Thread76");
                            if (mboxWriter != null)
                            {
                                mboxWriter.Dispose();
                            }
                        }
                    }
                    // The per-folder writer from OpenThunderbirdFolder is disposed at the end of
                    // each item that opened one.
                    if (TBProfileMailStorageWriter != null)
                    {
                        TBProfileMailStorageWriter.Dispose();
                    }
                }

                // Closes any mbox still open once the loop has ended.
                if (iExportType == 8)
                {
                    try
                    {
                        if (mboxStream != null)
                        {
                            mboxStream.Close();
                            mboxStream = null;
                        }
                        if (mboxWriter != null)
                        {
                            mboxWriter.Dispose();
                            mboxWriter = null;
                        }
                    }
                    catch (Exception es)
                    {
                        string strError = string.Format("{0} exception caught", es);
                        Log.WriteErrorLog(" " + strError + " in VC.Thread77");
                        if (mboxWriter != null)
                        {
                            mboxWriter.Dispose();
                        }
                    }
                }
                // The PST store and the Thunderbird root mbox are open for the whole run.
                if (pst != null)
                {
                    // The PST is disposed after the loop, when the loop ends normally or after a
                    // stop.
                    pst.Dispose();
                }
                if (writer != null)
                {
                    writer.Dispose();
                }

                Log.WriteLog(ConstantsDll.TwelveThree + MainStrDestFolder);
                Log.WriteLog(ConstantsDll.TenTen);
                Log.WriteLog(ConstantsDll.TwelveFour + iCurFoldersCount + "/" + iTotFoldersCount);
                Log.WriteLog(ConstantsDll.TwelveFive + iCurMsgFilesCount + "/" + iTotMsgFilesCount);
                // bDistributionList holds the value from the last file handled, so the summary
                // reports the list member total whenever that last file was a list.
                if (bDistributionList == true || iExportType == ConstantsDll.ThirteenEight)
                {
                    Log.WriteLog(ConstantsDll.TwelveSix + iTotDLMemberCount);
                }
                else
                {
                    Log.WriteLog(ConstantsDll.TwelveSeven + iCurConvertedMailOverall + "/" + iTotMsgFilesCount);
                    Log.WriteLog(ConstantsDll.TwelveEight + iCurFailedMailOverall + "/" + iTotMsgFilesCount);
                }
                Log.WriteLog(ConstantsDll.TenTen);
                if (StopFlag == true)
                {
                    Log.WriteLog(ConstantsDll.TwelveNine);
                }
                else
                {
                    Log.WriteLog(ConstantsDll.TwelveTen);
                }

                Log.WriteLog("----------------------------------------------");


                // The final counts use "/" between the values, unlike the in-loop updates, which
                // use ThreeNine.
                Tab4FolderCountStatusUpdateStr = iCurFoldersCount + "/" + iTotFoldersCount;
                Tab4FilesCountStatusUpdateStr = iCurMsgFilesCount + "/" + iTotMsgFilesCount;
                BeginInvokeOnMainThread(() => { Tab4FolderStatusUpdate(); });
                BeginInvokeOnMainThread(() => { UpdateExportStatus(); });
                // OnExportComplete is queued after the last status updates, so those run before
                // its dialogs appear.
                BeginInvokeOnMainThread(() => { OnExportComplete(); });

            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Thread78");
                BeginInvokeOnMainThread(() => { OnExportCompleteInCaseOfError(); });
            }
        }

        /// <summary>
        /// Scan worker started from the first tab. It runs FillDataforTab2 and maps the result on
        /// the main thread: 1 to a critical alert, 2 to the no-valid-input alert, 0 to enabling
        /// NextButton. In each case, including an exception, it stops the busy cursor and sets the
        /// scan's final status text.
        /// </summary>
        private void bkThreadTab1Next_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int iFillRet = FillDataforTab2();
                if (iFillRet == 1)
                {
                    BeginInvokeOnMainThread(() => { ShowAlert(); });
                    BeginInvokeOnMainThread(() => { Tab2StopBusyCursor(); });
                    BeginInvokeOnMainThread(() => { Tab2UIStatusUpdatePostScan(); });
                }
                else if (iFillRet == 2)
                {
                    BeginInvokeOnMainThread(() => { ShowAlertNoValidInput(); });
                    BeginInvokeOnMainThread(() => { Tab2StopBusyCursor(); });
                    BeginInvokeOnMainThread(() => { Tab2UIStatusUpdatePostScan(); });
                }
                else
                {
                    BeginInvokeOnMainThread(() => { Tab2StopBusyCursor(); });
                    BeginInvokeOnMainThread(() => { EnableNextButton(); });
                    BeginInvokeOnMainThread(() => { Tab2UIStatusUpdatePostScan(); });
                }
            }
            catch(Exception es)
            {
                BeginInvokeOnMainThread(() => { Tab2StopBusyCursor(); });
                BeginInvokeOnMainThread(() => { Tab2UIStatusUpdatePostScan(); });
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.bkThreadTab1Next_DoWork func");
            }
        }

        public void EnableNextButton()
        {
            try
            {
                NextButton.Enabled = true;
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.EnableNextButton func");
            }
        }

        public void ShowAlert()
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "Ctitical error in initializing page 2 data."
            };

            alert.RunModal();
        }

        public void ShowAlertNoValidInput()
        {
            var alert = new NSAlert()
            {
                AlertStyle = NSAlertStyle.Critical,
                Icon = NSImage.ImageNamed(NSImageName.Caution),
                MessageText = "No valid " + ConstantsDll.FiveOne + " file found."
            };

            alert.RunModal();
        }

        /// <summary>
        /// Rebuilds the tree from inputList. Each folder entry becomes a node with its
        /// getMsgFileCountInDir count and a subtree from getDir1, and each file entry becomes a
        /// one-file node. Counters and per-folder lists are reset first. It returns 0 when at least
        /// one file was counted, 2 when the total is zero, and 1 on an exception.
        /// </summary>
        public int FillDataforTab2()
        {
            try
            {
                nodeTree.NodeList.Clear();
                nodeTree.State = 2;
                TotFilesPerFolderCountList.Clear();
                FailedFilesPerFolderCountList.Clear();
                FailedFilesNamesPerFolderList.Clear();

                iTotFoldersCount = 0;
                iCurFoldersCount = 0;
                iTotMsgFilesCount = 0;
                iCurMsgFilesCount = 0;
                iCurMsgFilesinFolderCount = 0;
                iTotConvertedMsgFiles = 0;
                iCurConvertedMsgFilesPerFolder = 0;

                // Pid numbers nodes in creation order across the whole scan, starting at 102.
                // Every top-level node gets Nid 101.
                long Pid = 102;
                long Nid = 101;
                foreach (string strInput in inputList)
                {
                    if (Tab2StopFlag == 1)
                    {
                        break;
                    }

                    // An ordinal comparison, so matching the folder marker does not depend on
                    // culture.
                    if (strInput.EndsWith(ConstantsDll.FiveSeven, StringComparison.Ordinal))//For folder
                    {
                        string subDir = "";
                        string root = "";
                        int iLen = strInput.Length;
                        // Remove(iLen - 2) strips the marker that Tab1AddFolderClick appended, so
                        // the marker's length and this count must agree.
                        string strFolderPath = strInput.Remove(iLen - 2);
                        int subDirInd = strFolderPath.LastIndexOf(ConstantsDll.ThreeNine);

                        iLen = strFolderPath.Length;
                        // A trailing separator is dropped first, so such a path still splits into
                        // its last name (subDir) and the parent path (root). A path with no
                        // separator leaves both empty.
                        if (subDirInd == iLen - 1)//dirname ends with /
                        {
                            strFolderPath = strFolderPath.Remove(subDirInd, 1);
                            subDirInd = strFolderPath.LastIndexOf(ConstantsDll.ThreeNine);
                        }
                        if (subDirInd != -1)
                        {
                            subDir = strFolderPath.Substring(subDirInd + 1);
                            root = strFolderPath.Substring(0, subDirInd);
                        }
                        int MsgFileCount = Constants.class1Obj.getMsgFileCountInDir(strFolderPath);
                        Node n = new Node(strFolderPath + " (" + MsgFileCount + ")", subDir, root, Pid, Nid, 1, 0, MsgFileCount, strFolderPath);
                        if (n == null)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "Memory allocation error during dir Tree creation."
                            };

                            alert.RunModal();
                            Log.WriteErrorLog("FileInfo: " + strFolderPath + " Memory allocation error in VC.FillDataForTab2-1 func");
                            return 1;
                        }
                        
                        n.Parent = nodeTree;
                        n.State = 2;

                        // Pid is advanced past this node before getDir1 numbers the subfolders.
                        Pid = Pid + 1;

                        iTotMsgFilesCount = iTotMsgFilesCount + MsgFileCount;
                        // getDir1 fills n's leaf list and adds the subfolder counts to
                        // iTotMsgFilesCount before the node is published to the outline.
                        new getDir(getDir1).Invoke(strFolderPath, subDir, root, ref Pid, n);
                        if (n == null)
                        {
                            Log.WriteErrorLog("Null reference for " + strFolderPath + " in VC.FillDataForTab2-4 func");
                        }
                        // The node is added and the tree refreshed on the main thread after each
                        // top-level input, so the outline fills in while the scan runs.
                        BeginInvokeOnMainThread(() => { nodeTree.NodeList.Add(n); RefreshTab2(); });
                    }
                    else //For File
                    {
                        // A file entry uses its full path for every text field and counts as 1
                        // toward iTotMsgFilesCount, whether or not the file exists.
                        Node n = new Node(strInput, strInput, strInput, Pid, Nid, 2, 0, 1, strInput);
                        if (n == null)
                        {
                            var alert = new NSAlert()
                            {
                                AlertStyle = NSAlertStyle.Critical,
                                Icon = NSImage.ImageNamed(NSImageName.Caution),
                                MessageText = "Memory allocation error during files Tree creation."
                            };

                            alert.RunModal();
                            Log.WriteErrorLog(" Memory allocation error in VC.FillDataForTab2-5 func");
                            return 1;
                        }

                        iTotMsgFilesCount = iTotMsgFilesCount + 1;
                        n.State = 2;
                        n.Parent = nodeTree;
                        BeginInvokeOnMainThread(() => { nodeTree.NodeList.Add(n); RefreshTab2(); });
                    }
                }
                // If no files were counted, for example because the folders held no matching
                // files, the method returns 2 and the no-valid-input alert is shown.
                if (iTotMsgFilesCount <= 0)
                {
                    return 2;
                }
                return 0;
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.FillDataforTab2-6 func");
                return 1;
            }
        }

        

        /// <summary>
        /// Splits file's path below root into its '/'-separated parts, dropping root and the
        /// separator after it. It returns null if file is shorter than root plus one character.
        /// </summary>
        public string[] getSubDirInfo(string root, string file)
        {
            try
            {
                return file.Remove(0, root.Length + 1).Split('/');
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.getSubDirInfo func");
                return null;
            }
        }
        /// <summary>
        /// Recursively adds a node for each subfolder of dir under parentNode, depth first. Pid is
        /// shared by ref and advanced once per subfolder, while every child of one call records
        /// tempPid, the Pid value on entry. A child is appended to parentNode.leaf only after its
        /// own subtree is built.
        /// </summary>
        public void getDir1(string dir, string root, string superRoot, ref long Pid, Node parentNode)
        {
            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(dir);
                if (dirs.Length == 0)
                {
                    return;
                }
                long tempPid = Pid;
                foreach (string strSubDir in dirs)
                {
                    // The status slot is overwritten for each subfolder. The queued update shows
                    // whatever the slot holds when it runs.
                    Tab2StatusUpdateStr = strSubDir;
                    BeginInvokeOnMainThread(() => { Tab2ScanInProgressStatusUpdate(); });
                    int MsgFileCount = Constants.class1Obj.getMsgFileCountInDir(strSubDir);
                    iTotMsgFilesCount = iTotMsgFilesCount + MsgFileCount;
                    var info = new System.IO.DirectoryInfo(strSubDir);
                    Pid = Pid + 1;
                    // The node stores its name with the count, the relative path root plus the
                    // name, superRoot, its Pid, tempPid, the number 1 that folder nodes carry
                    // (file nodes carry 2), and its plain name.
                    Node n = new Node((info.Name + " (" + MsgFileCount + ")"), root + ConstantsDll.ThreeNine + info.Name, superRoot, Pid, tempPid, 1, 0, MsgFileCount, info.Name);
                    if (n == null)
                    {
                        var alert = new NSAlert()
                        {
                            AlertStyle = NSAlertStyle.Critical,
                            Icon = NSImage.ImageNamed(NSImageName.Caution),
                            MessageText = "Memory allocation error during Tree creation."
                        };

                        alert.RunModal();
                        Log.WriteErrorLog(" Memory allocation error in VC.getDir1 func");
                        return;
                    }
                    n.State = 2;
                    n.Parent = parentNode;
                    // root grows by one name per level, so a grandchild's relative path is the
                    // child's name, the separator, then the grandchild's name.
                    getDir1(strSubDir, root + ConstantsDll.ThreeNine + info.Name, superRoot, ref Pid, n);
                    parentNode.leaf.Add(n);
                }
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.getDir1 func");
            }
        }

        /// <summary>
        /// Reports whether the scan was aborted or completed, based on Tab2StopFlag, and disables
        /// the scan's stop button.
        /// </summary>
        public void Tab2UIStatusUpdatePostScan()
        {
            try
            {
                if (Tab2StopFlag == 1)
                {
                    Tab2WaitMessage2.StringValue = ConstantsDll.ElevenZero + " Files scanning is aborted";
                }
                else
                {
                    Tab2WaitMessage2.StringValue = ConstantsDll.ElevenZero + " Files scanning is complete";
                }
                Tab2StopButton.Enabled = false;
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab2UIStatusUpdatePostScan func");
            }
        }

        public void Tab2ScanInProgressStatusUpdate()
        {
            try
            {
                Tab2WaitMessage.StringValue = Tab2StatusUpdateStr;
            }
            catch(Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }

        /// <summary>
        /// Copies the folder name and the folder and file counter strings set by the worker into
        /// the fourth tab's labels.
        /// </summary>
        public void Tab4FolderStatusUpdate()
        {
            try
            {
                Tab4StatusText2.StringValue = Tab4FolderStatusUpdateStr;
                Tab4FolderCountStatusText.StringValue = Tab4FolderCountStatusUpdateStr;
                Tab4FileCountStatusText.StringValue = Tab4FilesCountStatusUpdateStr;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }

        /// <summary>
        /// Copies the file path currently being converted into the status label.
        /// </summary>
        public void Tab4FileStatusUpdate()
        {
            try
            {
                Tab4StatusText.StringValue = Tab4FileStatusUpdateStr;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in VC.Tab2ScanInProgressStatusUpdate func");
            }
        }

        /// <summary>
        /// Outlet properties are assigned by the runtime when the storyboard view loads, so they
        /// are null before that point.
        /// </summary>
        [Outlet]
        NSTabViewItem Tab31 { get; set; }

        [Outlet]
        NSButton Tab31Check1 { get; set; }

        [Outlet]
        NSButton Tab31Check1DateRangeCheck { get; set; }

        [Outlet]
        NSButton Tab31Check1ExAttCheck { get; set; }

        [Outlet]
        NSButton Tab31Check1ExEmFolCheck { get; set; }

        [Outlet]
        NSButton Tab31Check1ExFolCheck { get; set; }

        [Outlet]
        NSTextField Tab31Check1ExFolText { get; set; }

        [Outlet]
        NSButton Tab31Check1FromCheck { get; set; }

        [Outlet]
        NSTextField Tab31Check1FromText { get; set; }

        [Outlet]
        NSButton Tab31Check1InAttCheck { get; set; }

        [Outlet]
        NSButton Tab31Check1SubCheck { get; set; }

        [Outlet]
        NSTextField Tab31Check1SubText { get; set; }

        [Outlet]
        NSButton Tab31Check1ToCheck { get; set; }

        [Outlet]
        NSTextField Tab31Check1ToText { get; set; }

        [Outlet]
        NSPopUpButton SDate { get; set; }

        [Outlet]
        NSPopUpButton SMonth { get; set; }

        [Outlet]
        NSPopUpButton SYear { get; set; }

        [Outlet]
        NSPopUpButton EDate { get; set; }

        [Outlet]
        NSPopUpButton EMonth { get; set; }

        [Outlet]
        NSPopUpButton EYear { get; set; }

        [Outlet]
        NSButton ActLic { get; set; }

        [Outlet]
        NSButton BackButton { get; set; }

        [Outlet]
        NSButton CheckDefault { get; set; }

        [Outlet]
        NSButton CheckPST1 { get; set; }

        [Outlet]
        NSButton CheckPst2 { get; set; }

        [Outlet]
        NSPopUpButton CheckPST3 { get; set; }

        [Outlet]
        NSComboBox ComboExportType { get; set; }

        [Outlet]
        NSComboBox ComboNameCon { get; set; }

        [Outlet]
        NSTextField DestPathField { get; set; }

        [Outlet]
        NSButton ECCheck { get; set; }

        [Outlet]
        NSTextField ECCheckLabel { get; set; }

        [Outlet]
        NSProgressIndicator FirstProgressBar { get; set; }

        [Outlet]
        NSButton NextButton { get; set; }

        [Outlet]
        NSPopUpButtonCell PopupCellExportType { get; set; }

        [Outlet]
        NSPopUpButton PopupExportType { get; set; }

        [Outlet]
        NSPopUpButton PopupNameCon { get; set; }

        [Outlet]
        NSTextField ProdNameLabelText1 { get; set; }

        [Outlet]
        NSTextField ProdNameLabelText2 { get; set; }

        [Outlet]
        NSButton StopButton { get; set; }

        [Outlet]
        NSTabViewItem Tab1 { get; set; }

        [Outlet]
        NSButton Tab1AddFiles { get; set; }

        [Outlet]
        NSButton Tab1AddFolder { get; set; }

        [Outlet]
        NSProgressIndicator Tab1BusyCursor { get; set; }

        [Outlet]
        NSButton Tab1Remove { get; set; }

        [Outlet]
        NSButton Tab1RemoveAll { get; set; }

        [Outlet]
        NSTableView Tab1Table { get; set; }

        [Outlet]
        NSTableColumn Tab1TableColumn1 { get; set; }

        [Outlet]
        NSTabViewItem Tab2 { get; set; }

        [Outlet]
        NSOutlineView Tab2OutlineView { get; set; }

        [Outlet]
        NSButton Tab2StopButton { get; set; }

        [Outlet]
        NSOutlineView Tab2Table { get; set; }

        [Outlet]
        NSTableColumn Tab2TableColumn1 { get; set; }

        [Outlet]
        NSProgressIndicator Tab2WaitCursor { get; set; }

        [Outlet]
        NSTextField Tab2WaitMessage { get; set; }

        [Outlet]
        NSTextField Tab2WaitMessage2 { get; set; }

        [Outlet]
        NSTabViewItem Tab3 { get; set; }

        [Outlet]
        NSBox Tab3Box2 { get; set; }

        [Outlet]
        NSButton Tab3Box2DestBrowseButton { get; set; }

        [Outlet]
        NSTextField Tab3Box2DestEdit { get; set; }

        [Outlet]
        NSTextField Tab3Box2DestText { get; set; }

        [Outlet]
        NSButtonCell Tab3Box2Radio { get; set; }

        [Outlet]
        NSButton Tab3Box2THelp { get; set; }

        [Outlet]
        NSBox Tab3Box3 { get; set; }

        [Outlet]
        NSPopUpButton Tab3Box3C2 { get; set; }

        [Outlet]
        NSTextField Tab3Box3Text { get; set; }

        [Outlet]
        NSBox Tab3Box4 { get; set; }

        [Outlet]
        NSTextField Tab3Box4EditEmail { get; set; }

        [Outlet]
        NSTextField Tab3Box4EditHost { get; set; }

        [Outlet]
        NSSecureTextField Tab3Box4EditPassword { get; set; }

        [Outlet]
        NSTextField Tab3Box4EditPort { get; set; }

        [Outlet]
        NSTextField Tab3Box4TeaxPass { get; set; }

        [Outlet]
        NSTextField Tab3Box4Text { get; set; }

        [Outlet]
        NSTextField Tab3Box4TextEmail { get; set; }

        [Outlet]
        NSTextField Tab3Box4TextHost { get; set; }

        [Outlet]
        NSTextField Tab3Box4TextPort { get; set; }

        [Outlet]
        NSButton Tab3PdfAtt { get; set; }

        [Outlet]
        NSButton Tab3PdfMID { get; set; }

        [Outlet]
        NSButton Tab3PdfSaveAtt { get; set; }

        [Outlet]
        NSButton Tab3SingleVCF { get; set; }

        [Outlet]
        NSTabViewItem Tab4 { get; set; }

        [Outlet]
        NSTextField Tab4FileCount { get; set; }

        [Outlet]
        NSTextField Tab4FileCountStatusText { get; set; }

        [Outlet]
        NSTextField Tab4FolderCountStatusText { get; set; }

        [Outlet]
        NSTextField Tab4ItemCountStatusText { get; set; }

        [Outlet]
        NSProgressIndicator Tab4ProgressBar { get; set; }

        [Outlet]
        NSTextField Tab4StatusText { get; set; }

        [Outlet]
        NSTextField Tab4StatusText2 { get; set; }

        [Outlet]
        NSTextField Tab4StatusText3 { get; set; }

        [Outlet]
        NSTableView Tab4Table { get; set; }

        [Outlet]
        NSTableColumn Tab4TableColumn1 { get; set; }

        [Outlet]
        NSTableColumn Tab4TableColumn2 { get; set; }

        [Outlet]
        NSTableColumn Tab4TableColumn3 { get; set; }

        [Outlet]
        NSTableColumn Tab4TableColumn4 { get; set; }

        [Outlet]
        NSTabView TabView { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (Tab31 != null) { Tab31.Dispose(); Tab31 = null; }
            if (Tab31Check1 != null) { Tab31Check1.Dispose(); Tab31Check1 = null; }
            if (Tab31Check1DateRangeCheck != null) { Tab31Check1DateRangeCheck.Dispose(); Tab31Check1DateRangeCheck = null; }
            if (Tab31Check1ExAttCheck != null) { Tab31Check1ExAttCheck.Dispose(); Tab31Check1ExAttCheck = null; }
            if (Tab31Check1ExEmFolCheck != null) { Tab31Check1ExEmFolCheck.Dispose(); Tab31Check1ExEmFolCheck = null; }
            if (Tab31Check1ExFolCheck != null) { Tab31Check1ExFolCheck.Dispose(); Tab31Check1ExFolCheck = null; }
            if (Tab31Check1ExFolText != null) { Tab31Check1ExFolText.Dispose(); Tab31Check1ExFolText = null; }
            if (Tab31Check1FromCheck != null) { Tab31Check1FromCheck.Dispose(); Tab31Check1FromCheck = null; }
            if (Tab31Check1FromText != null) { Tab31Check1FromText.Dispose(); Tab31Check1FromText = null; }
            if (Tab31Check1InAttCheck != null) { Tab31Check1InAttCheck.Dispose(); Tab31Check1InAttCheck = null; }
            if (Tab31Check1SubCheck != null) { Tab31Check1SubCheck.Dispose(); Tab31Check1SubCheck = null; }
            if (Tab31Check1SubText != null) { Tab31Check1SubText.Dispose(); Tab31Check1SubText = null; }
            if (Tab31Check1ToCheck != null) { Tab31Check1ToCheck.Dispose(); Tab31Check1ToCheck = null; }
            if (Tab31Check1ToText != null) { Tab31Check1ToText.Dispose(); Tab31Check1ToText = null; }
            if (SDate != null) { SDate.Dispose(); SDate = null; }
            if (SMonth != null) { SMonth.Dispose(); SMonth = null; }
            if (SYear != null) { SYear.Dispose(); SYear = null; }
            if (EDate != null) { EDate.Dispose(); EDate = null; }
            if (EMonth != null) { EMonth.Dispose(); EMonth = null; }
            if (EYear != null) { EYear.Dispose(); EYear = null; }
            if (ActLic != null) { ActLic.Dispose(); ActLic = null; }
            if (BackButton != null) { BackButton.Dispose(); BackButton = null; }
            if (CheckDefault != null) { CheckDefault.Dispose(); CheckDefault = null; }
            if (CheckPST1 != null) { CheckPST1.Dispose(); CheckPST1 = null; }
            if (CheckPst2 != null) { CheckPst2.Dispose(); CheckPst2 = null; }
            if (CheckPST3 != null) { CheckPST3.Dispose(); CheckPST3 = null; }
            if (ComboExportType != null) { ComboExportType.Dispose(); ComboExportType = null; }
            if (ComboNameCon != null) { ComboNameCon.Dispose(); ComboNameCon = null; }
            if (DestPathField != null) { DestPathField.Dispose(); DestPathField = null; }
            if (ECCheck != null) { ECCheck.Dispose(); ECCheck = null; }
            if (ECCheckLabel != null) { ECCheckLabel.Dispose(); ECCheckLabel = null; }
            if (FirstProgressBar != null) { FirstProgressBar.Dispose(); FirstProgressBar = null; }
            if (NextButton != null) { NextButton.Dispose(); NextButton = null; }
            if (PopupCellExportType != null) { PopupCellExportType.Dispose(); PopupCellExportType = null; }
            if (PopupExportType != null) { PopupExportType.Dispose(); PopupExportType = null; }
            if (PopupNameCon != null) { PopupNameCon.Dispose(); PopupNameCon = null; }
            if (ProdNameLabelText1 != null) { ProdNameLabelText1.Dispose(); ProdNameLabelText1 = null; }
            if (ProdNameLabelText2 != null) { ProdNameLabelText2.Dispose(); ProdNameLabelText2 = null; }
            if (StopButton != null) { StopButton.Dispose(); StopButton = null; }
            if (Tab1 != null) { Tab1.Dispose(); Tab1 = null; }
            if (Tab1AddFiles != null) { Tab1AddFiles.Dispose(); Tab1AddFiles = null; }
            if (Tab1AddFolder != null) { Tab1AddFolder.Dispose(); Tab1AddFolder = null; }
            if (Tab1BusyCursor != null) { Tab1BusyCursor.Dispose(); Tab1BusyCursor = null; }
            if (Tab1Remove != null) { Tab1Remove.Dispose(); Tab1Remove = null; }
            if (Tab1RemoveAll != null) { Tab1RemoveAll.Dispose(); Tab1RemoveAll = null; }
            if (Tab1Table != null) { Tab1Table.Dispose(); Tab1Table = null; }
            if (Tab1TableColumn1 != null) { Tab1TableColumn1.Dispose(); Tab1TableColumn1 = null; }
            if (Tab2 != null) { Tab2.Dispose(); Tab2 = null; }
            if (Tab2OutlineView != null) { Tab2OutlineView.Dispose(); Tab2OutlineView = null; }
            if (Tab2StopButton != null) { Tab2StopButton.Dispose(); Tab2StopButton = null; }
            if (Tab2Table != null) { Tab2Table.Dispose(); Tab2Table = null; }
            if (Tab2TableColumn1 != null) { Tab2TableColumn1.Dispose(); Tab2TableColumn1 = null; }
            if (Tab2WaitCursor != null) { Tab2WaitCursor.Dispose(); Tab2WaitCursor = null; }
            if (Tab2WaitMessage != null) { Tab2WaitMessage.Dispose(); Tab2WaitMessage = null; }
            if (Tab2WaitMessage2 != null) { Tab2WaitMessage2.Dispose(); Tab2WaitMessage2 = null; }
            if (Tab3 != null) { Tab3.Dispose(); Tab3 = null; }
            if (Tab3Box2 != null) { Tab3Box2.Dispose(); Tab3Box2 = null; }
            if (Tab3Box2DestBrowseButton != null) { Tab3Box2DestBrowseButton.Dispose(); Tab3Box2DestBrowseButton = null; }
            if (Tab3Box2DestEdit != null) { Tab3Box2DestEdit.Dispose(); Tab3Box2DestEdit = null; }
            if (Tab3Box2DestText != null) { Tab3Box2DestText.Dispose(); Tab3Box2DestText = null; }
            if (Tab3Box2Radio != null) { Tab3Box2Radio.Dispose(); Tab3Box2Radio = null; }
            if (Tab3Box2THelp != null) { Tab3Box2THelp.Dispose(); Tab3Box2THelp = null; }
            if (Tab3Box3 != null) { Tab3Box3.Dispose(); Tab3Box3 = null; }
            if (Tab3Box3C2 != null) { Tab3Box3C2.Dispose(); Tab3Box3C2 = null; }
            if (Tab3Box3Text != null) { Tab3Box3Text.Dispose(); Tab3Box3Text = null; }
            if (Tab3Box4 != null) { Tab3Box4.Dispose(); Tab3Box4 = null; }
            if (Tab3Box4EditEmail != null) { Tab3Box4EditEmail.Dispose(); Tab3Box4EditEmail = null; }
            if (Tab3Box4EditHost != null) { Tab3Box4EditHost.Dispose(); Tab3Box4EditHost = null; }
            if (Tab3Box4EditPassword != null) { Tab3Box4EditPassword.Dispose(); Tab3Box4EditPassword = null; }
            if (Tab3Box4EditPort != null) { Tab3Box4EditPort.Dispose(); Tab3Box4EditPort = null; }
            if (Tab3Box4TeaxPass != null) { Tab3Box4TeaxPass.Dispose(); Tab3Box4TeaxPass = null; }
            if (Tab3Box4Text != null) { Tab3Box4Text.Dispose(); Tab3Box4Text = null; }
            if (Tab3Box4TextEmail != null) { Tab3Box4TextEmail.Dispose(); Tab3Box4TextEmail = null; }
            if (Tab3Box4TextHost != null) { Tab3Box4TextHost.Dispose(); Tab3Box4TextHost = null; }
            if (Tab3Box4TextPort != null) { Tab3Box4TextPort.Dispose(); Tab3Box4TextPort = null; }
            if (Tab3PdfAtt != null) { Tab3PdfAtt.Dispose(); Tab3PdfAtt = null; }
            if (Tab3PdfSaveAtt != null) { Tab3PdfSaveAtt.Dispose(); Tab3PdfSaveAtt = null; }
            if (Tab3SingleVCF != null) { Tab3SingleVCF.Dispose(); Tab3SingleVCF = null; }
            if (Tab4 != null) { Tab4.Dispose(); Tab4 = null; }
            if (Tab4FileCount != null) { Tab4FileCount.Dispose(); Tab4FileCount = null; }
            if (Tab4FileCountStatusText != null) { Tab4FileCountStatusText.Dispose(); Tab4FileCountStatusText = null; }
            if (Tab4FolderCountStatusText != null) { Tab4FolderCountStatusText.Dispose(); Tab4FolderCountStatusText = null; }
            if (Tab4ItemCountStatusText != null) { Tab4ItemCountStatusText.Dispose(); Tab4ItemCountStatusText = null; }
            if (Tab4ProgressBar != null) { Tab4ProgressBar.Dispose(); Tab4ProgressBar = null; }
            if (Tab4StatusText != null) { Tab4StatusText.Dispose(); Tab4StatusText = null; }
            if (Tab4StatusText2 != null) { Tab4StatusText2.Dispose(); Tab4StatusText2 = null; }
            if (Tab4StatusText3 != null) { Tab4StatusText3.Dispose(); Tab4StatusText3 = null; }
            if (Tab4Table != null) { Tab4Table.Dispose(); Tab4Table = null; }
            if (Tab4TableColumn1 != null) { Tab4TableColumn1.Dispose(); Tab4TableColumn1 = null; }
            if (Tab4TableColumn2 != null) { Tab4TableColumn2.Dispose(); Tab4TableColumn2 = null; }
            if (Tab4TableColumn3 != null) { Tab4TableColumn3.Dispose(); Tab4TableColumn3 = null; }
            if (Tab4TableColumn4 != null) { Tab4TableColumn4.Dispose(); Tab4TableColumn4 = null; }
            if (TabView != null) { TabView.Dispose(); TabView = null; }
            if (Tab3PdfMID != null) { Tab3PdfMID.Dispose(); Tab3PdfMID = null; }
        }

        /// <summary>
        /// Header drawn in code: a coloured top band with icon, title and subtitle, and a lighter
        /// menu strip with one button per ConstantsDll.titles entry. Each button reports its index
        /// through MenuItemClicked. UpdateFrames recomputes every frame whenever the view lays out
        /// or changes size.
        /// </summary>
        private sealed class ResizableHeaderView : NSView
        {
            private readonly NSView topView;
            private readonly NSView menuView;
            private readonly NSImageView iconView;
            private readonly NSTextField titleLabel;
            private readonly NSTextField subtitleLabel;
            private readonly NSButton[] menuButtons;
            /// <summary>
            /// Fixed text widths by button index. There must be one entry for each title in
            /// ConstantsDll.titles.
            /// </summary>
            private readonly nfloat[] textWidths = new nfloat[] { 40, 65, 70, 35, 65 };

            /// <summary>
            /// Raised with a button's zero-based index. ViewController handles it in
            /// HandleHeaderMenuItemClick.
            /// </summary>
            public event Action<int> MenuItemClicked;

            public ResizableHeaderView(CGRect frame) : base(frame)
            {
                WantsLayer = true;

                topView = CreateColoredView(NSColor.FromRgb(5, 122, 236));
                menuView = CreateColoredView(NSColor.FromRgb(154, 217, 234));

                iconView = new NSImageView
                {
                    Image = LoadResourceImage(ConstantsDll.FIVE09),
                    ImageScaling = NSImageScale.ProportionallyUpOrDown,
                    ImageAlignment = NSImageAlignment.TopLeft
                };
                topView.AddSubview(iconView);

                titleLabel = CreateLabel(ConstantsDll.PRODUCTNAMEFORIMAGE1, NSColor.White, NSFont.BoldSystemFontOfSize(20));
                subtitleLabel = CreateLabel(ConstantsDll.PRODUCTNAMEFORIMAGE2, NSColor.White, NSFont.BoldSystemFontOfSize(12));
                topView.AddSubview(titleLabel);
                topView.AddSubview(subtitleLabel);

                // Titles and ConstantsDll.imageNames are paired by index, so imageNames needs at
                // least as many entries as titles. Each button's click handler captures its own
                // index from Select.
                menuButtons = ConstantsDll.titles.Select((title, index) =>
                {
                    NSButton button = new NSButton
                    {
                        Title = title,
                        Image = LoadResourceImage(ConstantsDll.imageNames[index]),
                        ImagePosition = NSCellImagePosition.ImageLeft,
                        ImageScaling = NSImageScale.ProportionallyUpOrDown,
                        Bordered = false,
                        Transparent = false
                    };
                    button.ToolTip = title;

                    NSMutableAttributedString attributedTitle = new NSMutableAttributedString(title);
                    NSRange titleRange = new NSRange(0, title.Length);
                    attributedTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Black, titleRange);
                    attributedTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.BoldSystemFontOfSize(12), titleRange);
                    button.Cell.AttributedTitle = attributedTitle;

                    button.SetButtonType(NSButtonType.MomentaryPushIn);
                    button.Activated += (sender, args) => { MenuItemClicked?.Invoke(index); };

                    menuView.AddSubview(button);
                    return button;
                }).ToArray();

                AddSubview(topView);
                AddSubview(menuView);
                // Frames are set once here, and again by Layout and SetFrameSize.
                UpdateFrames();
            }

            /// <summary>
            /// WantsLayer is set before Layer is touched, so the nested initializer sets the
            /// background on the layer that this property creates.
            /// </summary>
            private static NSView CreateColoredView(NSColor color)
            {
                return new NSView
                {
                    WantsLayer = true,
                    Layer = { BackgroundColor = color.CGColor }
                };
            }

            /// <summary>
            /// A non-editable, borderless label with no background. A null text becomes an empty
            /// string.
            /// </summary>
            private static NSTextField CreateLabel(string text, NSColor color, NSFont font)
            {
                NSTextField label = new NSTextField();
                label.StringValue = text ?? string.Empty;
                label.Editable = false;
                label.Selectable = false;
                label.Bordered = false;
                label.DrawsBackground = false;
                label.TextColor = color;
                label.Font = font;
                label.Alignment = NSTextAlignment.Left;
                return label;
            }

            /// <summary>
            /// Looks for name with the ConstantsDll.FIVE04 extension in the main bundle and loads
            /// it from that path. If there is no such file, it falls back to NSImage.ImageNamed.
            /// </summary>
            private static NSImage LoadResourceImage(string name)
            {
                string path = NSBundle.MainBundle.PathForResource(name, ConstantsDll.FIVE04);
                if (string.IsNullOrEmpty(path))
                {
                    return NSImage.ImageNamed(name);
                }
                return new NSImage(path);
            }

            public override void Layout()
            {
                base.Layout();
                UpdateFrames();
            }

            /// <summary>
            /// If SetFrameSize runs before the constructor body has created topView and menuView,
            /// the guard skips layout, because UpdateFrames would otherwise dereference null.
            /// </summary>
            public override void SetFrameSize(CGSize newSize)
            {
                base.SetFrameSize(newSize);
                if (topView != null && menuView != null)
                {
                    UpdateFrames();
                }
            }

            /// <summary>
            /// The bottom 35 percent of the height is the menu strip and the rest is the top band.
            /// For a 98-point header the strip is 34.3 points and the band 63.7, which gives a
            /// 51.7-point icon at (12, 6) and text starting at x = 73.7.
            /// </summary>
            private void UpdateFrames()
            {
                CGRect bounds = Bounds;
                nfloat menuHeight = bounds.Height * 0.35f;

                topView.Frame = new CGRect(bounds.X, bounds.Y + menuHeight, bounds.Width, bounds.Height - menuHeight);
                menuView.Frame = new CGRect(bounds.X, bounds.Y, bounds.Width, menuHeight);

                nfloat iconSize = topView.Bounds.Height - 12;
                if (iconSize < 0)
                {
                    iconSize = 0;
                }
                iconView.Frame = new CGRect((nfloat)12, (nfloat)6, iconSize, iconSize);

                nfloat textX = 22 + iconSize;
                nfloat textWidth = topView.Bounds.Width - textX - 12;
                if (textWidth < 0)
                {
                    textWidth = 0;
                }

                // The font scale is the band width divided by 734, clamped to 0.8..1.15. At 734
                // points it is 1 (title 20, subtitle 12); at 1000 points it would be 1.36 and is
                // clamped to 1.15 (title 23).
                nfloat scale = topView.Bounds.Width / 734;
                if (scale < 0.8f)
                {
                    scale = 0.8f;
                }
                if (scale > 1.15f)
                {
                    scale = 1.15f;
                }

                titleLabel.Font = NSFont.BoldSystemFontOfSize(20 * scale);
                subtitleLabel.Font = NSFont.BoldSystemFontOfSize(12 * scale);
                titleLabel.Frame = new CGRect(textX, topView.Bounds.Height - 30, textWidth, (nfloat)25);
                subtitleLabel.Frame = new CGRect(textX, (nfloat)15, textWidth, (nfloat)18);

                nfloat buttonIconSize = menuView.Bounds.Height - 6;
                if (buttonIconSize < 0)
                {
                    buttonIconSize = 0;
                }

                // All buttons but the last run left to right from x = 10, each as wide as icon + 4
                // + its text width, with 18 points between them. With a 28.3-point icon the first
                // is 72.3 wide and the second starts at 100.3.
                nfloat x = 10;
                for (int i = 0; i < menuButtons.Length - 1; i++)
                {
                    nfloat buttonWidth = buttonIconSize + 4 + textWidths[i];
                    menuButtons[i].Frame = new CGRect(x, (nfloat)0, buttonWidth, menuView.Bounds.Height);
                    x += buttonWidth + 18;
                }

                // The last button is right-aligned 10 points from the strip's edge. With no
                // buttons, lastIndex is -1 and indexing throws, so ConstantsDll.titles must not be
                // empty.
                int lastIndex = menuButtons.Length - 1;
                nfloat lastWidth = buttonIconSize + 4 + textWidths[lastIndex];
                menuButtons[lastIndex].Frame = new CGRect(menuView.Bounds.Width - lastWidth - 10, (nfloat)0, lastWidth, menuView.Bounds.Height);
            }
        }

    }

}
