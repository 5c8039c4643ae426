/*
 * Runs the background export job: it walks the selected input entries and writes each readable
 * message file to the target chosen by iExportType. The targets are a new PST store, msg files,
 * MHTML, HTML, CSV, PDF, DOC or text files, one mbox file per folder, a nested mbox tree, or
 * folders on an IMAP server. Setup opens the run-wide target first: the PST store, the IMAP
 * connection and top folder, or the root mailbox file. Each entry then prepares its own
 * destination, and an inner loop loads each message and passes it to the branch for the chosen
 * format. Per-entry state lives in lists indexed by iMboxCountID, and view updates are queued with
 * BeginInvokeOnMainThread. A finished run queues OnExportComplete, while failed setup queues an
 * error completion or IMAP alerts and returns early.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Data;
using System.Collections;
using System.Collections.Generic;


using AppKit;
using Foundation;

using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;

using iText.Html2pdf;
using iText.Html2pdf.Resolver.Font;
using iText.Html2pdf.Attach;
using iText.Layout;
using iText.Layout.Font;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.IO.Image;

using Aspose.Words;
using Aspose.Words.Layout;

using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Drawing;

using Syncfusion.Pdf.Parsing;
using Syncfusion.XlsIORenderer;

using Syncfusion.DocIORenderer;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;


using Syncfusion.PresentationRenderer;
using Syncfusion.PresentationToPdfConverter;
using Syncfusion.Presentation;

namespace MacMBoxExport
{
  public partial class ViewController : NSViewController
	{
		/// <summary>
		/// Has the DoWork signature of a BackgroundWorker and runs off the main thread, so it never
		/// touches views directly; every view change is queued with BeginInvokeOnMainThread. Each
		/// string in inputListFin starts with a one-digit kind, 1 for a folder of message files and
		/// another digit for a single file, followed by the path shown to the user.
		/// TotFilesPerFolderCountList, inputListFinRoot, inputListDir and the status lists are read
		/// at the same index as inputListFin, so the skip paths below increment iMboxCountID before
		/// they continue.
		/// </summary>
		void bkThreadTab4Next_DoWork(object sender, DoWorkEventArgs eArgs)
		{
			// The start stamp is taken once, before any setup, so the log header records when the
			// job began even if a later step fails.
			string strStartLine = "Start Date & Time : "+System.DateTime.Now.ToString();
			// The header is logged inside its own try, so a failing log write is recorded as an
			// error and does not stop the export.
			try
			{
				Log.WriteLog("\n\n");
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog(strStartLine);
				Log.WriteLog("----------------------------------------------");
				Log.WriteLog("\n");
			}
			catch (Exception e)
			{
				// Each catch in this method logs the full exception text with its own location
				// tag, which is the way to trace a log line back to the step that failed.
				string sErrMsgX = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread01");
			}

			try
			{
				string strExportType;
				// GetExportTypeString gives the label written to the log. The same iExportType
				// number selects every format branch in the rest of the method.
				strExportType = GetExportTypeString(iExportType);
				Log.WriteLog("Saving Type : " + strExportType);
				Log.WriteLog("\n");

				ThreadInitializaion();

				System.DateTime today = System.DateTime.Now;
				// GetDateTimeFormats returns the current time rendered in each standard pattern of
				// the current culture. Entry 15 of that array is the stamp used in PST, IMAP and
				// mailbox names, so its exact text depends on the machine's culture settings.
				string[] dateTimeFormats = today.GetDateTimeFormats();

				// fldInfo1 is the PST folder that messages are currently added to. root keeps the
				// store's root folder so each entry can restart its folder walk from the top.
				FolderInfo fldInfo1 = null;
				FolderInfo root = null;

				// mbx writes the root mailbox file that receives single-file entries in the type 9
				// export, and pstCurrent holds the type 0 store. Both are disposed after the entry
				// loop.
				MboxrdStorageWriter mbx = null;
				PersonalStorage pstCurrent = null;

				// Type 0 creates one new Unicode PST per run in the destination folder.
				if (iExportType == 0)
				{
					string strDateTimeString = dateTimeFormats[15];

					// The file name is made unique with a counter. If '<stamp>_<prefix>.pst'
					// exists, the names tried next are '_1', '_2' and so on, until a free one is
					// found.
					string PSTFile = strDestFilePath + "/" + strDateTimeString + "_TalsaTix.pst";
					int iPSTCount = 1;
					while (File.Exists(PSTFile))
					{
						PSTFile = strDestFilePath + "/" + strDateTimeString + "_TalsaTix_" + iPSTCount.ToString() + ".pst";
						iPSTCount++;
					}
					try
					{
						// Without a store the run has nowhere to write. A failure here queues the
						// error completion and returns before the entry loop starts.
						pstCurrent = PersonalStorage.Create(PSTFile, FileFormatVersion.Unicode);
						fldInfo1 = pstCurrent.RootFolder;
						root = fldInfo1;

						// The store's display name is set to the same stamped name as the file.
						pstCurrent.Store.ChangeDisplayName(strDateTimeString + "_TalsaTix");
					}
					catch (Exception e)
					{
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread02");
						BeginInvokeOnMainThread(() =>
						{
							OnExportCompleteInCaseOfError();
						});
						return;
					}

				}

				// Type 10 uploads messages to an IMAP server. A connection is only attempted when
				// there is at least one input entry.
				if (iExportType == 10)
				{
					try
					{
						if (inputListFin.Count > 0)
						{
							// int.Parse throws on a non-numeric port. That exception skips the
							// inner catch and reaches the outer catch further down, which shows
							// the same alerts and resets the view.
							int imapPort = int.Parse(IMAPPort);
							try
							{
								// The client is given a timeout of 40000 in its own time unit.
								// SecurityOptions.Auto leaves the choice of connection security to
								// the library.
								imapClient = new ImapClient(IMAPHost, imapPort, IMAPEmail, IMAPPass);
								imapClient.Timeout = 40000;
								imapClient.SecurityOptions = SecurityOptions.Auto;
							}
							catch (Exception e)
							{
								// The alert is chosen by searching the formatted exception text in
								// the current culture, ignoring case. 'Invalid Credentials' gives
								// the login alert, 'TimeoutException' the timeout alert, and
								// anything else the generic IMAP alert.
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0201");
								if ((sErrMsgX.IndexOf("Invalid Credentials", System.StringComparison.CurrentCultureIgnoreCase))!=-1)
								{
									BeginInvokeOnMainThread(() =>
									{
										IMAPLoginAlert();
									});
								}
								else if ((sErrMsgX.IndexOf("TimeoutException", System.StringComparison.CurrentCultureIgnoreCase))!=-1)
								{
									BeginInvokeOnMainThread(() =>
									{
										IMAPTimeOutAlert();
									});
								}
								else
								{
									BeginInvokeOnMainThread(() =>
									{
										IMAPAlert();
									});
								}
								// After the alert, the progress bar is hidden, the close and back
								// buttons are restored, and the view steps back. The method then
								// returns without starting the export.
								BeginInvokeOnMainThread(() =>
								{
									HideFirstProgressBar();
								});
								BeginInvokeOnMainThread(() =>
								{
									ShowXButton();
								});
								BeginInvokeOnMainThread(() =>
								{
									EnableTab4BackButton();
								});
								BeginInvokeOnMainThread(() =>
								{
									BackButtonClick(null);
								});
								return;
							}

							string imapAccessToken;
							imapAccessToken = imapClient.AccessToken;

							string CurrentConnection;
							CurrentConnection = imapClient.CurrentConnection;

							if (imapClient == null)
							{
								Log.WriteErrorLog("imapclient is null in VC.Thread0203");
								BeginInvokeOnMainThread(() =>
								{
									BackButtonClick(null);
								});
								return;
							}
						}
					}
					catch (Exception e)
					{
						// Any other error in the IMAP setup, a bad port number included, gets the
						// same text-based alert choice and the same view reset before returning.
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0204");
						if ((sErrMsgX.IndexOf("Invalid Credentials", System.StringComparison.CurrentCultureIgnoreCase))!=-1)
						{
							BeginInvokeOnMainThread(() =>
							{
								IMAPLoginAlert();
							});
						}
						else if ((sErrMsgX.IndexOf("TimeoutException", System.StringComparison.CurrentCultureIgnoreCase))!=-1)
						{
							BeginInvokeOnMainThread(() =>
							{
								IMAPTimeOutAlert();
							});
						}
						else
						{
							BeginInvokeOnMainThread(() =>
							{
								IMAPAlert();
							});
						}
						BeginInvokeOnMainThread(() =>
						{
							HideFirstProgressBar();
						});
						BeginInvokeOnMainThread(() =>
						{
							ShowXButton();
						});
						BeginInvokeOnMainThread(() =>
						{
							EnableTab4BackButton();
						});
						BeginInvokeOnMainThread(() =>
						{
							BackButtonClick(null);
						});
						return;
					}

					// From here on, for type 10, strDestFilePath holds the IMAP folder name
					// '<prefix>_<stamp>' rather than a local path. Folder entries later append
					// '/<subfolder>' to it, and appends use it as the target folder.
					string strDateTimeString = dateTimeFormats[15];

					strDestFilePath = "TalsaTix_" + strDateTimeString;

					try
					{
						// A failure to create the top IMAP folder is only logged. The run
						// continues, and later appends still name this folder.
						CreateIMAPFolder(strDestFilePath, imapClient);
					}
					catch (Exception e)
					{
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread020401");
					}
				}


				// Type 9 builds a nested mailbox tree. Each mailbox is a file, and its children
				// live in a sibling directory with the same name plus '.sbd'.
				if (iExportType == 9)
				{
					string sPath = FindThunderbirdPath();
					// When FindThunderbirdPath returns the text 'Not Found', the chosen
					// destination folder is used as the tree root instead.
					if (sPath=="Not Found")
					{
						sPath=strDestFilePath;
					}

					try
					{
						// An empty path sets iThunderbirdPathAutoDetectionFailure to 1. Folder
						// entries then build their tree under strDestFilePath instead of
						// TBProfilePath.
						if(sPath.Length>0)
						{
							TBProfilePath=sPath;

							if (TBProfilePath.Length <= 0)
							{
								iThunderbirdPathAutoDetectionFailure = 1;
							}
							else
							{
								string strDateTimeString = dateTimeFormats[15];


								string tmpTBProfilePath = TBProfilePath;

								// For a root '/p' and stamp S, TBProfilePath becomes
								// '/p/<prefix>_S.sbd', and the root mailbox file is
								// '/p/<prefix>_S' beside it. strDestFilePath and the display path
								// switch to the .sbd directory, so the saved base for later
								// entries points inside it.
								TBProfilePath = TBProfilePath + "/" + "TalsaTix_" + strDateTimeString + ".sbd";
								strDestFilePathForDisplay=TBProfilePath;
								strDestFilePath=TBProfilePath;
								try
								{
									// A failure to create the directory is only logged. The
									// existence check below then decides whether the root mailbox
									// file is opened.
									Directory.CreateDirectory(TBProfilePath);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0205");
								}


								// The root mailbox file is only opened when its .sbd directory
								// exists, which keeps the file and its child directory together.
								if (Directory.Exists(TBProfilePath))
								{
									try
									{
										string rootMboxFile;

										rootMboxFile = tmpTBProfilePath + "/" + "TalsaTix_" + strDateTimeString;

										try
										{
											// mbx receives the messages of single-file entries. A
											// failure to open it is logged and alerted, but the
											// run continues.
											mbx = new MboxrdStorageWriter(new FileStream(rootMboxFile, FileMode.Create, FileAccess.Write), false);

										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0206");

											if (mbx != null)
											{
												mbx.Dispose();
											}

											BeginInvokeOnMainThread(() =>
											{
												MboxErrorAlert();
											});

										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0207");
									}
								}
							}
						}
						else
						{
							iThunderbirdPathAutoDetectionFailure = 1;
						}
					}
					catch (Exception e)
					{
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0208");
					}
				}

				// For type 8, subfldFs and subfldmbx hold the current folder entry's mbox stream
				// and writer and are closed at the end of each entry. iMboxCountID is the shared
				// index into the per-entry lists.
				MboxrdStorageWriter subfldmbx = null;
				FileStream subfldFs = null;
				int iMboxCountID = 0;

				// The first progress bar is hidden once setup has finished, before per-entry
				// progress starts.
				BeginInvokeOnMainThread(() =>
				{
					HideFirstProgressBar();
				});

				// The progress and processed-file counters start from zero for this run.
				IntermediateProgress=0;
				iCurMsgFilesCount = 0;

				// Several branches rewrite strDestFilePath for a single entry. The base
				// destination is therefore saved here and restored at the start of each entry.
				String tmp_strDestFilePath=strDestFilePath;

				foreach (string input in inputListFin)
				{

					// StopFlag is checked before each entry and before each message, so a stop
					// request takes effect at the next such boundary. The entry that was running
					// is then marked aborted further down.
					if (StopFlag)
					{
						break;
					}

					// subfldMbox is the type 9 writer for this entry's innermost mailbox. It is
					// disposed at the end of the entry.
					MboxrdStorageWriter subfldMbox = null;

					// The first character is the entry kind, and the rest is the display name. For
					// a single file, that display name is also the path the message is loaded
					// from.
					int iIsDir = int.Parse(input.Substring(0, 1));

					string strDisplayName = input.Remove(0, 1);

					string[] msgFilesInit;

					string strAttFolderName = string.Empty;
					string strCSVFile = string.Empty;

					// This restores the base destination saved before the loop, so changes made
					// for the previous entry do not carry over.
					strDestFilePath = tmp_strDestFilePath;

					iFileCountForDispaly++;

					// The status strings are shared fields. They are set here, and the queued
					// main-thread callbacks read whatever values the fields hold when they
					// actually run.
					Tab4FolderCountStatusUpdateStr=iCurFoldersCount.ToString()+"/"+iTotFoldersCount.ToString();
					Tab4FilesCountStatusUpdateStr=iCurMsgFilesCount.ToString()+"/"+iTotMsgFilesCount.ToString();
					// Inserting at the current index puts this entry's status, converted count and
					// failed count at the same position as the entry itself. The counts start at
					// zero and are updated while its messages are processed.
					ExportedStatusList.Insert(iMboxCountID,"in progress");
					iCurMsgFilesinFolderCount = 0;
					iCurConvertedMsgFilesPerFolder = 0;
					CurConvertedFilesPerFolderCountList.Insert(iMboxCountID,iCurConvertedMsgFilesPerFolder);
					FailedFilesPerFolderCountList.Insert(iMboxCountID,0);
					try
					{
						BeginInvokeOnMainThread(() =>
						{
							Tab4FolderStatusUpdate();
						});

						BeginInvokeOnMainThread(() =>
						{
							UpdateExportStatus();
						});

					}
					catch (Exception e)
					{
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread03");
					}
					// For a PST export, each entry starts its folder walk again from the store
					// root.
					if (iExportType == 0)
					{
						fldInfo1 = root;
					}

					// With radioFlag 1, each entry writes to its own destination from inputListDir
					// instead of the shared base.
					if (radioFlag == 1)
						strDestFilePath = inputListDir[iMboxCountID];

					// Folder entries collect only the files directly inside inputListFinRoot[i]
					// plus '/' plus the display name. The '*.msg*' pattern also matches longer
					// extensions, and the per-file check further down keeps only names ending in
					// msg.
					if (iIsDir == 1)
					{
						try
						{
							msgFilesInit = System.IO.Directory.GetFiles(inputListFinRoot[iMboxCountID] + "/" + strDisplayName, "*.msg*", SearchOption.TopDirectoryOnly);
						}
						catch (Exception e)
						{
							string sErrMsgX = string.Format("{0} exception caught", e);
							Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread04");
							// A folder that cannot be listed is skipped. Its status slot stays at
							// 'in progress' with zero counts.
							iMboxCountID++;
							continue;
						}

						string subFolderName = strDisplayName;

						// Type 0 mirrors the folder path inside the PST. The display name is split
						// at '/', and each part is found or added under the previous one. For
						// 'Mail/Work/Old' the walk goes root, Mail, Work, Old and leaves fldInfo1
						// on Old, where this entry's messages are added.
						if (iExportType == 0)
						{

							try
							{
								int iPSTPathIndexer = 0;
								while (iPSTPathIndexer != -1)
								{

									iPSTPathIndexer = subFolderName.IndexOf('/');
									if (iPSTPathIndexer != -1)
									{
										string pstrFolderName;
										pstrFolderName = subFolderName.Substring(0, iPSTPathIndexer);
										// A null result means the part does not exist yet, so it
										// is added. Otherwise the existing folder is reused, so
										// entries with a shared prefix share PST folders.
										FolderInfo tmpfldInfo = fldInfo1.GetSubFolder(pstrFolderName, true);

										if (tmpfldInfo == null)
										{
											fldInfo1 = fldInfo1.AddSubFolder(pstrFolderName);
										}
										else
										{
											fldInfo1 = tmpfldInfo;
										}

										// The consumed part and its '/' are removed:
										// 'Mail/Work/Old' becomes 'Work/Old' for the next pass.
										subFolderName = subFolderName.Remove(0, iPSTPathIndexer + 1);

									}
									else
									{
										// The last part has no '/' left. It is resolved the same
										// way, and the loop exits with fldInfo1 on the deepest
										// folder.
										string pstrFolderName;

										pstrFolderName = subFolderName;
										FolderInfo tmpfldInfo = fldInfo1.GetSubFolder(pstrFolderName, true);

										if (tmpfldInfo == null)
										{
											fldInfo1 = fldInfo1.AddSubFolder(pstrFolderName);
										}
										else
										{
											fldInfo1 = tmpfldInfo;
										}
										break;
									}
								}
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread05");
								iMboxCountID++;
								continue;
							}
						}

						// Non-PST exports choose where this folder's output goes. Type 9 builds
						// nested mailbox files, type 10 creates an IMAP folder, and the file
						// formats create a local subfolder when radioFlag is 0.
						if (iExportType != 0)
						{
							if (iExportType == 9)
							{
								string profilePath = "";
								string tmpSubFldName = "";

								try
								{
									// The tree root is the chosen destination when path detection
									// failed, and otherwise the stamped .sbd directory.
									if (iThunderbirdPathAutoDetectionFailure == 1)
									{
										profilePath = strDestFilePath;
									}
									else
									{
										profilePath = TBProfilePath;
									}

									tmpSubFldName = inputListFinRoot[iMboxCountID];

									int iPosIndex=subFolderName.IndexOf(tmpSubFldName, System.StringComparison.CurrentCultureIgnoreCase);
									if (iPosIndex!=-1)
									{
										tmpSubFldName=subFolderName.Remove(iPosIndex,tmpSubFldName.Length+1);
									}

									string tmpPath = profilePath;
									string tmpPathInner = "";

									string[] sSubDirLst;

									// The parts returned by getSubDirInfo are walked in order.
									// Each part adds a '<part>.sbd' directory under the previous
									// one, and its mailbox file sits beside that directory in the
									// parent. With parts Inbox and Work under '/p', this gives
									// '/p/Inbox.sbd', an empty '/p/Inbox',
									// '/p/Inbox.sbd/Work.sbd', and the writer's file
									// '/p/Inbox.sbd/Work'.
									sSubDirLst = getSubDirInfo(subFolderName);

									if(sSubDirLst!= null)
									{
										for (int iSubDirLstIndex=0; iSubDirLstIndex<sSubDirLst.Length;iSubDirLstIndex++)
										{
											string sCurSubDirName;
											sCurSubDirName=sSubDirLst[iSubDirLstIndex];

											// tmpPathInner keeps the parent directory, where this
											// level's mailbox file goes, before tmpPath descends
											// into the new .sbd directory.
											tmpPathInner=tmpPath;
											tmpPath = tmpPath + "/" + sCurSubDirName+ ".sbd";

											if (!Directory.Exists(tmpPath))
											{
												Directory.CreateDirectory(tmpPath);
											}

											if (Directory.Exists(tmpPath))
											{
												try
												{
													string mboxFile;

													mboxFile = tmpPathInner + "/" + sCurSubDirName;

													// Existing mailbox files are left untouched. A
													// missing file is created empty for parent levels
													// and opened with a writer only for the last level,
													// which receives this entry's messages.
													if(!File.Exists(mboxFile))
													{
														if(iSubDirLstIndex==(sSubDirLst.Length-1))
														{
															try
															{
																subfldMbox = new MboxrdStorageWriter(new FileStream(mboxFile, FileMode.Create, FileAccess.Write), false);

															}
															catch (Exception e)
															{
																string sErrMsgX = string.Format("{0} exception caught", e);
																Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0209");

																if (subfldMbox != null)
																{
																	subfldMbox.Dispose();
																}

																BeginInvokeOnMainThread(() =>
																{
																	MboxErrorAlert();
																});

																iMboxCountID++;

																iFileCountForDispaly++;

																continue;
															}
														}
														else
														{
															// Parent mailboxes only need to exist as files, so
															// the stream from File.Create is closed at once,
															// leaving an empty file.
															using (File.Create(mboxFile))
															{

															}
														}
													}
												}
												catch (Exception e)
												{
													string sErrMsgX = string.Format("{0} exception caught", e);
													Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread0210");
													iMboxCountID++;
													iFileCountForDispaly++;

												}
											}
										}
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread02011");
									iMboxCountID++;
									iFileCountForDispaly++;
									continue;
								}
							}
							else if (iExportType == 10)
							{
								// For IMAP, the subfolder is created below the current IMAP
								// folder. strDestFilePath switches to it only if creation
								// succeeded; otherwise messages go to the parent folder.
								string tmpSaveFolder = strDestFilePath + "/" + subFolderName;

								try
								{
									CreateIMAPFolder(tmpSaveFolder, imapClient);
									strDestFilePath = tmpSaveFolder;
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread020401");
								}
							}
							else
							{
								// With radioFlag 0, the source folder name is recreated under the
								// base destination. If that fails, files are written to the base
								// folder itself.
								if (radioFlag == 0)
								{
									string tmpSaveFolder = strDestFilePath + "/" + subFolderName;
									try
									{
										System.IO.Directory.CreateDirectory(tmpSaveFolder);
										strDestFilePath = tmpSaveFolder;
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread06");
									}
								}
							}
						}

						// Type 8 writes one mbox file per folder entry, named after the last path
						// part. For example, 'Mail/Inbox/' loses its trailing slash and becomes
						// '<dest>/Inbox.mbox'.
						if (iExportType == 8)
						{
							string tmpMboxFile = string.Empty;
							try
							{
								// The trailing slash is removed first. Otherwise LastIndexOf would
								// find the final character instead of the separator before the
								// last part.
								if (strDisplayName.Substring(strDisplayName.Length - 1, 1) == "/")
								{
									strDisplayName = strDisplayName.Remove(strDisplayName.Length - 1, 1);
								}
								int iIndLst = strDisplayName.LastIndexOf("/");
								if (iIndLst != -1)
								{
									string mboxFileName = strDisplayName.Substring(iIndLst + 1, strDisplayName.Length - iIndLst - 1);
									tmpMboxFile = strDestFilePath + "/" + mboxFileName + ".mbox";
								}
								else
								{
									tmpMboxFile = strDestFilePath + "/" + strDisplayName + ".mbox";
								}
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread07");
								// If name parsing throws, a fixed file name inside a folder named
								// after the entry is used instead.
								tmpMboxFile = strDestFilePath + "/" + strDisplayName + "/TalsaTix.mbox";
							}

							// The mbox file is created only when the folder has at least one
							// counted message, so empty folders leave no file behind.
							if (TotFilesPerFolderCountList[iMboxCountID] > 0)
							{
								try
								{
									int subFilecnt=0;
									// Paths longer than 250 characters are cut to their first 250
									// characters and given '.mbox' again. If that shorter name is
									// taken, '_0', '_1' and so on are tried.
									if(tmpMboxFile.Length>250){
										string subTmpMbxFilePath=tmpMboxFile.Remove(250,tmpMboxFile.Length-250);
										tmpMboxFile=subTmpMbxFilePath;
										tmpMboxFile+=".mbox";
										subFilecnt=0;
										while(File.Exists(tmpMboxFile)){
											tmpMboxFile=subTmpMbxFilePath+"_"+subFilecnt.ToString()+".mbox";
											subFilecnt++;
										}
									}

									// Creating and deleting an empty file checks that the name can
									// be made on disk. A failure is only logged, and the real open
									// below reports its own error.
									using (File.Create(tmpMboxFile))
									{

									}

									if (File.Exists(tmpMboxFile))
									{
										File.Delete(tmpMboxFile);
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread08");
								}

								try
								{
									// If the writer cannot be opened, an alert is queued and the
									// whole entry is skipped, since its messages have nowhere to
									// go.
									subfldFs = new FileStream(tmpMboxFile, FileMode.Create, FileAccess.Write);
									subfldmbx = new MboxrdStorageWriter(subfldFs, false);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread09");

									if (subfldmbx != null)
									{
										subfldmbx.Dispose();
									}

									BeginInvokeOnMainThread(() =>
									{
										MboxErrorAlert();
									});
									iMboxCountID++;
									continue;

								}
							}
						}

						// Type 6 writes one CSV per folder entry, named after the last path part
						// as in the mbox case. Attachments go to an 'Attachments' folder under the
						// destination.
						if(iExportType == 6)
						{
							try
							{
								if (strDisplayName.Substring(strDisplayName.Length - 1, 1) == "/")
								{
									strDisplayName = strDisplayName.Remove(strDisplayName.Length - 1, 1);
								}
								int iIndLst = strDisplayName.LastIndexOf("/");
								if (iIndLst != -1)
								{
									string csvFileName = strDisplayName.Substring(iIndLst + 1, strDisplayName.Length - iIndLst - 1);
									strCSVFile = strDestFilePath + "/" + csvFileName + ".csv";
								}
								else
								{
									strCSVFile = strDestFilePath + "/" + strDisplayName + ".csv";
								}
								try
								{
									strAttFolderName = strDestFilePath+"/Attachments";
									System.IO.Directory.CreateDirectory(strAttFolderName);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread10");
									// If the attachments folder cannot be made, attachments go to
									// a folder named after the entry.
									strAttFolderName = strDestFilePath + "/" + strDisplayName;
								}
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread11");
								// If the name parsing itself throws, both the attachments and a
								// fixed-name CSV go into a folder named after the entry.
								strAttFolderName = strDestFilePath + "/" + strDisplayName;
								strCSVFile = strDestFilePath + "/" + strDisplayName + "/TalsaTix.csv";
							}
						}
					}
					else
					{
						// A single-file entry becomes a one-item list, so the same message loop
						// serves both kinds of entry.
						msgFilesInit = new string[1];
						msgFilesInit[0] = strDisplayName;

						// For a PST, a single file goes to a folder named after its parent
						// directory. 'x/Inbox/a.msg' is cut at the last '/' to 'x/Inbox', and its
						// last part 'Inbox' is found or added under the current folder. A bare
						// file name with no '/' goes to a folder called Inbox.
						if (iExportType == 0)
						{
							try
							{
								int iRootDel = strDisplayName.LastIndexOf("/");
								if (iRootDel != -1)
								{
									string msgFldName = strDisplayName.Remove(iRootDel, strDisplayName.Length - iRootDel);
									iRootDel = msgFldName.LastIndexOf("/");
									if (iRootDel != -1)
									{
										msgFldName = msgFldName.Substring(iRootDel + 1, msgFldName.Length - iRootDel - 1);
									}
									FolderInfo tmpfldInfo = fldInfo1.GetSubFolder(msgFldName, true);

									if (tmpfldInfo == null)
									{
										fldInfo1 = fldInfo1.AddSubFolder(msgFldName);

									}
									else
									{
										fldInfo1 = tmpfldInfo;
									}

								}
								else
								{
									FolderInfo tmpfldInfo = fldInfo1.GetSubFolder("Inbox", true);

									if (tmpfldInfo == null)
									{
										fldInfo1 = fldInfo1.AddSubFolder("Inbox");
									}
									else
									{
										fldInfo1 = tmpfldInfo;
									}
								}
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread12");
								iMboxCountID++;
								continue;
							}
						}

						// Type 6 single files use the same parent-directory name and write a
						// fixed-name CSV in '<dest>/<parent>', with attachments in
						// '<parent>/Attachments'.
						if (iExportType == 6)
						{
							try
							{
								int iRootDel = strDisplayName.LastIndexOf("/");
								if (iRootDel != -1)
								{
									string msgFldName = strDisplayName.Remove(iRootDel, strDisplayName.Length - iRootDel);
									iRootDel = msgFldName.LastIndexOf("/");
									if (iRootDel != -1)
									{
										msgFldName = msgFldName.Substring(iRootDel + 1, msgFldName.Length - iRootDel -1);
									}
									strCSVFile = strDestFilePath + "/" + msgFldName + "/TalsaTix.csv";
									strAttFolderName = strDestFilePath + "/" + msgFldName + "/Attachments";
									// Creating the attachments folder also creates the parent
									// folder that the CSV needs. If that fails, both the CSV and
									// the attachments fall back to the destination root.
									try
									{
										System.IO.Directory.CreateDirectory(strAttFolderName);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread13");
										// The fallback first tries '<prefix>.csv' in the
										// destination root. Only when that file does not exist
										// does the loop run, picking the first free
										// '<prefix>_1.csv', '<prefix>_2.csv' and so on. When
										// '<prefix>.csv' already exists, it is kept and rows are
										// appended to it.
										strCSVFile = strDestFilePath + "/TalsaTix.csv";
										if (!File.Exists(strCSVFile))
										{
											int iCsvNameCount = 1;
											bool bFileExists = true;
											while (bFileExists)
											{
												strCSVFile = strDestFilePath + "/TalsaTix_" + iCsvNameCount.ToString() + ".csv";
												bFileExists = File.Exists(strCSVFile);
												iCsvNameCount++;
											}
										}
										strAttFolderName = strDestFilePath;
									}
								}
								else
								{
									// A bare file name with no '/' uses the same root-level CSV
									// naming.
									strCSVFile = strDestFilePath + "/TalsaTix.csv";
									strAttFolderName = strDestFilePath;
									if (!File.Exists(strCSVFile))
									{
										int iCsvNameCount = 1;
										bool bFileExists = true;
										while (bFileExists)
										{
											strCSVFile = strDestFilePath + "/TalsaTix_" + iCsvNameCount.ToString() + ".csv";
											bFileExists = File.Exists(strCSVFile);
											iCsvNameCount++;
										}
									}
								}

							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread14");
								strCSVFile = strDestFilePath + "/TalsaTix.csv";
								strAttFolderName = strDestFilePath;
								if (!File.Exists(strCSVFile))
								{
									int iCsvNameCount = 1;
									bool bFileExists = true;
									while (bFileExists)
									{
										strCSVFile = strDestFilePath + "/TalsaTix_" + iCsvNameCount.ToString() + ".csv";
										bFileExists = File.Exists(strCSVFile);
										iCsvNameCount++;
									}
								}
							}
						}

						// Type 8 single files go to a fixed-name mbox file in '<dest>/<parent>'.
						// That file is opened with FileMode.Create each time such an entry is
						// processed.
						if (iExportType == 8)
						{
							string tmpMboxFile = string.Empty;
							try
							{
								int iRootDel = strDisplayName.LastIndexOf("/");
								if (iRootDel != -1)
								{
									string msgFldName = strDisplayName.Remove(iRootDel, strDisplayName.Length - iRootDel);
									iRootDel = msgFldName.LastIndexOf("/");
									if (iRootDel != -1)
									{
										msgFldName = msgFldName.Substring(iRootDel + 1, msgFldName.Length - iRootDel - 1);
									}
									tmpMboxFile = strDestFilePath + "/" + msgFldName + "/TalsaTix.mbox";
									try
									{
										System.IO.Directory.CreateDirectory(strDestFilePath + "/" + msgFldName);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread15");
										// If the parent folder cannot be made, the mbox falls back
										// to the destination root, using the same counter naming
										// as the CSV fallback.
										tmpMboxFile = strDestFilePath + "/TalsaTix.mbox";
										if (!File.Exists(tmpMboxFile))
										{
											int iMboxNameCount = 1;
											bool bFileExists = true;
											while (bFileExists)
											{
												tmpMboxFile = strDestFilePath + "/TalsaTix_" + iMboxNameCount.ToString() + ".mbox";
												bFileExists = File.Exists(tmpMboxFile);
												iMboxNameCount++;
											}
										}
									}
									try
									{
										// The 250-character cut and the create-and-delete probe
										// work as in the folder case above.
										if(tmpMboxFile.Length>250){
											string subTmpMbxFilePath=tmpMboxFile.Remove(250,tmpMboxFile.Length-250);
											tmpMboxFile=subTmpMbxFilePath;
											tmpMboxFile+=".mbox";
											int subFilecnt=0;
											while(File.Exists(tmpMboxFile)){
												tmpMboxFile=subTmpMbxFilePath+"_"+subFilecnt.ToString()+".mbox";
												subFilecnt++;
											}
										}

										using (File.Create(tmpMboxFile))
										{

										}

										if (File.Exists(tmpMboxFile))
										{
											File.Delete(tmpMboxFile);
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread16");
									}

									try
									{
										subfldFs = new FileStream(tmpMboxFile, FileMode.Create, FileAccess.Write);
										subfldmbx = new MboxrdStorageWriter(subfldFs, false);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread17");

										if (subfldmbx != null)
										{
											subfldmbx.Dispose();
										}

										BeginInvokeOnMainThread(() =>
										{
											MboxErrorAlert();
										});
										iMboxCountID++;
										continue;

									}
								}
								else
								{
									strCSVFile = strDestFilePath + "/TalsaTix.csv";
									strAttFolderName = strDestFilePath;
								}
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread18");
								strCSVFile = strDestFilePath + "/TalsaTix.csv";
								strAttFolderName = strDestFilePath;
							}
						}
					}

					// The per-message progress step is ProgressValue divided by the entry's
					// counted files. A count of zero or less is treated as 1, so the division
					// never uses zero. With ProgressValue 100 and 4 files, each message adds 25.
					int tmpCountUsed = 0;
					if (TotFilesPerFolderCountList[iMboxCountID]<=0)
					{
						tmpCountUsed = 1;
					}
					else
					{
						tmpCountUsed = TotFilesPerFolderCountList[iMboxCountID];
					}

					IntermediateProgressValue = (ProgressValue / tmpCountUsed);

					// Each name in the list is visited once. The counters at the end of this loop
					// advance for every name that gets that far, whether or not it was converted.
					foreach (string strCurMsgFileName in msgFilesInit)
					{
						// Only names that end in 'msg' after lower-casing are converted; other
						// names are just counted.
						if (strCurMsgFileName.ToLower().EndsWith("msg", StringComparison.CurrentCulture))
						{
							// When strProductType is '1', at most 25 messages per entry are
							// processed. Reaching the limit ends this entry's loop like a stop
							// request, but does not set StopFlag.
							if (StopFlag || ((strProductType == "1") && (iCurMsgFilesinFolderCount >= 25)))
							{
								break;
							}

							FileInfo msgFileInfo;
							string msgFileName="";
							try
							{
								msgFileInfo = new FileInfo(strCurMsgFileName);	// to get the msg file name without extension
								// Empty files are skipped before any conversion. This continue
								// also bypasses the file counters at the end of the loop.
								if (msgFileInfo.Length <= 0)
								{
									continue;
								}

								// The last four characters ('.msg') are removed, giving the bare
								// name passed to GetSavingName. If FileInfo fails, msgFileName
								// stays empty and processing continues.
								msgFileName = msgFileInfo.Name.Remove(msgFileInfo.Name.Length - 4, 4);

							}
							catch (Exception)
							{

							}

							// The folder label shows the entry's display name for folders and
							// 'Root' for single files.
							if (iIsDir == 1)
							{
								Tab4FolderStatusUpdateStr = strDisplayName;
							}
							else
							{
								Tab4FolderStatusUpdateStr = "Root";
							}
							Tab4FolderCountStatusUpdateStr=iCurFoldersCount.ToString()+"/"+iTotFoldersCount.ToString();
							Tab4FilesCountStatusUpdateStr=iCurMsgFilesCount.ToString()+"/"+iTotMsgFilesCount.ToString();
							try
							{
								BeginInvokeOnMainThread(() =>
								{
									Tab4FolderStatusUpdate();
								});
							}
							catch (Exception e)
							{
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread19");
							}

							// The current file path is published before the file is loaded, so the
							// view names the file being worked on.
							Tab4FileStatusUpdateStr = strCurMsgFileName;
							BeginInvokeOnMainThread(() =>
							{
								Tab4FileStatusUpdate();
							});

							Tab4CurXMLFileContactUpdateStr=iCurMsgFilesinFolderCount.ToString();
							BeginInvokeOnMainThread(() =>
							{
								UpdateExportStatus();
							});

							// IntermediateProgress grows by one step per message before the bar
							// update is queued.
							IntermediateProgress+=IntermediateProgressValue;
							BeginInvokeOnMainThread(() =>
							{
								UpdateIntermediateProgressBarLevel2();
							});

							MailMessage eml = null;
							MapiMessage msg = null;

							try
							{
								// Each message is loaded as a MailMessage and also converted to a
								// Unicode MapiMessage. The branches below read DeliveryTime from
								// msg, add msg to the PST, and use eml for every file save.
								eml = MailMessage.Load(strCurMsgFileName);
								msg = MapiMessage.FromMailMessage(eml, MapiConversionOptions.UnicodeFormat);
								string strBody = msg.Body;
							}
							catch (Exception e)
							{
								// A file that fails to load or convert has whatever was created
								// disposed. It is counted as processed and skipped, so it later
								// shows up in the failed count.
								string sErrMsgX = string.Format("{0} exception caught", e);
								Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread20");
								if (msg != null)
								{
									msg.Dispose();
								}

								if (eml != null)
								{
									eml.Dispose();
								}
								iCurMsgFilesCount++;
								iCurMsgFilesinFolderCount++;
								continue;
							}

							// Type 0 adds the converted message to the PST folder chosen for this
							// entry.
							if (iExportType == 0)
							{
								try
								{
									fldInfo1.AddMessage(msg);
									iTotConvertedMsgFiles++;
									iCurConvertedMsgFilesPerFolder++;
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread21");
								}
							}
							else if (iExportType == 10)
							{
								try
								{
									try
									{
										// Before appending, the message is saved in msg form to
										// memory. Only messages under 25 × 1024 × 1024 =
										// 26,214,400 bytes are appended. A larger message, or one
										// that cannot be measured, leaves the flag false and is
										// passed over without being counted as converted.
										Boolean is_size_less_flag=false;
										try
										{
											System.IO.MemoryStream ms=new System.IO.MemoryStream();
											eml.Save(ms,SaveOptions.DefaultMsg);
											if(ms.Length<25*1024*1024)
											{
												is_size_less_flag=true;
											}
										}
										catch(Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread180");

										}
										while(true)
										{
											try
											{
												if(is_size_less_flag){
													// The message goes to the IMAP folder whose name is
													// held in strDestFilePath.
													imapClient.AppendMessages(strDestFilePath, new MailMessage[] { eml });
													iTotConvertedMsgFiles++;
													iCurConvertedMsgFilesPerFolder++;
												}
												break;
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread181");
												// After a failed append, IMAPAppendAlertReturnFlag
												// is set to 2, and the empty loop below repeats
												// until the flag holds another value. A value of 1
												// abandons this message; any other value retries the
												// append.
												IMAPAppendAlertReturnFlag=2;

												do
												{
												}
												while(IMAPAppendAlertReturnFlag==2);

												if(IMAPAppendAlertReturnFlag==1){
													break;
												}
											}
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread182");
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread30");
								}
							}
							else if (iExportType == 1 || iExportType == 2)
							{
								// Types 1 and 2 save the message with the library's default msg
								// options. Type 2 differs only by adding 'x' to the final
								// extension, so 'Report.msg' becomes 'Report.msgx'.
								string strMsgDateFileName = string.Empty;
								string strDest = string.Empty;

								try
								{
									// GetSavingName chooses the base name from the message, its
									// source name and the per-entry counter. If it throws, the
									// counter alone is used: with a counter of 4 the name is '4'.
									strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread22");
									strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
								}

								// Each of the three branches builds the same '<dest>/<name>.msg'
								// path.
								if (iIsDir == 2)
								{
									strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
								}
								else
								{
									if (radioFlag == 1)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
									}
									else
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
									}
								}

								// A taken name gets the counter appended. If 'Report.msg' exists
								// and the counter is 7, the path becomes 'Report_7.msg'.
								if (File.Exists(strDest))
								{
									strDest = string.Empty;
									if (iIsDir == 2)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
									}
									else
									{
										if (radioFlag == 1)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
										}
										else
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
										}
									}
								}

								try
								{
									// Paths over 250 characters are cut to 250 characters and
									// given the extension again. '_0', '_1' and so on are then
									// tried while the cut name is taken.
									if(strDest.Length>250){
										string subFileName=strDest.Remove(250,strDest.Length-250);
										strDest=subFileName;
										strDest+=".msg";
										int subFilecnt=0;
										while(File.Exists(strDest)){
											strDest=subFileName+"_"+subFilecnt.ToString()+".msg";
											subFilecnt++;
										}
									}

									// Creating an empty file tests that the name is valid and
									// writable. If the probe file exists, it is deleted and the
									// name is kept. If it was never created, or cannot be deleted,
									// the name falls back to '<dest>/<counter>.msg'.
									using (File.Create(strDest))
									{
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread23");
								}

								if (File.Exists(strDest))
								{
									try
									{
										File.Delete(strDest);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread24");
										strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
									}
								}
								else
								{
									strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
								}

								if (iExportType == 2) {
									strDest += "x";
								}

								try
								{
									// Only a successful save counts toward the run total and the
									// entry's converted count.
									eml.Save(strDest, SaveOptions.DefaultMsg);
									iTotConvertedMsgFiles++;
									iCurConvertedMsgFilesPerFolder++;
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in ThreadT26");
								}
							}
							else if (iExportType == 3)
							{
								// Type 3 uses the same naming and probe steps as types 1 and 2.
								string strMsgDateFileName = string.Empty;
								string strDest = string.Empty;

								try
								{
									strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread27");
									strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
								}

								if (iIsDir == 2)
								{
									strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
								}
								else
								{
									if (radioFlag == 1)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
									}
									else
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".msg";
									}
								}

								if (File.Exists(strDest))
								{
									strDest = string.Empty;
									if (iIsDir == 2)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
									}
									else
									{
										if (radioFlag == 1)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
										}
										else
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
										}
									}
								}

								try
								{
									if(strDest.Length>250){
										string subFileName=strDest.Remove(250,strDest.Length-250);
										strDest=subFileName;
										strDest+=".msg";
										int subFilecnt=0;
										while(File.Exists(strDest)){
											strDest=subFileName+"_"+subFilecnt.ToString()+".msg";
											subFilecnt++;
										}
									}

									using (File.Create(strDest))
									{
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread28");
								}



								if (File.Exists(strDest))
								{
									try
									{
										File.Delete(strDest);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread29");
										strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
									}
								}
								else
								{
									strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".msg";
								}

								try
								{
									// Type 3 saves a Unicode msg file with PreserveOriginalDates
									// set, instead of using the default msg options.
									MsgSaveOptions msgOptions = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
									msgOptions.PreserveOriginalDates = true;
									eml.Save(strDest,msgOptions);
									iTotConvertedMsgFiles++;
									iCurConvertedMsgFilesPerFolder++;

								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread30");

								}

							}
							else if ((iExportType == 4) || (iExportType == 5))
							{
								// Type 5 writes MHTML and type 4 writes HTML with saved
								// attachments. Both use the same naming and probe steps as the msg
								// exports.
								if (iExportType == 5)
								{
									string strMsgDateFileName = string.Empty;
									string strDest = string.Empty;
									try
									{
										strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread31");
										strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
									}

									if (iIsDir == 2)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".mht";
									}
									else
									{
										if (radioFlag == 1)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".mht";
										}
										else
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".mht";
										}
									}
									if (File.Exists(strDest))
									{
										strDest = string.Empty;
										if (iIsDir == 2)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".mht";
										}
										else
										{
											if (radioFlag == 1)
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".mht";
											}
											else
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".mht";
											}
										}
									}

									try
									{
										if(strDest.Length>250){
											string subFileName=strDest.Remove(250,strDest.Length-250);
											strDest=subFileName;
											strDest+=".mht";
											int subFilecnt=0;
											while(File.Exists(strDest)){
												strDest=subFileName+"_"+subFilecnt.ToString()+".mht";
												subFilecnt++;
											}
										}

										using (File.Create(strDest))
										{
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" VC.Thread32");
									}

									if (File.Exists(strDest))
									{
										try
										{
											File.Delete(strDest);
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread33");
											strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".mht";
										}
									}
									else
									{
										strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".mht";
									}

									try
									{
										// The body encoding is set to UTF-8 before the MHTML is
										// written.
										eml.BodyEncoding=System.Text.Encoding.UTF8;
										eml.Save(strDest, SaveOptions.DefaultMhtml);
										iTotConvertedMsgFiles++;
										iCurConvertedMsgFilesPerFolder++;
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VCThread34");
									}
								}
								else
								{
									try
									{
										string strMsgDateFileName = string.Empty;
										string strDest = string.Empty;
										try
										{
											strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread35");
											strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
										}

										// HTML attachments go into an 'Attachments' folder inside
										// the destination when the destination exists, and
										// straight into the destination otherwise.
										string AttachFldPath = strDestFilePath;
										if (iIsDir == 2)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
										}
										else
										{
											if (radioFlag == 1)
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
											}
											else
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
											}
										}

										try
										{
											if (Directory.Exists(AttachFldPath))
											{
												AttachFldPath = AttachFldPath + "/" + "Attachments";
												try
												{
													Directory.CreateDirectory(AttachFldPath);
												}
												catch (Exception e)
												{
													string sErrMsgX = string.Format("{0} exception caught", e);
													Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread36");
													AttachFldPath = strDestFilePath;
												}
											}
											else
											{
												AttachFldPath = strDestFilePath;
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread37");
											AttachFldPath = strDestFilePath;
										}

										if (File.Exists(strDest))
										{
											strDest = string.Empty;
											if (iIsDir == 2)
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
											else
											{
												if (radioFlag == 1)
												{
													strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
												}
												else
												{
													strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
												}
											}
										}

										try
										{
											if(strDest.Length>250){
												string subFileName=strDest.Remove(250,strDest.Length-250);
												strDest=subFileName;
												strDest+=".html";
												int subFilecnt=0;
												while(File.Exists(strDest)){
													strDest=subFileName+"_"+subFilecnt.ToString()+".html";
													subFilecnt++;
												}
											}

											using (File.Create(strDest))
											{
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread38");
										}

										if (File.Exists(strDest))
										{
											try
											{
												File.Delete(strDest);
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread39");
												strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
										}
										else
										{
											strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".html";
										}

										// The library first writes the message HTML to this path.
										// The file is then read back, wrapped with a header block,
										// and overwritten with the combined text. The message
										// counts as converted once this first save succeeds.
										string htmlFileName = strDest;

										try
										{
											eml.BodyEncoding=System.Text.Encoding.UTF8;
											eml.Save(htmlFileName, SaveOptions.DefaultHtml);
											iTotConvertedMsgFiles++;
											iCurConvertedMsgFilesPerFolder++;

										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread40 func");

										}

										// The saved body is read back as raw bytes and is decoded
										// as UTF-8 when it is appended after the header.
										byte[] htmlData = System.IO.File.ReadAllBytes(htmlFileName);
										MapiMessage newMsg = null;

										try
										{
											// A fresh MapiMessage is made from eml to list and
											// save the attachments.
											newMsg = MapiMessage.FromMailMessage(eml, MapiConversionOptions.UnicodeFormat);
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread41");
										}

										string strDateTX = string.Empty;
										try
										{
											strDateTX = eml.Date.ToString();
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread42");
										}

										string strCCTX = string.Empty;
										try
										{
											if (eml.CC.Count > 0)
											{
												strCCTX = eml.CC.ToString();
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread43");
										}

										string strAttFiles = string.Empty;

										try
										{
											// Attachment names come from LongFileName, then
											// DisplayName, then FileName. Non-empty names are
											// collected into a ';'-separated list for the header.
											// Before saving, colon, asterisk, question mark, angle
											// brackets, bar, double quote, backslash, slash, tab
											// and newline are each replaced by '_', so 'a/b:c.pdf'
											// is saved as 'a_b_c.pdf'. A failure stops the
											// remaining attachments but not the HTML.
											foreach (MapiAttachment att in newMsg.Attachments)
											{
												string attRealFileName = string.Empty;
												if (att.LongFileName != null)
												{
													attRealFileName = att.LongFileName;
												}
												else if (att.DisplayName != null)
												{
													attRealFileName = att.DisplayName;
												}
												else if (att.FileName != null)
												{
													attRealFileName = att.FileName;
												}
												if (attRealFileName.Length > 0)
												{
													strAttFiles += attRealFileName;
													strAttFiles += ";";
												}

												attRealFileName=attRealFileName.Replace(':', '_');
												attRealFileName=attRealFileName.Replace('*', '_');
												attRealFileName=attRealFileName.Replace('?', '_');
												attRealFileName=attRealFileName.Replace('>', '_');
												attRealFileName=attRealFileName.Replace('<', '_');
												attRealFileName=attRealFileName.Replace('|', '_');
												attRealFileName=attRealFileName.Replace('"', '_');
												attRealFileName=attRealFileName.Replace('\\', '_');
												attRealFileName=attRealFileName.Replace('/', '_');
												attRealFileName=attRealFileName.Replace('\t', '_');
												attRealFileName=attRealFileName.Replace('\n', '_');

												String strFinalAttPath = AttachFldPath + "/" + attRealFileName;
												att.Save(strFinalAttPath);
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread44");
										}

										string htmlString = string.Empty;
										string strEncodingName = string.Empty;
										string strHEADTX = string.Empty;

										try
										{
											strEncodingName = "utf-8";
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread45");
										}

										// The header block opens a new document that declares
										// UTF-8, matching the bytes written at the end.
										htmlString = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncodingName + "\"></head><body>";

										try
										{
											// The date line prefers the MapiMessage delivery time
											// and uses the MailMessage date only when the delivery
											// time renders as empty text.
											if (msg.DeliveryTime.ToString().Length > 0)
											{
												htmlString = htmlString + "<b>Date : " + msg.DeliveryTime.ToString() + "</b><br />";
											}
											else if(eml.Date.ToString().Length>0)
											{
												htmlString = htmlString + "<b>Date : " + eml.Date.ToString() + "</b><br />";
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread46");
										}

										try
										{
											// '<' and '>' are stripped from address lists so the
											// addresses are not read as HTML tags. Each header
											// line is bold and ends with a line break.
											if (eml.From.ToString().Length>0)
											{
												string addrText = eml.From.ToString();
												addrText = addrText.Replace("<","");
												addrText = addrText.Replace(">","");
												htmlString = htmlString + "<b>From : " + addrText + "</b><br />";
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread47");
										}

										try
										{
											if (eml.To.ToString().Length>0)
											{
												string addrText = eml.To.ToString();
												addrText = addrText.Replace("<","");
												addrText = addrText.Replace(">","");
												htmlString = htmlString + "<b>To : " + addrText + "</b><br />";
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread48");
										}

										try
										{
											if (eml.CC.Count > 0)
											{
												string addrText = eml.CC.ToString();
												addrText=addrText.Replace("<","");
												addrText=addrText.Replace(">","");
												htmlString = htmlString + "<b>Cc : " + addrText + "</b><br />";
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread49");
										}

										try
										{
											if (eml.Bcc.Count > 0)
											{
												string addrText = eml.Bcc.ToString();
												addrText = addrText.Replace("<","");
												addrText = addrText.Replace(">","");
												htmlString = htmlString + "<b>BCc : " + addrText + "</b><br />";
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread50");
										}

										try
										{
											// The subject line is added only when the subject text
											// is not empty.
											if (eml.Subject.ToString().Length>0)
											{
												htmlString = htmlString + "<b>Subject : " + eml.Subject.ToString() + "</b><br />";
												string subCorrect = eml.Subject.ToString();
												subCorrect.Trim();
												subCorrect=subCorrect.Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('>', '_').Replace('<', '_').Replace('|', '_').Replace('"', '_').Replace('\\', '_').Replace('/', '_').Replace('\t', '_').Replace('\n', '_');
											}
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread51");
										}

										if (strAttFiles.Length>0)
										{
											// The attachment line lists the collected names, each
											// followed by ';'.
											htmlString = htmlString + "<b>Attachment : " + strAttFiles + "</b><br />";
										}

										// The original HTML follows the header after a CRLF, and
										// the whole text is written back to the same file as
										// UTF-8.
										htmlString += "\r\n";
										htmlString += System.Text.Encoding.UTF8.GetString(htmlData);

										htmlString = htmlString + "</body></html>";

										System.IO.File.WriteAllBytes(htmlFileName, System.Text.Encoding.UTF8.GetBytes(htmlString));
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread52");
									}
								}
							}
							else if (iExportType == 6)
							{
								// Type 6 writes the header row of eight quoted columns only when
								// the CSV does not exist yet, and without a trailing newline. Each
								// row is then appended after a '\n', so every row starts on its
								// own line.
								try
								{
									if (!File.Exists(strCSVFile))
									{
										string csvHeader = '"' + "Date" + '"' + "," + '"' + "Subject" + '"' + "," + '"' + "Body" + '"' + "," + '"' + "From:" + '"' + "," + '"' + "To:" + '"' + "," + '"' + "CC:" + '"' + "," + '"' + "Attachments:" + '"' + "," + '"' + "Attachments Path:" + '"';
										File.WriteAllText(strCSVFile, csvHeader, System.Text.Encoding.UTF8);
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread53");
								}

								string csvString=string.Empty;
								try
								{
									// GetCSVStringFromEmail builds the row and is given the
									// attachment folder. If it throws, the message is disposed,
									// counted as processed and skipped.
									csvString = GetCSVStringFromEmail(msg, eml, strAttFolderName);
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread54");

									if (msg != null)
									{
										msg.Dispose();
									}

									if (eml != null)
									{
										eml.Dispose();
									}

									iCurMsgFilesCount++;
									iCurMsgFilesinFolderCount++;
									continue;
								}

								try
								{
									System.IO.File.AppendAllText(strCSVFile, "\n");
									System.IO.File.AppendAllText(strCSVFile, csvString);
									iTotConvertedMsgFiles++;
									iCurConvertedMsgFilesPerFolder++;
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread55");
								}
							}
							else if (iExportType == 7)
							{
								// Type 7 stages attachments in '<temp>/<prefix>/Pdf'. GetTempPath
								// may return a path without a trailing '/', so one is added first.
								string AttachFldPath = System.IO.Path.GetTempPath();

								if (AttachFldPath.Substring((AttachFldPath.Length - 1), 1) != "/")
								{
									AttachFldPath = AttachFldPath + "/";
								}

								string tempHtmlFileName=string.Empty;

								try
								{
									AttachFldPath = AttachFldPath + "TalsaTix/Pdf" ;

									// The staging folder is created, or emptied of files, before
									// each message, so the embedding and merging below only see
									// this message's attachments.
									if (!Directory.Exists(AttachFldPath))
									{
										Directory.CreateDirectory(AttachFldPath);
									}
									else
									{
										foreach (string file in Directory.EnumerateFiles(AttachFldPath, "*.*", SearchOption.TopDirectoryOnly))
										{
											File.Delete(file);
										}
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread56");
								}

								try
								{
									string strMsgDateFileName = string.Empty;
									string strDest = string.Empty;

									try
									{
										strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread57");
										strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
									}

									// The intermediate HTML is named and built as for type 4,
									// except that attachments are saved to the staging folder. The
									// HTML is deleted after the PDF step.
									if (iIsDir == 2)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
									}
									else
									{
										if (radioFlag == 1)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
										}
										else
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
										}
									}

									if (File.Exists(strDest))
									{
										strDest = string.Empty;
										if (iIsDir == 2)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
										}
										else
										{
											if (radioFlag == 1)
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
											else
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
										}
									}

									try
									{
										if(strDest.Length>250){
											string subFileName=strDest.Remove(250,strDest.Length-250);
											strDest=subFileName;
											strDest+=".html";
											int subFilecnt=0;
											while(File.Exists(strDest)){
												strDest=subFileName+"_"+subFilecnt.ToString()+".html";
												subFilecnt++;
											}
										}

										using (File.Create(strDest))
										{
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread58");
									}

									// If the probe failed, the HTML name falls back to the saved
									// name without the counter suffix.
									if (File.Exists(strDest))
									{
										File.Delete(strDest);
									}
									else
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
									}

									string htmlFileName = strDest;

									try
									{
										eml.BodyEncoding=System.Text.Encoding.UTF8;
										eml.Save(htmlFileName, SaveOptions.DefaultHtml);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread59");
									}

									byte[] htmlData = System.IO.File.ReadAllBytes(htmlFileName);
									MapiMessage newMsg = null;

									try
									{
										newMsg = MapiMessage.FromMailMessage(eml, MapiConversionOptions.UnicodeFormat);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread60");
									}

									string strDateTX = string.Empty;
									try
									{
										// If reading DeliveryTime throws, the MailMessage date is
										// used instead.
										strDateTX = msg.DeliveryTime.ToString();
									}
									catch (Exception e)
									{
										strDateTX = eml.Date.ToString();
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread61");
									}

									string strCCTX = string.Empty;
									try
									{
										if (eml.CC.Count > 0)
										{
											strCCTX = eml.CC.ToString();
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread62");
									}

									String strAttFiles2 = string.Empty;

									// This attachment loop has no catch of its own. An attachment
									// that cannot be saved ends this message's processing in the
									// outer catch for the message.
									foreach (MapiAttachment att in newMsg.Attachments)
									{
										string attRealFileName = string.Empty;
										if (att.LongFileName != null)
										{
											attRealFileName = att.LongFileName;
										}
										else if (att.DisplayName != null)
										{
											attRealFileName = att.DisplayName;
										}
										else if (att.FileName != null)
										{
											attRealFileName = att.FileName;
										}
										if (attRealFileName.Length>0)
										{
											strAttFiles2+=attRealFileName;
											strAttFiles2+=";";
										}

										attRealFileName.Trim();
										attRealFileName=attRealFileName.Replace(':', '_');
										attRealFileName=attRealFileName.Replace('*', '_');
										attRealFileName=attRealFileName.Replace('?', '_');
										attRealFileName=attRealFileName.Replace('>', '_');
										attRealFileName=attRealFileName.Replace('<', '_');
										attRealFileName=attRealFileName.Replace('|', '_');
										attRealFileName=attRealFileName.Replace('"', '_');
										attRealFileName=attRealFileName.Replace('\\', '_');
										attRealFileName=attRealFileName.Replace('/', '_');
										attRealFileName=attRealFileName.Replace('\t', '_');
										attRealFileName=attRealFileName.Replace('\n', '_');

										string strFinalAttPath = AttachFldPath + "/" + attRealFileName;
										att.Save(strFinalAttPath);
									}

									string htmlString = string.Empty;
									string strEncodingName = string.Empty;
									string strHEADTX = string.Empty;

									try
									{
										strEncodingName = "utf-8";
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread63");
									}

									htmlString = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strEncodingName + "\"></head><body>";

									try
									{
										if (msg.DeliveryTime.ToString().Length > 0)
										{
											htmlString = htmlString + "<b>Date : " + msg.DeliveryTime.ToString() + "</b><br />";
										}
										else if(eml.Date.ToString().Length>0)
										{
											htmlString = htmlString + "<b>Date : " + eml.Date.ToString() + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread64");
									}

									try
									{
										if (eml.From.ToString().Length>0)
										{
											string addrText = eml.From.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											htmlString = htmlString + "<b>From : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread65");
									}

									try
									{
										if (eml.To.ToString().Length>0)
										{
											string addrText = eml.To.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											htmlString = htmlString + "<b>To : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread66");
									}

									try
									{
										if (eml.CC.Count > 0)
										{
											string addrText = eml.CC.ToString();
											addrText=addrText.Replace("<","");
											addrText=addrText.Replace(">","");
											htmlString = htmlString + "<b>Cc : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread67");
									}

									try
									{
										if (eml.Bcc.Count > 0)
										{
											string addrText = eml.Bcc.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											htmlString = htmlString + "<b>BCc : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread68");
									}

									try
									{
										if (eml.Subject.ToString().Length>0)
										{
											htmlString = htmlString + "<b>Subject : " + eml.Subject.ToString() + "</b><br />";
											string subCorrect = eml.Subject.ToString();
											subCorrect.Trim();
											subCorrect=subCorrect.Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('>', '_').Replace('<', '_').Replace('|', '_').Replace('"', '_').Replace('\\', '_').Replace('/', '_').Replace('\t', '_').Replace('\n', '_');
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread69");
									}

									if (strAttFiles2.Length>0)
									{
										htmlString = htmlString + "<b>Attachment : " + strAttFiles2 + "</b><br />";
									}

									htmlString += "\r\n";
									htmlString += System.Text.Encoding.UTF8.GetString(htmlData);

									htmlString = htmlString + "</body></html>";

									// The wrapped HTML is written back as UTF-8. The same text in
									// memory is what gets converted to PDF below.
									File.WriteAllBytes(htmlFileName, System.Text.Encoding.UTF8.GetBytes(htmlString));

									// The PDF name follows the HTML rules with a '.pdf' extension,
									// including the counter suffix, the 250-character cut and the
									// probe.
									string pdfFileName = "";
									if (iIsDir == 2)
									{
										pdfFileName = strDestFilePath + "/" + strMsgDateFileName + ".pdf";
									}
									else
									{
										if (radioFlag == 1)
										{
											pdfFileName = strDestFilePath + "/" + strMsgDateFileName + ".pdf";
										}
										else
										{
											pdfFileName = strDestFilePath + "/" + strMsgDateFileName + ".pdf";
										}
									}

									if (File.Exists(pdfFileName))
									{
										pdfFileName = string.Empty;
										if (iIsDir == 2)
										{
											pdfFileName = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".pdf";
										}
										else
										{
											if (radioFlag == 1)
											{
												pdfFileName = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".pdf";
											}
											else
											{
												pdfFileName = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".pdf";
											}
										}
									}

									try
									{
										if(pdfFileName.Length>250){
											string subFileName=pdfFileName.Remove(250,pdfFileName.Length-250);
											pdfFileName=subFileName;
											pdfFileName+=".pdf";
											int subFilecnt=0;
											while(File.Exists(pdfFileName)){
												pdfFileName=subFileName+"_"+subFilecnt.ToString()+".pdf";
												subFilecnt++;
											}
										}

										using (File.Create(pdfFileName))
										{
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread70");
									}

									if (File.Exists(pdfFileName))
									{
										File.Delete(pdfFileName);
									}
									else
									{
										// If the probe failed, the PDF falls back to
										// '<dest>/<counter>.pdf'.
										pdfFileName = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".pdf";
									}

									try
									{
										// Aspose.Words loads the wrapped HTML from memory,
										// requests external resources through HTMLCallBack, and
										// saves the PDF. If this fails, no PDF exists, and the
										// check further down does not count the message as
										// converted.
										MemoryStream htmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(htmlString));
										System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(htmlStream);
										streamWriter.Write(htmlString);
										streamWriter.Flush();

										Aspose.Words.HtmlLoadOptions htmlLoadOptions = new Aspose.Words.HtmlLoadOptions();
										htmlLoadOptions.PreserveIncludePictureField = true;
										htmlLoadOptions.ResourceLoadingCallback = new HTMLCallBack();

										Aspose.Words.Document word_document = new Aspose.Words.Document(htmlStream, htmlLoadOptions);
										word_document.Save(pdfFileName, Aspose.Words.SaveFormat.Pdf);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.TP80");
									}

									// The second name inserts '1' before the extension:
									// '/out/Mail.pdf' gives '/out/Mail1.pdf'. Reading and writing
									// need separate files, so each rewrite of the PDF goes through
									// this name.
									string pdfFileName2 = pdfFileName.Remove(pdfFileName.Length - 4);
									pdfFileName2 += "1.pdf";

									try
									{
										// When the message has attachments, iText copies the PDF
										// to the second name as PDF 2.0 and embeds each staged
										// file as a file attachment under its own name. The
										// original is then deleted and the copy is moved into its
										// place.
										if (strAttFiles2.Length > 0)
										{
											iText.Kernel.Pdf.PdfReader pdfReader = new iText.Kernel.Pdf.PdfReader(pdfFileName);
											iText.Kernel.Pdf.PdfWriter pdfWriter = new iText.Kernel.Pdf.PdfWriter(pdfFileName2, new iText.Kernel.Pdf.WriterProperties().SetPdfVersion(iText.Kernel.Pdf.PdfVersion.PDF_2_0));
											iText.Kernel.Pdf.PdfDocument pdfDoc2 = new iText.Kernel.Pdf.PdfDocument(pdfReader, pdfWriter);
											iText.Layout.Document document = new iText.Layout.Document(pdfDoc2);

											foreach (string file in Directory.EnumerateFiles(AttachFldPath, "*.*", SearchOption.TopDirectoryOnly))
											{
												FileInfo attFileInfo = new FileInfo(file);
												byte[] fileBytes = System.IO.File.ReadAllBytes(file);
												iText.Kernel.Pdf.Filespec.PdfFileSpec fileSpec = iText.Kernel.Pdf.Filespec.PdfFileSpec.CreateEmbeddedFileSpec(pdfDoc2, fileBytes, null, attFileInfo.Name, null, null, null);
												pdfDoc2.AddFileAttachment(attFileInfo.Name, fileSpec);
											}
											pdfDoc2.Close();
											File.Delete(pdfFileName);
											File.Move(pdfFileName2,pdfFileName);
											File.Delete(pdfFileName2);
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.TPR79");
									}

									try
									{
										// When bTab3PdfAttFlag is set and there are attachments,
										// printable renderings of the attachments are also
										// appended to the PDF. docprint starts empty, takes the
										// message PDF first, then each staged file that converts,
										// in enumeration order.
										if(bTab3PdfAttFlag && strAttFiles2.Length>0){
											string mergedPdfFileName=pdfFileName.Remove(pdfFileName.Length - 4);
											mergedPdfFileName += "1.pdf";
											PdfDocument docprint = new PdfDocument();
											FileStream streamprint = new FileStream(pdfFileName, FileMode.Open, FileAccess.Read);

											// streamprint stays open until docprint has been saved
											// and closed further down.
											PdfDocumentBase.Merge(docprint, streamprint);

											foreach (string file in Directory.EnumerateFiles(AttachFldPath, "*.*", SearchOption.TopDirectoryOnly))
											{
												// Word files (.doc or .docx) are read by DocIO,
												// which detects the format from the content, and
												// rendered to PDF.
												if (file.EndsWith(".doc", StringComparison.CurrentCultureIgnoreCase) || file.EndsWith(".docx", StringComparison.CurrentCultureIgnoreCase))
												{
													// word
													try
													{
														DocIORenderer renderer1 = new DocIORenderer();
														FileStream sourceStream = new FileStream(file, FileMode.Open, FileAccess.Read);

														WordDocument document = new WordDocument(sourceStream, FormatType.Automatic);

														PdfDocument doc1 = renderer1.ConvertToPDF(document);

														FileStream destinationStream = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);

														doc1.Save(destinationStream);

														doc1.Close();
														renderer1.Dispose();
														document.Dispose();
														sourceStream.Close();
														destinationStream.Close();

														FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

														// After merging, both the staged attachment and its
														// PDF rendering are deleted. An attachment that
														// fails to convert stays until the staging folder is
														// cleared.
														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);

														try
														{
															File.Delete(file + ".pdf");
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142002");
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142003");
													}
												}
												else if (file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
												{
													// pdf
													try
													{
														FileStream stream2 = new FileStream(file, FileMode.Open, FileAccess.Read);
														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142004");
													}
												}
												else if (file.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase) || file.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
												{
													// xls
													try
													{
														Syncfusion.XlsIORenderer.XlsIORenderer renderer = new Syncfusion.XlsIORenderer.XlsIORenderer();
														FileStream excelStream = new FileStream(file, FileMode.Open, FileAccess.Read);

														PdfDocument doc = renderer.ConvertToPDF(excelStream);

														FileStream destinationStream = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);

														doc.Save(destinationStream);

														doc.Close();
														excelStream.Close();
														destinationStream.Close();

														FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);
														try
														{
															File.Delete(file + ".pdf");
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142005");
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142006");
													}
												}
												else if (file.EndsWith(".pptx", StringComparison.CurrentCultureIgnoreCase) || file.EndsWith(".pptx", StringComparison.CurrentCultureIgnoreCase))
												{
													// ppt
													try
													{
														PdfDocument doc3 = PresentationToPdfConverter.Convert(Presentation.Open(file));
														FileStream destinationStreamPPT = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);
														doc3.Save(destinationStreamPPT);

														doc3.Close();
														destinationStreamPPT.Close();

														FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);
														try
														{
															File.Delete(file + ".pdf");
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142007");
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142008");
													}
												}
												else if (file.EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))
												{
													// txt
													try
													{
														PdfDocument doc4 = new PdfDocument();
														PdfPage page = doc4.Pages.Add();
														PdfGraphics graphics = page.Graphics;

														StreamReader sr = new StreamReader(file, System.Text.Encoding.ASCII);
														string strContent = sr.ReadToEnd();
														sr.Close();

														PdfTextElement element = new PdfTextElement(strContent, new PdfStandardFont(PdfFontFamily.TimesRoman, 14));
														PdfLayoutFormat layoutFormat = new PdfLayoutFormat();
														layoutFormat.Layout = PdfLayoutType.Paginate;
														layoutFormat.Break = PdfLayoutBreakType.FitPage;

														element.Draw(page, new RectangleF(0, 0, page.GetClientSize().Width, page.GetClientSize().Height), layoutFormat);

														FileStream destinationStreamTXT = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);
														doc4.Save(destinationStreamTXT);
														doc4.Close(true);

														FileStream stream2 = new FileStream(file+".pdf", FileMode.Open, FileAccess.Read);

														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);
														try
														{
															File.Delete(file + ".pdf");
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread142009");
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420010");
													}
												}
												else if (file.EndsWith(".html", StringComparison.CurrentCultureIgnoreCase))
												{
													// html
													try
													{
														int iRetFlag = 0;
														try
														{
															ConverterProperties converterProperties = new ConverterProperties();
															converterProperties.SetFontProvider(new DefaultFontProvider(true, true, true));
															byte[] fileBytes = System.IO.File.ReadAllBytes(file);
															string attHtml = System.Text.Encoding.UTF8.GetString(fileBytes);
															FileStream destinationStream = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);
															iText.Html2pdf.HtmlConverter.ConvertToPdf(attHtml, destinationStream, converterProperties);
															iRetFlag = 0;
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420011");
															iRetFlag = 1;
															try
															{
																if (File.Exists(file + ".pdf"))
																{
																	File.Delete(file + ".pdf");
																}
															}
															catch
															{

															}
															try
															{
																byte[] fileBytes = System.IO.File.ReadAllBytes(file);
																string attHtml = System.Text.Encoding.UTF8.GetString(fileBytes);

																MemoryStream htmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(attHtml));
																System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(htmlStream);
																streamWriter.Write(attHtml);
																streamWriter.Flush();

																Aspose.Words.Document word_document = new Aspose.Words.Document(htmlStream);
																word_document.Save(file + ".pdf", Aspose.Words.SaveFormat.Pdf);
																iRetFlag = 0;
															}
															catch (Exception e2)
															{
																string sErrMsgX2 = string.Format("{0} exception caught", e2);
																Log.WriteErrorLog(" " + sErrMsgX2 + " in VC.Thread1420011");
																iRetFlag = 1;
															}
														}

														if (iRetFlag == 0)
														{
															FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);
															PdfDocumentBase.Merge(docprint, stream2);

															File.Delete(file);

															try
															{
																File.Delete(file + ".pdf");
															}
															catch (Exception e)
															{
																string sErrMsgX = string.Format("{0} exception caught", e);
																Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420012");
															}
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420013");
													}
												}
												else if (file.EndsWith(".rtf", StringComparison.CurrentCultureIgnoreCase))
												{
													try
													{
														DocIORenderer renderer1 = new DocIORenderer();
														FileStream sourceStream = new FileStream(file, FileMode.Open, FileAccess.Read);

														WordDocument document = new WordDocument(sourceStream, FormatType.Automatic);

														PdfDocument doc1 = renderer1.ConvertToPDF(document);

														FileStream destinationStream = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.Write);

														doc1.Save(destinationStream);

														doc1.Close();
														renderer1.Dispose();
														document.Dispose();
														sourceStream.Close();
														destinationStream.Close();

														FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

														PdfDocumentBase.Merge(docprint, stream2);

														File.Delete(file);
														try
														{
															File.Delete(file + ".pdf");
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420014");
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420015");
													}
												}
												else if (file.EndsWith(".bmp", StringComparison.CurrentCultureIgnoreCase) ||
												file.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase) ||
												file.EndsWith(".jpeg", StringComparison.CurrentCultureIgnoreCase) ||
												file.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase) ||
												file.EndsWith(".gif", StringComparison.CurrentCultureIgnoreCase))
												{
													//jpg, png, gif, bmp
													try
													{
														int iRetFlag = 0;
														try
														{
															PdfDocument doc_img = new PdfDocument();
															PdfPage page2 = doc_img.Pages.Add();
															PdfGraphics graphics = page2.Graphics;
															PdfBitmap image = new PdfBitmap(new FileStream(file, FileMode.Open, FileAccess.Read));
															SizeF convertedimagesize = page2.GetClientSize();
															float f_width=0;
															if (image.Width > convertedimagesize.Width)
															{
																f_width = convertedimagesize.Width;
															}
															else
															{
																f_width = image.Width;
															}

															float f_height = 0;
															if (image.Height > convertedimagesize.Height)
															{
																f_height = convertedimagesize.Height;
															}
															else
															{
																f_height = image.Height;
															}

															RectangleF bounds = new RectangleF(0, 0, f_width, f_height);
															graphics.DrawImage(image, bounds);

															FileStream destinationStreamImg = new FileStream(file + ".pdf", FileMode.CreateNew);
															doc_img.Save(destinationStreamImg);
															doc_img.Close(true);
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420016");
															// If that fails, ImagePathToHtml is called on the
															// file, and the image is drawn again at its natural
															// size from the page origin.
															iRetFlag = 1;

															try
															{
																ImagePathToHtml(file);

																PdfDocument doc_img = new PdfDocument();
																PdfGraphics graphics = doc_img.Pages.Add().Graphics;
																PdfBitmap image = new PdfBitmap(new FileStream(file, FileMode.Open, FileAccess.Read));
																graphics.DrawImage(image, 0, 0);

																FileStream destinationStreamImg = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.ReadWrite);
																doc_img.Save(destinationStreamImg);
																destinationStreamImg.Position = 0;
																doc_img.Close(true);
																iRetFlag = 0;
															}
															catch (Exception e2)
															{
																string sErrMsgX2 = string.Format("{0} exception caught", e2);
																Log.WriteErrorLog(" " + sErrMsgX2 + " in VC.Thread142001601");
																iRetFlag = 1;
															}
														}

														if (iRetFlag == 0)
														{
															FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

															PdfDocumentBase.Merge(docprint, stream2);

															File.Delete(file);

															try
															{
																File.Delete(file + ".pdf");
															}
															catch (Exception e)
															{
																string sErrMsgX = string.Format("{0} exception caught", e);
																Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420017");
															}
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420018");
													}
												}
												else if (file.EndsWith(".tiff", StringComparison.CurrentCultureIgnoreCase) || file.EndsWith(".tif", StringComparison.CurrentCultureIgnoreCase))
												{
													try
													{
														int iRetFlag = 0;
														try
														{
															FileStream stream_tiff = new FileStream(file, FileMode.Open, FileAccess.Read);
															PdfDocument doc_tiff = new PdfDocument();
															doc_tiff.PageSettings.Margins.All = 0;

															PdfTiffImage tiffImageA = new PdfTiffImage(stream_tiff);
															int iFrameCount = tiffImageA.FrameCount;
															for (int i = 0; i < iFrameCount; i++)
															{
																PdfPage page3 = doc_tiff.Pages.Add();
																PdfGraphics graphics = page3.Graphics;
																tiffImageA.ActiveFrame = i;
																graphics.DrawImage(tiffImageA, 0, 0, page3.GetClientSize().Width, page3.GetClientSize().Height);
															}

															FileStream destinationStreamImg = new FileStream(file + ".pdf", FileMode.CreateNew, FileAccess.ReadWrite);
															doc_tiff.Save(destinationStreamImg);
															doc_tiff.Close(true);
															destinationStreamImg.Close();
														}
														catch (Exception e)
														{
															string sErrMsgX = string.Format("{0} exception caught", e);
															Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420016");
															iRetFlag = 1;
														}

														if (iRetFlag == 0)
														{
															FileStream stream2 = new FileStream(file + ".pdf", FileMode.Open, FileAccess.Read);

															PdfDocumentBase.Merge(docprint, stream2);

															File.Delete(file);

															try
															{
																File.Delete(file + ".pdf");
															}
															catch (Exception e)
															{
																string sErrMsgX = string.Format("{0} exception caught", e);
																Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420017");
															}
														}
													}
													catch (Exception e)
													{
														string sErrMsgX = string.Format("{0} exception caught", e);
														Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420018");
													}
												}
											}

											try
											{
												if (Directory.Exists(pdfFileName))
												{
													Directory.Delete(pdfFileName, true);
												}
												// mergedPdfFileName is removed first because it is
												// opened with FileMode.CreateNew, which fails when
												// the file already exists.
												if (File.Exists(mergedPdfFileName))
												{
													File.Delete(mergedPdfFileName);
												}
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420019");
											}

											try
											{
												// The merged document is saved to the second name
												// and the original PDF is deleted. The merged file
												// is then moved into the original name, so the
												// output keeps the name chosen above.
												FileStream streamTmp = new FileStream(mergedPdfFileName, FileMode.CreateNew, FileAccess.Write);
												docprint.Save(streamTmp);
												docprint.Close();
												streamTmp.Close();
												streamprint.Close();
												docprint = null;
												if (File.Exists(pdfFileName))
												{
													File.Delete(pdfFileName);
												}
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420020");
											}

											try
											{
												File.Move(mergedPdfFileName, pdfFileName);
												File.Delete(mergedPdfFileName);
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" " + sErrMsgX + " in VC.Thread1420021");
											}
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.TPR79012");
									}

									// When strProductType is '1', WaterMarkPdf runs on the
									// finished PDF.
									if (strProductType=="1")
									{
										try
										{
											WaterMarkPdf(pdfFileName);
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.TPR7901");
										}
									}

									// A message counts as converted only when the PDF file exists
									// at this point.
									if (File.Exists(pdfFileName))
									{
										iTotConvertedMsgFiles++;
										iCurConvertedMsgFilesPerFolder++;
									}

									// The intermediate HTML and any attachments still in the
									// staging folder are removed after each message.
									if (File.Exists(htmlFileName))
									{
										File.Delete(htmlFileName);
									}

									tempHtmlFileName=htmlFileName;

									foreach (string file in Directory.EnumerateFiles(AttachFldPath, "*.*", SearchOption.TopDirectoryOnly))
									{
										File.Delete(file);
									}

								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread74");

									if (File.Exists(tempHtmlFileName))
									{
										File.Delete(tempHtmlFileName);
									}
								}
							}
							else if (iExportType == 8)
							{
								// Type 8 appends the message to the current folder's mbox writer.
								// On a write error, the writer is disposed.
								try
								{
									subfldmbx.WriteMessage(eml);
									iTotConvertedMsgFiles++;
									iCurConvertedMsgFilesPerFolder++;
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread75");
									if (subfldmbx != null)
									{
										subfldmbx.Dispose();
									}
								}
							}
							else if (iExportType == 9)
							{
								try
								{
									try
									{
										// Type 9 sends folder entries to the entry's innermost
										// mailbox writer, and single files to the root mailbox
										// file opened during setup.
										if (iIsDir == 1)
										{
											try
											{
												subfldMbox.WriteMessage(eml);

												iTotConvertedMsgFiles++;
												iCurConvertedMsgFilesPerFolder++;
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread162");
												if (subfldMbox != null)
												{
													subfldMbox.Dispose();
												}
											}
										}
										else
										{
											try
											{
												mbx.WriteMessage(eml);

												iTotConvertedMsgFiles++;
												iCurConvertedMsgFilesPerFolder++;
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread163");
												if (mbx != null)
												{
													mbx.Dispose();
												}
											}
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread165");
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread30");
								}
							}
							else if (iExportType == 11 || iExportType == 12)
							{
								// Types 11 and 12 build the same wrapped HTML as type 4.
								// Aspose.Words then saves it as a .doc document (type 11) or as
								// plain text (type 12).
								try
								{
									string strOutExt = (iExportType == 11) ? "doc" : "txt";

									string strMsgDateFileName = string.Empty;
									string strDest = string.Empty;

									try
									{
										strMsgDateFileName = GetSavingName(msg, eml, iCurMsgFilesinFolderCount, msgFileName);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread35");
										strMsgDateFileName = (iCurMsgFilesinFolderCount).ToString();
									}

									string AttachFldPath = strDestFilePath;
									if (iIsDir == 2)
									{
										strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
									}
									else
									{
										if (radioFlag == 1)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
										}
										else
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + ".html";
										}
									}

									try
									{
										if (Directory.Exists(AttachFldPath))
										{
											AttachFldPath = AttachFldPath + "/" + "Attachments";
											try
											{
												Directory.CreateDirectory(AttachFldPath);
											}
											catch (Exception e)
											{
												string sErrMsgX = string.Format("{0} exception caught", e);
												Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread36");
												AttachFldPath = strDestFilePath;
											}
										}
										else
										{
											AttachFldPath = strDestFilePath;
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread37");
										AttachFldPath = strDestFilePath;
									}

									if (File.Exists(strDest))
									{
										strDest = string.Empty;
										if (iIsDir == 2)
										{
											strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
										}
										else
										{
											if (radioFlag == 1)
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
											else
											{
												strDest = strDestFilePath + "/" + strMsgDateFileName + "_" + (iCurMsgFilesinFolderCount).ToString() + ".html";
											}
										}
									}

									try
									{
										if(strDest.Length>250){
											string subFileName=strDest.Remove(250,strDest.Length-250);
											strDest=subFileName;
											strDest+=".html";
											int subFilecnt=0;
											while(File.Exists(strDest)){
												strDest=subFileName+"_"+subFilecnt.ToString()+".html";
												subFilecnt++;
											}
										}

										using (File.Create(strDest))
										{
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread38");
									}

									if (File.Exists(strDest))
									{
										try
										{
											File.Delete(strDest);
										}
										catch (Exception e)
										{
											string sErrMsgX = string.Format("{0} exception caught", e);
											Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread39");
											strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".html";
										}
									}
									else
									{
										strDest = strDestFilePath + "/" + (iCurMsgFilesinFolderCount).ToString() + ".html";
									}

									String htmlFileName = strDest;

									try
									{
										eml.BodyEncoding=System.Text.Encoding.UTF8;
										eml.Save(htmlFileName, SaveOptions.DefaultHtml);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread40 func");

									}

									string strNetDocFileName = "";
									try
									{
										// The output name replaces the last four characters of the
										// HTML path with the extension: '/out/Mail.html' becomes
										// '/out/Mail.' plus 'doc', that is '/out/Mail.doc'. Over
										// 250 characters, the HTML path is cut instead, '.doc' or
										// '.txt' is appended, and '_0', '_1' and so on are tried
										// for taken names.
										strNetDocFileName = htmlFileName.Substring(0, htmlFileName.Length - 4);
										strNetDocFileName += strOutExt;
										if (strNetDocFileName.Length > 250)
										{
											string subDocFileName = htmlFileName.Remove(250, htmlFileName.Length - 250);
											strNetDocFileName = subDocFileName;
											strNetDocFileName += "." + strOutExt;
											int subFilecnt = 0;
											while (File.Exists(strNetDocFileName))
											{
												strNetDocFileName = subDocFileName + "_" + subFilecnt.ToString() + "." + strOutExt;
												subFilecnt++;
											}
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread130");
									}

									byte[] htmlData = System.IO.File.ReadAllBytes(htmlFileName);
									MapiMessage newMsg = null;

									try
									{
										newMsg = MapiMessage.FromMailMessage(eml, MapiConversionOptions.UnicodeFormat);
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread41");
									}

									string strDateTX = string.Empty;
									try
									{
										strDateTX = eml.Date.ToString();
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread42");
									}

									string strCCTX = string.Empty;
									try
									{
										if (eml.CC.Count > 0)
										{
											strCCTX = eml.CC.ToString();
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread43");
									}

									string strAttFiles = string.Empty;
									try
									{
										foreach (MapiAttachment att in newMsg.Attachments)
										{
											string attRealFileName = string.Empty;
											if (att.LongFileName != null)
											{
												attRealFileName = att.LongFileName;
											}
											else if (att.DisplayName != null)
											{
												attRealFileName = att.DisplayName;
											}
											else if (att.FileName != null)
											{
												attRealFileName = att.FileName;
											}
											if (attRealFileName.Length>0)
											{
												strAttFiles+=attRealFileName;
												strAttFiles+=";";
											}

											attRealFileName.Trim();
											attRealFileName=attRealFileName.Replace(':', '_');
											attRealFileName=attRealFileName.Replace('*', '_');
											attRealFileName=attRealFileName.Replace('?', '_');
											attRealFileName=attRealFileName.Replace('>', '_');
											attRealFileName=attRealFileName.Replace('<', '_');
											attRealFileName=attRealFileName.Replace('|', '_');
											attRealFileName=attRealFileName.Replace('"', '_');
											attRealFileName=attRealFileName.Replace('\\', '_');
											attRealFileName=attRealFileName.Replace('/', '_');
											attRealFileName=attRealFileName.Replace('\t', '_');
											attRealFileName=attRealFileName.Replace('\n', '_');

											String strFinalAttPath = AttachFldPath + "/" + attRealFileName;
											String strTmpFinalAttPath = strFinalAttPath;

											// An attachment whose name is taken gets a counter
											// before the extension, always built from the original
											// name: 'r.pdf' becomes 'r_1.pdf', then 'r_2.pdf'.
											int attSaveInt = 1;
											while (File.Exists(strFinalAttPath))
											{
												FileInfo file = new FileInfo(strTmpFinalAttPath);
												string sDictPath = file.DirectoryName;
												string s_fileName1 = file.Name;
												string s_fileExt1 = file.Extension;
												string s_fileOnly = s_fileName1.Remove(s_fileName1.Length - s_fileExt1.Length, s_fileExt1.Length);
												strFinalAttPath = AttachFldPath + "/" + s_fileOnly + "_" + attSaveInt.ToString() + s_fileExt1;
												attSaveInt++;
											}

											att.Save(strFinalAttPath);
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread44");
									}

									string strHtmlContentStr = string.Empty;
									string strHtmlEncodingName = string.Empty;
									string strHEADTX = string.Empty;

									try
									{
										strHtmlEncodingName = "utf-8";
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread45");
									}

									strHtmlContentStr = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + strHtmlEncodingName + "\"></head><body>";

									try
									{
										if (msg.DeliveryTime.ToString().Length > 0)
										{
											strHtmlContentStr = strHtmlContentStr + "<b>Date : " + msg.DeliveryTime.ToString() + "</b><br />";
										}
										else if(eml.Date.ToString().Length>0)
										{
											strHtmlContentStr = strHtmlContentStr + "<b>Date : " + eml.Date.ToString() + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread46");
									}

									try
									{
										if (eml.From.ToString().Length>0)
										{
											string addrText = eml.From.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											strHtmlContentStr = strHtmlContentStr + "<b>From : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread47");
									}

									try
									{
										if (eml.To.ToString().Length>0)
										{
											string addrText = eml.To.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											strHtmlContentStr = strHtmlContentStr + "<b>To : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread48");
									}

									try
									{
										if (eml.CC.Count > 0)
										{
											string addrText = eml.CC.ToString();
											addrText=addrText.Replace("<","");
											addrText=addrText.Replace(">","");
											strHtmlContentStr = strHtmlContentStr + "<b>Cc : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread49");
									}

									try
									{
										if (eml.Bcc.Count > 0)
										{
											string addrText = eml.Bcc.ToString();
											addrText = addrText.Replace("<","");
											addrText = addrText.Replace(">","");
											strHtmlContentStr = strHtmlContentStr + "<b>BCc : " + addrText + "</b><br />";
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread50");
									}

									try
									{
										if (eml.Subject.ToString().Length>0)
										{
											strHtmlContentStr = strHtmlContentStr + "<b>Subject : " + eml.Subject.ToString() + "</b><br />";
											string subCorrect = eml.Subject.ToString();
											subCorrect.Trim();
											subCorrect=subCorrect.Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('>', '_').Replace('<', '_').Replace('|', '_').Replace('"', '_').Replace('\\', '_').Replace('/', '_').Replace('\t', '_').Replace('\n', '_');
										}
									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread51");
									}

									if (strAttFiles.Length>0)
									{
										strHtmlContentStr = strHtmlContentStr + "<b>Attachment : " + strAttFiles + "</b><br />";
									}

									strHtmlContentStr += "\r\n";
									strHtmlContentStr += System.Text.Encoding.UTF8.GetString(htmlData);

									strHtmlContentStr = strHtmlContentStr + "</body></html>";

									try
									{
										// Both extensions are three letters, so dropping four
										// characters leaves the stem. Existing outputs are avoided
										// with '_1', '_2' and so on: if '/out/Mail.doc' is taken,
										// the result is '/out/Mail_1.doc'.
										string subNetDocFileName = strNetDocFileName.Substring(0, strNetDocFileName.Length - 4);

										int iOutNameCount=1;
										while(File.Exists(strNetDocFileName)){
											strNetDocFileName = subNetDocFileName + "_" + iOutNameCount.ToString() + "." + strOutExt;
											iOutNameCount++;
										}

										MemoryStream htmlStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strHtmlContentStr));
										System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(htmlStream);
										streamWriter.Write(strHtmlContentStr);
										streamWriter.Flush();

										Aspose.Words.HtmlLoadOptions htmlLoadOptions = new Aspose.Words.HtmlLoadOptions();
										htmlLoadOptions.ResourceLoadingCallback = new HTMLCallBack();

										Aspose.Words.Document word_document = new Aspose.Words.Document(htmlStream, htmlLoadOptions);

										// The save format follows the export type: Doc for type
										// 11, Text for type 12.
										word_document.Save(
											strNetDocFileName,
											(iExportType == 11) ? Aspose.Words.SaveFormat.Doc : Aspose.Words.SaveFormat.Text
										);

										iTotConvertedMsgFiles++;
										iCurConvertedMsgFilesPerFolder++;

										// The intermediate HTML is removed only after a successful
										// save. On failure it is left beside the intended output.
										if (File.Exists(htmlFileName))
										{
											File.Delete(htmlFileName);
										}

									}
									catch (Exception e)
									{
										string sErrMsgX = string.Format("{0} exception caught", e);
										Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread1441");
									}
								}
								catch (Exception e)
								{
									string sErrMsgX = string.Format("{0} exception caught", e);
									Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread52");
								}
							}

							// Both message objects are disposed after the format branch, whichever
							// ran.
							if(msg!= null)
							{
								msg.Dispose();
							}

							if (eml != null)
							{
								eml.Dispose();
							}
							// The entry's converted count is copied into its list slot after each
							// message, so the status view can show progress within the entry.
							CurConvertedFilesPerFolderCountList[iMboxCountID] = iCurConvertedMsgFilesPerFolder;
						}

						// These counters advance for each listed name that reaches this point,
						// including non-msg names, so they count files seen rather than files
						// converted.
						iCurMsgFilesCount++;
						iCurMsgFilesinFolderCount++;
					}

					// The failed count is total minus converted, set when fewer were converted
					// than counted. With strProductType '1' and more than 25 files, it is recorded
					// only if fewer than 25 files were reached. Files left out by the 25-message
					// limit are therefore not reported as failed: with 40 files and the limit
					// reached, the failed count stays 0.
					if (TotFilesPerFolderCountList[iMboxCountID]>CurConvertedFilesPerFolderCountList[iMboxCountID])
					{

						if (strProductType=="1")
						{
							if (TotFilesPerFolderCountList[iMboxCountID]>25)
							{
								if (iCurMsgFilesinFolderCount<25)
								{
									FailedFilesPerFolderCountList[iMboxCountID] = TotFilesPerFolderCountList[iMboxCountID] - CurConvertedFilesPerFolderCountList[iMboxCountID];
								}
							}
							else
							{
								FailedFilesPerFolderCountList[iMboxCountID]=TotFilesPerFolderCountList[iMboxCountID]-CurConvertedFilesPerFolderCountList[iMboxCountID];
							}
						}
						else
						{
							FailedFilesPerFolderCountList[iMboxCountID]=TotFilesPerFolderCountList[iMboxCountID]-CurConvertedFilesPerFolderCountList[iMboxCountID];
						}
					}

					// The entry's converted count is added to the overall total that is logged at
					// the end.
					iCurConvertedMailOverall += CurConvertedFilesPerFolderCountList[iMboxCountID];

					// The entry is marked aborted when a stop was requested, and Complete
					// otherwise, even if some of its messages failed.
					if (StopFlag)
					{
						ExportedStatusList[iMboxCountID]="aborted";
					}
					else
					{
						ExportedStatusList[iMboxCountID]="Complete";
					}

					// Folder entries log their totals and counts. Single files log only success or
					// failure, judged by comparing the converted count with the counted total.
					if (iIsDir == 1)
					{
						Log.WriteLog("Folder: " + inputListFin[iMboxCountID].Remove(0, 1));
						Log.WriteLog("Total Msg Files: "+TotFilesPerFolderCountList[iMboxCountID].ToString());
						Log.WriteLog("Converted Messages Count: " + iCurConvertedMsgFilesPerFolder.ToString());
						Log.WriteLog("Failed Messages Count: "+FailedFilesPerFolderCountList[iMboxCountID].ToString());
						Log.WriteLog("\n");
					}
					else
					{
						Log.WriteLog("File: " + inputListFin[iMboxCountID].Remove(0, 1));
						if (TotFilesPerFolderCountList[iMboxCountID] > CurConvertedFilesPerFolderCountList[iMboxCountID])
						{
							Log.WriteLog("Conversion Status: Failed");
						}
						else
						{
							Log.WriteLog("Conversion Status: Success");
						}
					}

					// The index advances here for entries that finish normally, lining the lists
					// up for the next entry. The folder counter only counts folder entries.
					iMboxCountID++;
					if(iIsDir==1){
						iCurFoldersCount++;
					}

					// Type 8 closes the folder's stream and writer at the end of each entry, so
					// the next folder starts a new mbox file. Resetting both to null keeps the
					// cleanup after the loop from closing them twice.
					if(iExportType == 8){
						try
						{
							if (subfldFs != null)
							{
								subfldFs.Close();
								subfldFs=null;
							}
							if (subfldmbx != null)
							{
								subfldmbx.Dispose();
								subfldmbx=null;
							}
						}
						catch (Exception e)
						{
							string sErrMsgX = string.Format("{0} exception caught", e);
							Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread76");
							if (subfldmbx != null)
							{
								subfldmbx.Dispose();
							}
						}
					}
					// The type 9 writer for this entry is released before the next entry opens its
					// own.
					if (subfldMbox != null)
					{
						subfldMbox.Dispose();
					}
				} // input list loop

				// After the loop, anything still open for type 8 is closed, and the PST store and
				// the root mailbox writer are disposed so their files are released.
				if(iExportType == 8){
					try
					{
						if (subfldFs != null)
						{
							subfldFs.Close();
							subfldFs=null;
						}
						if (subfldmbx != null)
						{
							subfldmbx.Dispose();
							subfldmbx=null;
						}
					}
					catch (Exception e)
					{
						string sErrMsgX = string.Format("{0} exception caught", e);
						Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread77");
						if (subfldmbx != null)
						{
							subfldmbx.Dispose();
						}
					}
				}
				if (pstCurrent != null)
				{
					pstCurrent.Dispose();
				}
				if (mbx != null)
				{
					mbx.Dispose();
				}

				// strDestFilePath holds the last destination used. For folder entries this can be
				// a subfolder, and for IMAP it is a folder name.
				Log.WriteLog("Destination Path :" + strDestFilePath);
				Log.WriteLog("\n");
				Log.WriteLog("Total Folders Processed :" + iCurFoldersCount.ToString()+"/"+ iTotFoldersCount.ToString());
				Log.WriteLog("Total Files Processed :" + iCurMsgFilesCount.ToString()+"/"+iTotMsgFilesCount.ToString());
				Log.WriteLog("Total Messages Converted : " + iCurConvertedMailOverall.ToString() + "/" + iTotMsgFilesCount.ToString());
				Log.WriteLog("\n");
				// The summary says aborted whenever StopFlag is set, even if the stop came after
				// the last entry.
				if (StopFlag)
				{
					Log.WriteLog("Conversion aborted.");
				}
				else
				{
					Log.WriteLog("Conversion completed successfully");
				}
				Log.WriteLog("----------------------------------------------");

				// The final counts are published, and the status updates and completion handler
				// are queued on the main thread in that order.
				Tab4FolderCountStatusUpdateStr=iCurFoldersCount.ToString()+"/"+iTotFoldersCount.ToString();
				Tab4FilesCountStatusUpdateStr=iCurMsgFilesCount.ToString()+"/"+iTotMsgFilesCount.ToString();

				BeginInvokeOnMainThread(() =>
				{
					Tab4FolderStatusUpdate();
				});

				BeginInvokeOnMainThread (() => {
					UpdateExportStatus();
				});

				BeginInvokeOnMainThread (() => {
					OnExportComplete();
				});
			}
			catch (Exception e) {
				string sErrMsgX = string.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+sErrMsgX+" in VC.Thread78");
				BeginInvokeOnMainThread(() =>
				{
					OnExportCompleteInCaseOfError();
				});
			}
		}

	}
}
