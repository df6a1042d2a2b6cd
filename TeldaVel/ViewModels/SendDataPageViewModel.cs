/*
 * Sends everything pending on the device to the cloud with one command and reports the progress of
 * each stage. On arrival, OnNavigatedTo writes pending operations through the data service and
 * reads how much data and how many pictures remain. SendAllAsync then connects, sends data, sends
 * pictures, uploads a new database backup and disconnects. Each stage drives its own TaskStatus
 * property and the IsSending flag derived from it. Events from the cloud exchange feed the
 * progress footer and the remaining data count while transfers run.
 */
using System.IO;
using System.Windows.Input;

using Xamarin.Forms;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using TeldaVel.Services;

namespace TeldaVel.ViewModels
{
	public class SendDataPageViewModel : BaseCloudDataExchangeViewModel
	{

		//============================================================
		// PROPERTIES -- BACKING FIELDS
		//============================================================

		IApplicationSettings m_asSettings;
		IDataService m_dsData;
		IPicturesManager m_pmPictures;

		/// <summary>
		/// Null means the count is unknown; it stays null through the decrements in the picture
		/// loop.
		/// </summary>
		int? m_nRemainingDataCount;
		int? m_nRemainingPicturesCount;

		TaskStatus m_tsSendData;
		TaskStatus m_tsSendPictures;
		TaskStatus m_tsSendCurrentPackage;

		//============================================================
		// CONSTRUCTOR
		//============================================================

		public SendDataPageViewModel(INavigationService navigationService, ICloudDataExchange p_cdeDataExchange, IApplicationSettings p_asSettings, IDataService p_dsData, IPicturesManager p_pmPictures) : base(navigationService, p_cdeDataExchange)
		{
			DefineCommands();

			m_asSettings = p_asSettings;
			m_dsData = p_dsData;
			m_pmPictures = p_pmPictures;

			// These subscriptions let the progress footer and the remaining data count update
			// while SendDataAsync and the other transfers run.
			CloudDataExchange.TransferProgressChanged += new System.EventHandler<System.Tuple<string, double?>>(CloudDataExchange_TransferProgressChanged);
			CloudDataExchange.DataToSendCountChanged += new System.EventHandler<int>(CloudDataExchange_DataToSendCountChanged);
		}

		/// <summary>
		/// SendAllCommand can execute only when IsBusy is false, so it is re-evaluated on every
		/// busy change and stays disabled while work runs.
		/// </summary>
		protected override void IsBusyChanged()
		{
			base.IsBusyChanged();
			(SendAllCommand as DelegateCommand)?.RaiseCanExecuteChanged();
		}

		//============================================================
		// PROPERTIES -- PUBLIC -- COMMANDS
		//============================================================

		public ICommand SendAllCommand { get; private set; }

		//============================================================
		// PROPERTIES -- PUBLIC -- REMAINING DATA COUNT
		//============================================================

		public int? RemainingDataCount
		{
			get { return m_nRemainingDataCount; }
			set { SetProperty(ref m_nRemainingDataCount, value); }
		}

		public TaskStatus SendDataStatus
		{
			get { return m_tsSendData; }
			set
			{
				// IsSendingData is derived from this status, so its change is raised only when the
				// status actually changes. Pictures and the current package follow the same
				// pattern.
				if (SetProperty(ref m_tsSendData, value))
					RaisePropertyChanged("IsSendingData");
			}
		}

		public bool IsSendingData { get { return SendDataStatus == TaskStatus.Running; } }

		//============================================================
		// PROPERTIES -- PUBLIC -- REMAINING PICTURES COUNT
		//============================================================

		public int? RemainingPicturesCount
		{
			get { return m_nRemainingPicturesCount; }
			set { SetProperty(ref m_nRemainingPicturesCount, value); }
		}

		public TaskStatus SendPicturesStatus
		{
			get { return m_tsSendPictures; }
			set
			{
				if (SetProperty(ref m_tsSendPictures, value))
					RaisePropertyChanged("IsSendingPictures");
			}
		}

		public bool IsSendingPictures { get { return SendPicturesStatus == TaskStatus.Running; } }

		//============================================================
		// PROPERTIES -- PUBLIC -- CURRENT PACKAGE BACKUP
		//============================================================

		public TaskStatus SendCurrentPackageStatus
		{
			get { return m_tsSendCurrentPackage; }
			set
			{
				if (SetProperty(ref m_tsSendCurrentPackage, value))
					RaisePropertyChanged("IsSendingCurrentPackage");
			}
		}

		public bool IsSendingCurrentPackage { get { return SendCurrentPackageStatus == TaskStatus.Running; } }

		//============================================================
		// PROPERTIES -- PUBLIC -- DEVICE ID
		//============================================================

		public string DeviceID { get { return System.Convert.ToString(m_asSettings.DeviceID, System.Globalization.CultureInfo.InvariantCulture).ToUpper(); } }

		//============================================================
		// METHODS -- PRIVATE
		//============================================================

		void DefineCommands()
		{
			SendAllCommand = new DelegateCommand(async () => { await SendAllAsync(); }, () => { return !IsBusy; });
		}

		async System.Threading.Tasks.Task SendAllAsync()
		{
			// Set first so the command cannot start again until the whole sequence, disconnect
			// included, has finished. Both return paths below reset it.
			IsBusy = true;

			// Without a connection (SFTP settings missing, server unreachable) the error is shown
			// in the footer and nothing is sent.
			try
			{
				await CloudConnectAsync();
			}
			catch (System.Exception e)
			{
				SetError(e);
				await CloudDisconnectAsync();
				IsBusy = false;
				return;
			}

			SendDataStatus = TaskStatus.Running;
			try
			{
				await CloudDataExchange.SendDataAsync();
			}
			catch (System.Exception e)
			{
				SetError(e);
			}
			// The status follows HasError, so an exception from SendDataAsync marks this stage
			// Failed and skips the picture stage.
			SendDataStatus = HasError ? TaskStatus.Failed : TaskStatus.Succeed;

			if (!HasError)
			{
				SendPicturesStatus = TaskStatus.Running;
				// The loop works on a local copy of the count. With 3 remaining, the first picture
				// that is sent and moved publishes 2; a null count stays null.
				int? l_nRemainingPicturesCount = RemainingPicturesCount;
				await System.Threading.Tasks.Task.Run(async () =>
				{
					try
					{
						System.Collections.Generic.List<string> l_arstrPicturesToSendFilePaths = m_pmPictures.GetPicturesToSendFilePaths();
						foreach (string l_strCurrent in l_arstrPicturesToSendFilePaths)
						{
							l_nRemainingPicturesCount = l_nRemainingPicturesCount.HasValue ? l_nRemainingPicturesCount.Value - 1 : (int?)null;
							// A picture is moved to the sent folder only after its upload returns,
							// and the shown count is updated only after both. A failure mid-loop
							// therefore ends the loop with the count still showing that picture as
							// pending.
							await CloudDataExchange.SendPictureAsync(l_strCurrent);
							await m_pmPictures.MovePictureToSentFolderAsync(l_strCurrent);
							RemainingPicturesCount = l_nRemainingPicturesCount;
							await System.Threading.Tasks.Task.Delay(20);
						}
					}
					catch (System.Exception e)
					{
						SetError(e);
					}
				});
			}
			// This line is also reached when the data stage failed; the picture stage is then
			// reported Failed without having run.
			SendPicturesStatus = HasError ? TaskStatus.Failed : TaskStatus.Succeed;

			SendCurrentPackageStatus = TaskStatus.Running;
			bool l_bBackupFailed = false;
			try
			{
				// The backup runs even after earlier failures. A Temp folder under the application
				// folder receives a database copy, which is uploaded and then deleted only once
				// the upload has returned.
				string l_strExportDatabaseFolderPath = Path.Combine(m_asSettings.LocalApplicationFolderPath, "Temp");
				if (!Directory.Exists(l_strExportDatabaseFolderPath)) Directory.CreateDirectory(l_strExportDatabaseFolderPath);
				string l_strDatabaseFilePath = await m_dsData.BackupDatabaseAsync(l_strExportDatabaseFolderPath);
				await CloudDataExchange.SendDatabaseFileAsync(l_strDatabaseFilePath);
				File.Delete(l_strDatabaseFilePath);
			}
			catch (System.Exception e)
			{
				SetError(e);
				l_bBackupFailed = true;
			}
			// Only the backup's own failure marks it, not an error of an earlier step.
			SendCurrentPackageStatus = l_bBackupFailed ? TaskStatus.Failed : TaskStatus.Succeed;

			await CloudDisconnectAsync();

			// The OK status is set only when no stage, the backup included, has recorded an error.
			if (!HasError) SetStatusOK();

			IsBusy = false;
		}

		//============================================================
		// METHODS -- PUBLIC -- OVERRIDE OnNavigatedTo
		//============================================================

		public override void OnNavigatedTo(INavigationParameters p_npParameters)
		{
			base.OnNavigatedTo(p_npParameters);

			// This work is not awaited, so the page appears at once while pending operations are
			// written. The counts are read only after that write completes.
			System.Threading.Tasks.Task.Run(async () =>
			{
				IsBusy = true;
				ActivityIcon = "Save";
				await m_dsData.WritePendingOperationsAsync(CloudDataExchange);
				RemainingDataCount = CloudDataExchange.DataToSendCount;
				RemainingPicturesCount = m_pmPictures.PicturesToSendCount;
				IsBusy = false;
				SetStatusOK();
			});
		}

		//============================================================
		// METHODS -- PRIVATE -- EVENTS HANDLERS
		//============================================================

		private void CloudDataExchange_TransferProgressChanged(object p_objSender, System.Tuple<string, double?> p_tArgs)
		{
			// Item1 is the activity text and Item2 the progress. A null progress shows as 0.0, and
			// once the bar is shown this handler never hides it.
			ActivityDescription = p_tArgs.Item1;

			if (!IsProgressVisible)
				IsProgressVisible = true;

			ActivityProgress = p_tArgs.Item2 ?? 0.0;
		}

		private void CloudDataExchange_DataToSendCountChanged(object p_objSender, int p_nCount)
		{
			RemainingDataCount = p_nCount;
		}

		//============================================================
		// ENUMERATIONS
		//============================================================

		public enum TaskStatus
		{
			/// <summary>
			/// Pending is 0, the default value, so every status starts as Pending before the first
			/// send.
			/// </summary>
			Pending = 0,
			Running = 1,
			Succeed = 2,
			Failed = 3
		}

	} // End of Class

} // End of Namespace
