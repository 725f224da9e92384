/*
 * Builds a recovery USB key from the recovery metadata's partitions and files, running on a
 * BackgroundWorker in two passes. The first pass adds up the bytes to copy in maxBytes. It also
 * stops on files too large for FAT32 and checks that each ISO holds files, downloading missing
 * sources when Constants.IsDMT is set. Only if that pass leaves no fatal MessageStatus does the
 * second pass extract archives, copy plain files, unpack ISOs and write manual files for each
 * partition, adding to totalBytesRead for progress. Failures set MessageStatus and cancel the
 * worker; outside command-line mode they also post a message through the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using DiscUtils.Udf;
using SevenZip;
using USBRecoveryCreator.Utilities;

namespace USBRecoveryCreator.ViewModel
{
    public partial class BurnUSBViewModel : BaseViewModel, IDisposable
	{
		/// <summary>
		/// Worker body for the copy step. The first pass fills maxBytes and must finish before the
		/// second pass, because every progress percentage divides totalBytesRead by maxBytes.
		/// Cancellation is checked at each partition and each file. The result shows in e.Cancel
		/// when e is given, and in MessageStatus and _isBurningCompleted.
		/// </summary>
		public void CopyFiles(System.ComponentModel.BackgroundWorker copyBackgroundWorker, System.ComponentModel.DoWorkEventArgs e)
		{
			this.ISByteProgressVisible = true;
			// One decoder is shared across all files; it turns each file's Key into the password
			// for its archive.
			Cypher cypher = new Cypher();
			// Declared outside the try so the outer catch blocks can still refer to the file that
			// was being handled when an exception escaped.
			USBRecoveryCreator.Model.File file = null;
			try
			{
				Logger.Log("Copying Started");
				// The partition, file and manual-file lists are read once here, and both passes
				// walk the same lists.
				List<USBRecoveryCreator.Model.Partition> partitionList = this.objDDM.Recovery.PartitionList;
				this.filesList = this.objDDM.Recovery.FileList;
				List<USBRecoveryCreator.Model.ManualFile> manualFileList = this.objDDM.Recovery.ManualFileList;
				// Manual file text is counted in characters, which is the same unit the second
				// pass adds to totalBytesRead when it writes these files.
				for (int i = 0; i < manualFileList.Count; i++)
				{
					this.maxBytes += manualFileList[i].FContent.Length;
				}
				// Sizing pass: for each partition it visits only the files whose Partition matches
				// that partition's ID, so a file tied to an unknown partition is neither sized nor
				// copied.
				for (int j = 0; j < partitionList.Count; j++)
				{
					if (copyBackgroundWorker.CancellationPending)
					{
						if (e != null)
						{
							e.Cancel = true;
						}
						this.ResetStatusProperties();
						break;
					}
					for (int k = 0; k < this.filesList.Count; k++)
					{
						if (copyBackgroundWorker.CancellationPending)
						{
							if (e != null)
							{
								e.Cancel = true;
							}
							this.ResetStatusProperties();
							break;
						}
						file = this.filesList[k];
						// _counter is reset for every file, so the empty-ISO test below sees only
						// the count from this file's ISO.
						this._counter = 0;
						if (partitionList[j].ID == file.Partition)
						{
							// Recovery files are looked up in the folder that holds FilePath, next
							// to the metadata file.
							this.drivePath = Path.GetDirectoryName(this.FilePath);
							string sourcePath = Path.Combine(this.drivePath, file.Name);
							string usbRootPath = this.SelectedUSB.DriveLetter + "\\";
							string isoPath = Path.Combine(this.drivePath, file.Name);
							this.fileName = file.Name;
							string extension = Path.GetExtension(this.filesList[k].Name);
							// In download mode a missing source is fetched before sizing, so the
							// FileInfo and ISO reads below can find it.
							if (!System.IO.File.Exists(sourcePath) && Constants.IsDMT)
							{
								List<USBRecoveryCreator.Model.File> downloadList = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList;
								// Single needs exactly one download entry with this name; if there
								// are none or several it throws, and the outer catch handles that.
								USBRecoveryCreator.Model.File downloadFile = downloadList.Single(x => x.Name == file.Name);
								downloadFile.Partition = 1;
								this.MyDownloadFile(downloadFile);
							}
							// Non-ISO files are sized here and then skip the ISO probe through
							// continue; only .iso files reach the UDF check below.
							if (extension.ToLower() != ".iso")
							{
								long byteSize = 0L;
								// Copy == 0 marks an archive to extract. Its size is the sum of
								// the listed FileContent sizes rather than the archive's length on
								// disk.
								if (file.Copy == 0)
								{
									List<USBRecoveryCreator.Model.FileContent> fileContentList = file.FileContentList;
									if (fileContentList.Count > 0)
									{
										foreach (USBRecoveryCreator.Model.FileContent fileContent in fileContentList)
										{
											// Each content entry is judged alone. An SType other
											// than "KB" or "MB" leaves byteSize at 0 and adds
											// nothing to maxBytes.
											byteSize = 0L;
											if (fileContent.SType == "KB")
											{
												byteSize = (long)fileContent.Size * Constants.KB;
												this.maxBytes += (long)fileContent.Size * Constants.KB;
											}
											else if (fileContent.SType == "MB")
											{
												byteSize = (long)fileContent.Size * Constants.MB;
												this.maxBytes += (long)fileContent.Size * Constants.MB;
											}
											// FAT32 cannot hold a file over UInt32.MaxValue
											// (4,294,967,295) bytes. For example, a 5 GB entry
											// bound for a FAT32 partition stops the run here.
											if (byteSize > UInt32.MaxValue && partitionList[j].Format == "FAT32")
											{
												// If cancellation is already pending, the method
												// returns at once without setting the size error.
												if (copyBackgroundWorker.CancellationPending)
												{
													if (e != null)
													{
														e.Cancel = true;
													}
													this.ResetStatusProperties();
													return;
												}
												this.MessageStatus = Constants.FileSizeExceededwithFAT32;
												// In command-line mode this only leaves the content
												// loop. MessageStatus stays set, so the check after
												// the file loop stops the partition loop and skips
												// the copy pass.
												if (this.isCommandline)
												{
													break;
												}
												if (e != null)
												{
													e.Cancel = true;
												}
												// In the window, the worker is cancelled, so the
												// next file iteration sees CancellationPending and
												// leaves the file loop.
												copyBackgroundWorker.CancelAsync();
												// The worker runs off the UI thread, so the message
												// box and UI flags are set through the dispatcher,
												// asynchronously.
												Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
												{
													this.MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["FileSizeExceededwithFAT32"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
													this.SendProgresstoDDS(Constants.Copyfile, Constants.FileSizeExceededwithFAT32, "Copy file");
													this.IsCreateUSBEnable = true;
													this.mainVM.IsLoaderVisible = "Hidden";
													this.mainVM.IsMessageFlyoutVisible = true;
													this.ResetStatusProperties();
													Logger.Log(Constants.FileSizeExceededwithFAT32);
												}));
												break;
											}
										}
										continue;
									}
									continue;
								}
								else
								{
									// Plain files (Copy not 0) are sized by their real length on
									// disk. The same FAT32 limit then applies to that length.
									FileInfo fileInfo = new FileInfo(sourcePath);
									this.maxBytes += fileInfo.Length;
									if (fileInfo.Length > UInt32.MaxValue && partitionList[j].Format == "FAT32")
									{
										if (copyBackgroundWorker.CancellationPending)
										{
											if (e != null)
											{
												e.Cancel = true;
											}
											this.ResetStatusProperties();
											return;
										}
										this.MessageStatus = Constants.FileSizeExceededwithFAT32;
										if (this.isCommandline)
										{
											// Unlike the archive case, this break leaves the whole
											// file loop for this partition.
											break;
										}
										if (e != null)
										{
											e.Cancel = true;
										}
										copyBackgroundWorker.CancelAsync();
										Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
										{
											this.MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["FileSizeExceededwithFAT32"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
											this.SendProgresstoDDS(Constants.Copyfile, Constants.FileSizeExceededwithFAT32, "Copy file");
											Logger.Log(Constants.FileSizeExceededwithFAT32);
											this.IsCreateUSBEnable = true;
											this.mainVM.IsLoaderVisible = "Hidden";
											this.mainVM.IsMessageFlyoutVisible = true;
											this.ResetStatusProperties();
										}));
										break;
									}
									// The size is recorded, so the ISO probe below is skipped for
									// this file.
									continue;
								}
							}
							try
							{
								// The ISO is opened read-only as UDF with 2048-byte sectors.
								// GetFileCount walks the tree from the root and leaves its count
								// in _counter.
								using (FileStream isoStream = System.IO.File.Open(isoPath, FileMode.Open, FileAccess.Read, FileShare.Read))
								{
									UdfReader udfReader = new UdfReader(isoStream, 2048);
									this.GetFileCount(udfReader.Root);
									udfReader.Dispose();
								}
								// An ISO with no counted files is treated as corrupted. EmptyISO
								// then blocks the copy pass through the status checks after the
								// loops.
								if (this._counter <= 0)
								{
									this.MessageStatus = Constants.EmptyISO;
									if (!this.isCommandline)
									{
										if (e != null)
										{
											e.Cancel = true;
										}
										copyBackgroundWorker.CancelAsync();
										Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
										{
											this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["InvalidISOFile"], file.Name), string.Empty, Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, string.Empty, App.LanguageInfo["txtExit"]);
											this.SendProgresstoDDS(Constants.Copyfile, string.Format("{0} {1} {2}", "Recovery file", file.Name, "has been corrupted.  Therefore, the recovery-media creation process is being canceled."), "Copy file");
											Logger.Log("Recovery file {0} has been corrupted.  Therefore, the recovery-media creation process is being canceled.");
											this.mainVM.IsLoaderVisible = "Hidden";
											this.mainVM.IsMessageFlyoutVisible = true;
											this.IsCreateUSBEnable = true;
											this.ResetStatusProperties();
										}));
									}
									break;
								}
							}
							catch (FileNotFoundException ex)
							{
								this.MessageStatus = Constants.ISOFilenotFound;
								if (!this.isCommandline)
								{
									if (e != null)
									{
										e.Cancel = true;
									}
									copyBackgroundWorker.CancelAsync();
									Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
									{
										this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], file.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
										this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
										Logger.Log("Recovery file " + file.Name + " does not exist in the same location as the META file.");
										this.IsCreateUSBEnable = true;
										this.mainVM.IsLoaderVisible = "Hidden";
										this.mainVM.IsMessageFlyoutVisible = true;
										this.ResetStatusProperties();
									}));
								}
								Logger.Log(ex.Message);
								break;
							}
							catch (PathTooLongException ex)
							{
								if (e != null)
								{
									e.Cancel = true;
								}
								copyBackgroundWorker.CancelAsync();
								if (Constants.IsExtensiveLog)
								{
									Logger.LogException("File path is too long to read", ex);
								}
								Logger.Log("File path is too long to read");
								break;
							}
							catch (Exception ex)
							{
								this.MessageStatus = "Failed to extract Recovery file.";
								this._isBurningCompleted = false;
								if (!this.isCommandline)
								{
									if (e != null)
									{
										e.Cancel = true;
									}
									copyBackgroundWorker.CancelAsync();
									Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
									{
										this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["FailedToExtractISO"], this.fileName), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
										this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
										this.IsCreateUSBEnable = true;
										this.mainVM.IsLoaderVisible = "Hidden";
										this.mainVM.IsMessageFlyoutVisible = true;
									}));
								}
								Logger.Log(ex.Message);
								break;
							}
						}
					}
					// After each partition is sized, any of the three fatal statuses ends the
					// pass. In the window this also sets e.Cancel and cancels the worker.
					if (this.MessageStatus == Constants.EmptyISO || this.MessageStatus == "Failed to extract Recovery file." || this.MessageStatus == Constants.FileSizeExceededwithFAT32)
					{
						if (this.isCommandline)
						{
							break;
						}
						if (e != null)
						{
							e.Cancel = true;
						}
						copyBackgroundWorker.CancelAsync();
						break;
					}
				}
				// The copy pass runs only when sizing left none of the fatal statuses; otherwise
				// the else branch below cancels.
				if (this.MessageStatus != Constants.EmptyISO && this.MessageStatus != "Failed to extract Recovery file." && this.MessageStatus != Constants.FileSizeExceededwithFAT32)
				{
					// The timer and stopwatch are stopped and the display is cleared before timing
					// restarts, so an earlier run's values are not carried over.
					if (this.timer.IsEnabled)
					{
						this.timer.Stop();
					}
					if (this.stopWatch.IsRunning)
					{
						this.stopWatch.Stop();
					}
					this.TimeElapsed = string.Empty;
					this.TimeRemaining = string.Empty;
					this.stopWatch.Start();
					this.timeSpanElapsed = this.stopWatch.Elapsed;
					this.TimeElapsed = App.LanguageInfo["txtElapsed"] + string.Format("{0:00}:{1:00}:{2:00}", this.timeSpanElapsed.Hours, this.timeSpanElapsed.Minutes, this.timeSpanElapsed.Seconds);
					// Estimated time is maxBytes divided by copyBytesPerSecond, in whole seconds.
					// For example, 600,000,000 bytes at 10,000,000 bytes per second gives 60 s,
					// shown as 00:01:00.
					this.estimatedCopyTime = new TimeSpan(0, 0, (int)(this.maxBytes / this.copyBytesPerSecond));
					this.initTimeRemaining = this.estimatedCopyTime.ToString();
					this.TimeRemaining = App.LanguageInfo["txtRemaining"] + this.initTimeRemaining;
					this.start = DateTime.Now;
					this.ElapsedTime(this.maxBytes);
					// Copy pass: partitions are handled in list order. Each partition gets its
					// regular files, then its manual files, then the active-partition and
					// completion steps.
					for (int l = 0; l < partitionList.Count; l++)
					{
						// The format is recorded before this partition's files are copied.
						this.currentPartitionFormat = partitionList[l].Format;
						if (copyBackgroundWorker.CancellationPending)
						{
							if (e != null)
							{
								e.Cancel = true;
							}
							this.ResetStatusProperties();
							break;
						}
						for (int m = 0; m < this.filesList.Count; m++)
						{
							if (copyBackgroundWorker.CancellationPending)
							{
								if (e != null)
								{
									e.Cancel = true;
								}
								this.ResetStatusProperties();
								break;
							}
							file = this.filesList[m];
							if (partitionList[l].ID == file.Partition)
							{
								this.drivePath = Path.GetDirectoryName(this.FilePath);
								string sourceFilePath = Path.Combine(this.drivePath, file.Name);
								string targetPath = this.SelectedUSB.DriveLetter + "\\";
								string extension = Path.GetExtension(this.filesList[m].Name);
								// Plain files are copied in 16 × Constants.MB chunks, and progress
								// is reported after each chunk.
								int bufferSize = 16 * Constants.MB;
								try
								{
									if (extension.ToLower() != ".iso")
									{
										// A non-ISO file is copied only after
										// ValidateDownloadedFile accepts it. A rejection is logged
										// as a SHA 2 validation failure.
										if (this.ValidateDownloadedFile(file, true))
										{
											if (file.Copy == 0)
											{
												// Archives are unpacked under the key's root.
												targetPath += "\\";
												this.AppendDirectory(targetPath);
												this.fileName = file.Name;
												if (System.IO.File.Exists(Path.Combine(this.drivePath, file.Name)))
												{
													if (this.createLog && this.isCommandline)
													{
														Logger.LogCommandStatements(string.Format("Copying {0} recovery file(s)", file.Name), this.logAssemblyPath, this.logFileName, false);
													}
													// A null Key leaves the password empty, and the
													// extractor is then built without one.
													string password = string.Empty;
													if (file.Key != null)
													{
														password = cypher.decode(file.Key);
													}
													SevenZipExtractor sevenZipExtractor = null;
													if (!string.IsNullOrEmpty(file.Key))
													{
														sevenZipExtractor = new SevenZipExtractor(sourceFilePath, password);
													}
													else
													{
														sevenZipExtractor = new SevenZipExtractor(sourceFilePath);
													}
													// The entries are listed once. All directories are
													// created first, so each file entry written in the
													// second loop finds its folder.
													List<ArchiveFileInfo> archiveEntries = sevenZipExtractor.ArchiveFileData.ToList();
													foreach (ArchiveFileInfo archiveEntry in archiveEntries)
													{
														if (archiveEntry.IsDirectory)
														{
															this.AppendDirectory(Path.Combine(targetPath, archiveEntry.FileName));
														}
													}
													foreach (ArchiveFileInfo archiveEntry in archiveEntries)
													{
														if (!archiveEntry.IsDirectory)
														{
															using (FileStream entryStream = System.IO.File.OpenWrite(Path.Combine(targetPath, archiveEntry.FileName)))
															{
																// Each file entry is extracted into its own stream.
																// The stream's final length is added to
																// totalBytesRead.
																sevenZipExtractor.ExtractFile(archiveEntry.FileName, entryStream);
																this.totalBytesRead += entryStream.Length;
																entryStream.Close();
															}
															// Integer percentage: for example, 750 bytes read of
															// 1000 gives 75. The value is sent to the worker in
															// the window, or written over the same console line
															// in command-line mode.
															this.dProgressPercentage = this.totalBytesRead * 100L / this.maxBytes;
															Logger.Log(string.Format("Copying Progress {0} and current file {1}", this.dProgressPercentage, this.fileName));
															if (!this.isCommandline)
															{
																this.createUSBWorker.ReportProgress((int)this.dProgressPercentage);
															}
															else
															{
																Console.Write("\r{0}{1}{2}      ", "Copying...", Convert.ToInt32(this.dProgressPercentage), "%");
															}
														}
													}
												}
												else
												{
													this.MessageStatus = Constants.ISOFilenotFound;
													if (!this.isCommandline)
													{
														// In download mode the missing file is fetched, then
														// m-- with continue makes the loop retry the same
														// index once the download returns.
														if (Constants.IsDMT)
														{
															List<USBRecoveryCreator.Model.File> downloadList = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList;
															USBRecoveryCreator.Model.File downloadFile = downloadList.Single(x => x.Name == file.Name);
															downloadFile.Partition = 1;
															this.MyDownloadFile(downloadFile);
															m--;
															continue;
														}
														else
														{
															if (e != null)
															{
																e.Cancel = true;
															}
															Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
															{
																this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], file.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
																this.SendProgresstoDDS(Constants.Copyfile, string.Format("{0} {1} {2}", "Recovery file", file.Name, "does not exist in the same location as the META file."), "Copy file");
																Logger.Log("Recovery file {0} does not exist in the same location as the META file.");
																this.IsCreateUSBEnable = true;
																this.mainVM.IsLoaderVisible = "Hidden";
																this.mainVM.IsMessageFlyoutVisible = true;
															}));
														}
													}
													// Outside download mode a missing archive ends this
													// partition's file loop.
													break;
												}
											}
											else
											{
												// Plain files go to the file's CopyPath under the
												// key's root, and that folder is created first.
												targetPath = targetPath + file.CopyPath + "\\";
												this.AppendDirectory(targetPath);
												byte[] buffer = new byte[bufferSize];
												this.fileName = file.Name;
												if (System.IO.File.Exists(Path.Combine(this.drivePath, file.Name)))
												{
													if (this.createLog && this.isCommandline)
													{
														Logger.LogCommandStatements(string.Format("Copying {0} recovery file(s)", file.Name), this.logAssemblyPath, this.logFileName, false);
													}
													using (FileStream sourceStream = System.IO.File.Open(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
													{
														// FileMode.Create replaces any file of the same name
														// already on the key.
														using (FileStream targetStream = new FileStream(targetPath + "\\" + this.fileName, FileMode.Create, FileAccess.Write))
														{
															int bytesRead;
															do
															{
																bytesRead = sourceStream.Read(buffer, 0, bufferSize);
																// A read of 0 bytes marks the end of the source and
																// ends the loop.
																if (bytesRead == 0)
																{
																	break;
																}
																targetStream.Write(buffer, 0, bytesRead);
																this.totalBytesRead += bytesRead;
																this.dProgressPercentage = this.totalBytesRead * 100L / this.maxBytes;
																Logger.Log(string.Format("Copying Progress {0} and current file {1}", this.dProgressPercentage, this.fileName));
																if (!this.isCommandline)
																{
																	this.createUSBWorker.ReportProgress((int)this.dProgressPercentage);
																}
																else
																{
																	Console.Write("\r{0}{1}{2}      ", "Copying...", Convert.ToInt32(this.dProgressPercentage), "%");
																}
															}
															while (bytesRead > 0);
														}
													}
												}
												else
												{
													this.MessageStatus = Constants.ISOFilenotFound;
													if (!this.isCommandline)
													{
														if (Constants.IsDMT)
														{
															List<USBRecoveryCreator.Model.File> downloadList = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList;
															USBRecoveryCreator.Model.File downloadFile = downloadList.Single(x => x.Name == file.Name);
															downloadFile.Partition = 1;
															this.MyDownloadFile(downloadFile);
															m--;
															continue;
														}
														else
														{
															if (e != null)
															{
																e.Cancel = true;
															}
															Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
															{
																this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], file.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
																this.SendProgresstoDDS(Constants.Copyfile, string.Format("{0} {1} {2}", "Recovery file", file.Name, "does not exist in the same location as the META file."), "Copy file");
																Logger.Log("Recovery file {0} does not exist in the same location as the META file.");
																this.IsCreateUSBEnable = true;
																this.mainVM.IsLoaderVisible = "Hidden";
																this.mainVM.IsMessageFlyoutVisible = true;
															}));
														}
													}
													break;
												}
											}
										}
										else
										{
											// On a failed validation in download mode, the file is
											// fetched again and m-- re-runs the same index.
											// Otherwise CorruptedISO is set and the partition's
											// file loop ends.
											if (Constants.IsDMT)
											{
												List<USBRecoveryCreator.Model.File> downloadList = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList;
												USBRecoveryCreator.Model.File downloadFile = downloadList.Single(x => x.Name == file.Name);
												downloadFile.Partition = 1;
												this.MyDownloadFile(downloadFile);
												m--;
											}
											else
											{
												this.fileName = file.Name;
												this.MessageStatus = Constants.CorruptedISO;
												if (!this.isCommandline)
												{
													if (e != null)
													{
														e.Cancel = true;
													}
													copyBackgroundWorker.CancelAsync();
													Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
													{
														this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["InvalidISOFile"], file.Name), string.Empty, Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, string.Empty, App.LanguageInfo["txtExit"]);
														this.IsCreateUSBEnable = true;
														this.mainVM.IsLoaderVisible = "Hidden";
														this.mainVM.IsMessageFlyoutVisible = true;
													}));
												}
												Logger.Log("SHA 2 Validation failed");
												break;
											}
											Logger.Log("SHA 2 Validation failed");
										}
									}
									else if (extension.ToLower() == ".iso")
									{
										// ISO files skip hash validation. ExtractISO is given the
										// worker and e so it can see cancellation and report it.
										this.fileName = file.Name;
										if (System.IO.File.Exists(Path.Combine(this.drivePath, file.Name)))
										{
											if (this.createLog && this.isCommandline)
											{
												Logger.LogCommandStatements(string.Format("Copying {0} recovery ISO file", file.Name), this.logAssemblyPath, this.logFileName, false);
											}
											this.ExtractISO(sourceFilePath, targetPath, copyBackgroundWorker, e);
										}
										else
										{
											this.MessageStatus = Constants.ISOFilenotFound;
											if (!this.isCommandline)
											{
												if (e != null)
												{
													e.Cancel = true;
												}
												Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
												{
													this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], file.Name), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
													this.SendProgresstoDDS(Constants.Copyfile, string.Format("{0} {1} {2}", "Recovery file", file.Name, "does not exist in the same location as the META file."), "Copy file");
													Logger.Log("Recovery file {0} does not exist in the same location as the META file.");
													this.IsCreateUSBEnable = true;
													this.mainVM.IsLoaderVisible = "Hidden";
													this.mainVM.IsMessageFlyoutVisible = true;
												}));
											}
											break;
										}
									}
									// A success line is logged for each file that reaches the end
									// of this try without breaking out.
									if (this.createLog && this.isCommandline)
									{
										Logger.LogCommandStatements(string.Format("Successfully copied {0} recovery file(s)", file.Name), this.logAssemblyPath, this.logFileName, false);
									}
								}
								catch (PathTooLongException ex)
								{
									if (e != null)
									{
										e.Cancel = true;
									}
									if (Constants.IsExtensiveLog)
									{
										Logger.LogException("File path is too long to read", ex);
									}
									Logger.Log("File path is too long to read");
									break;
								}
								catch (ExtractionFailedException ex)
								{
									if (e != null)
									{
										e.Cancel = true;
									}
									this.MessageStatus = "Failed to extract file: {0}";
									this._isBurningCompleted = false;
									if (!this.isCommandline)
									{
										if (e != null)
										{
											e.Cancel = true;
										}
										copyBackgroundWorker.CancelAsync();
										Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
										{
											this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["FailedToExtractZip"], this.fileName), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, false, App.LanguageInfo["txtOK"], "");
											this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
											Logger.Log("Failed to extract " + this.fileName + " file");
											this.IsCreateUSBEnable = true;
											this.mainVM.IsLoaderVisible = "Hidden";
											this.mainVM.IsMessageFlyoutVisible = true;
										}));
									}
									Logger.Log(ex.Message);
									break;
								}
								catch (Exception ex)
								{
									if (e != null)
									{
										e.Cancel = true;
									}
									if (Constants.IsExtensiveLog)
									{
										Logger.LogException("Unable to copy files into USB key" + this.MessageStatus, ex);
									}
									Logger.Log("Unable to copy files into USB key" + this.MessageStatus);
									// In command-line mode the disk is queried again. If
									// MessageStatus then reads drive-detection error or unplugged,
									// it is reported as unplugged.
									if (this.isCommandline)
									{
										USBRecoveryCreator.Model.USBDeviceInfo usbinfo = new USBRecoveryCreator.Model.USBDeviceInfo(this.ConsoleSelectedUSB.DriveLetter);
										this.GetDiskInformation(usbinfo);
										if (this.MessageStatus == Constants.DriveDetectionError || this.MessageStatus == Constants.USBUnplugged)
										{
											this.MessageStatus = Constants.USBUnplugged;
										}
									}
									// An earlier empty-ISO or extract status is kept. Any other
									// status becomes CopyFailed, and the timers and time display
									// are reset.
									if (this.MessageStatus != Constants.EmptyISO && this.MessageStatus != "Failed to extract Recovery file.")
									{
										this.MessageStatus = Constants.CopyFailed;
										this._isBurningCompleted = false;
										if (this.timer.IsEnabled)
										{
											this.timer.Stop();
										}
										if (this.stopWatch.IsRunning)
										{
											this.stopWatch.Stop();
										}
										this.stopWatch.Reset();
										this.TimeElapsed = string.Empty;
										this.TimeRemaining = string.Empty;
										this.timeSpanElapsed = TimeSpan.Zero;
										if (!this.isCommandline)
										{
											copyBackgroundWorker.CancelAsync();
											Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
											{
												this.MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
												this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
												Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
												this.IsCreateUSBEnable = true;
												this.mainVM.IsLoaderVisible = "Hidden";
												this.mainVM.IsMessageFlyoutVisible = true;
											}));
										}
									}
									break;
								}
							}
						}
						// Manual files are written after this partition's regular files, into
						// their Copypath folders on the key.
						for (int n = 0; n < manualFileList.Count; n++)
						{
							if (copyBackgroundWorker.CancellationPending)
							{
								if (e != null)
								{
									e.Cancel = true;
								}
								this.ResetStatusProperties();
								break;
							}
							if (partitionList[l].ID == manualFileList[n].Partition)
							{
								string selectedDrvLetter = this.SelectedUSB.DriveLetter;
								string manualFolderPath = selectedDrvLetter + manualFileList[n].Copypath + "\\";
								this.AppendDirectory(manualFolderPath);
								// Names containing "aod" in any case also get an os.tag file
								// holding OsTag, written once; an existing os.tag is left alone.
								if (manualFileList[n].Name.ToLower().Contains("aod"))
								{
									string osTag = manualFileList[n].OsTag;
									if (osTag != null)
									{
										string osTagRelativePath = Path.Combine(manualFileList[n].Copypath, "os.tag");
										string path = selectedDrvLetter + "\\" + osTagRelativePath;
										if (!System.IO.File.Exists(path))
										{
											using (FileStream osTagStream = System.IO.File.Create(path))
											{
												byte[] bytes = Encoding.UTF8.GetBytes(osTag);
												osTagStream.Write(bytes, 0, bytes.Length);
											}
										}
									}
								}
								string fcontent = manualFileList[n].FContent;
								// Line endings become CRLF without doubling. For example,
								// "a\nb\r\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc".
								fcontent = fcontent.Replace("\r\n", "\n").Replace("\n", "\r\n");
								string manualFilePath = Path.Combine(manualFileList[n].Copypath, manualFileList[n].Name);
								manualFilePath = selectedDrvLetter + "\\" + manualFilePath;
								using (FileStream manualFileStream = System.IO.File.Create(manualFilePath))
								{
									byte[] contentBytes = Encoding.UTF8.GetBytes(fcontent);
									manualFileStream.Write(contentBytes, 0, contentBytes.Length);
								}
								// Progress adds the character count, the same unit used for these
								// files in maxBytes.
								this.totalBytesRead += fcontent.Length;
								this.dProgressPercentage = this.totalBytesRead * 100L / this.maxBytes;
								if (!this.isCommandline)
								{
									this.createUSBWorker.ReportProgress((int)this.dProgressPercentage);
								}
								else
								{
									Console.Write("\r{0}{1}{2}      ", "Copying...", Convert.ToInt32(this.dProgressPercentage), "%");
								}
							}
						}
						// Runs after each partition when the key has more than one partition.
						if (partitionList.Count > 1)
						{
							USBComponentManager.ChangeActivePartition(this.SelectedUSB.DriveID, 1, partitionList.Count);
						}
						// In the window a failed or cancelled copy sets e.Cancel (the command line checks MessageStatus): the key is not complete.
						if (!this.IsUSBUnPlugged && (e == null || !e.Cancel))
						{
							// Completion is decided after each partition, so the values left by
							// the last partition processed are the ones that remain.
							this.progressPercentage = 100;
							this._isBurningCompleted = true;
							this.isShowHideUSBWindow = true;
						}
						else
						{
							this._isBurningCompleted = false;
						}
					}
				}
				else
				{
					// Sizing found a fatal status, so nothing is copied and the run is marked
					// cancelled.
					if (e != null)
					{
						e.Cancel = true;
					}
					if (!this.isCommandline)
					{
						e.Cancel = true;
						copyBackgroundWorker.CancelAsync();
					}
				}
				// Runs after both passes unless the metadata is the new format.
				if (!this.IsNewMetaFile)
				{
					this.SetActivePartition();
				}
			}
			catch (FileNotFoundException ex)
			{
				if (e != null)
				{
					e.Cancel = true;
				}
				if (Constants.IsDMT)
				{
					List<USBRecoveryCreator.Model.File> downloadList = MainViewModel.GlobalDDMObject.DownloadResponse.Recovery.FileList;
					USBRecoveryCreator.Model.File downloadFile = downloadList.Single(x => x.Name == file.Name);
					downloadFile.Partition = 1;
					this.MyDownloadFile(downloadFile);
				}
				else
				{
					if (Constants.IsExtensiveLog)
					{
						Logger.LogException("File not found", ex);
					}
					Logger.Log("File not found");
					this.MessageStatus = Constants.ISOFilenotFoundwithEXE;
					this._isBurningCompleted = false;
					if (!this.isCommandline)
					{
						e.Cancel = true;
						copyBackgroundWorker.CancelAsync();
						Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
						{
							this.MessageProperties(App.LanguageInfo["USBKeyHeading"], string.Format(App.LanguageInfo["ISOFileNotExist"], this.fileName), "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", false, true, "", App.LanguageInfo["txtExit"]);
							this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
							Logger.Log("Recovery file " + this.fileName + " does not exist in the same location as the META file.");
							this.IsCreateUSBEnable = true;
							this.mainVM.IsLoaderVisible = "Hidden";
							this.mainVM.IsMessageFlyoutVisible = true;
						}));
					}
				}
			}
			catch (Exception ex)
			{
				if (e != null)
				{
					e.Cancel = true;
				}
				if (Constants.IsExtensiveLog)
				{
					Logger.LogException("Unable to copy files into USB key", ex);
				}
				Logger.Log("Unable to copy files into USB key");
				if (this.MessageStatus != Constants.EmptyISO && this.MessageStatus != "Failed to extract Recovery file.")
				{
					this.MessageStatus = Constants.CopyFailed;
					this._isBurningCompleted = false;
					if (!this.isCommandline)
					{
						if (e != null)
						{
							e.Cancel = true;
						}
						copyBackgroundWorker.CancelAsync();
						Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
						{
							this.MessageProperties(App.LanguageInfo["USBKeyHeading"], App.LanguageInfo["CopyFailed"], "", Constants.CrossSymbol, "FailureMessageBoxBackgroundColorBrush", true, true, App.LanguageInfo["txtOK"], App.LanguageInfo["txtNO"]);
							Logger.Log("An error occurred while copying files to USB key. Please restart the Copy process.");
							this.SendProgresstoDDS(Constants.Copyfile, ex.StackTrace, "Copy file");
							this.IsCreateUSBEnable = true;
							this.mainVM.IsLoaderVisible = "Hidden";
							this.mainVM.IsMessageFlyoutVisible = true;
						}));
					}
				}
			}
		}
	}
}
