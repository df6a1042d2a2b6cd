/*
 * Moves data between the device and an SFTP server through one shared SftpClient, plus one HTTP
 * read of the published software version. ConnectAsync must run before any method that uses
 * m_scClient, and DisconnectAsync disposes it and clears the field so the next connect builds a
 * new client. Records are turned through reflection into numbered XML files in a local pending
 * folder, which SendDataAsync later uploads and deletes one by one. Packages are listed by
 * fetching only their description files into a temp folder, and are fetched whole by recursive
 * directory download; support uploads and restores go through a per-device remote folder. Blocking
 * SSH.NET calls are mostly run through Task.Run, and transfer callbacks raise
 * TransferProgressChanged with a file name and a fraction.
 */
using TeldaVel.Models;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Essentials;

namespace TeldaVel.Services
{
    public class SFTPDataExchange : ICloudDataExchange
    {
        /// <summary>
        /// Remote folder, relative to the login directory, whose subfolders are packages; each
        /// subfolder's name is the package ID that DownloadPackageAsync takes.
        /// </summary>
        const string REMOTE_PACKAGES_FOLDER_PATH = "PackagesNextGeneration";
        /// <summary>
        /// Base for the HTTP lookup of Version.txt; it must end with a slash because the file name
        /// is appended directly.
        /// </summary>
        const string REMOTE_HTTP_UPDATE_FOLDER = "https://downloads.example/Software/TeldaVel/";
        /// <summary>
        /// Remote paths are joined by hand with this character instead of Path.Combine, so they
        /// keep the server's '/' syntax whatever the local separator is.
        /// </summary>
        const char FOLDER_SEPARATOR = '/';

        IApplicationSettings m_asSettings;

        /// <summary>
        /// Created in ConnectAsync and reused until DisconnectAsync sets it back to null; members
        /// that use it without a null check throw NullReferenceException if called before
        /// connecting.
        /// </summary>
        SftpClient m_scClient;

        /// <summary>
        /// Carries the file name and the transferred fraction from 0 to 1; GetProgress returns null
        /// for a zero-length file, so handlers can receive a null tuple.
        /// </summary>
        public event EventHandler<Tuple<string, double?>> TransferProgressChanged;
        /// <summary>
        /// Raised by SendDataAsync after each file with the number left from the list it took at
        /// the start, not with a fresh count of the folder.
        /// </summary>
        public event EventHandler<int> DataToSendCountChanged;

        public int DataToSendCount
        {
            get
            {
                // A missing pending folder counts as zero; otherwise every file counts, not just
                // the *.xml files that SendDataAsync sends.
                if (!Directory.Exists(LocalPendingOperationsFolderPath))
                {
                    return 0;
                }

                return Directory.GetFiles(LocalPendingOperationsFolderPath).Length;
            }
        }

        public string SoftwareUpdateURI
        {
            get { return "https://downloads.example/Software/TeldaVel/Download.html"; }
        }

        string LocalRootFolderPath
        {
            get
            {
                return Path.Combine(m_asSettings.LocalApplicationFolderPath, "Sync");
            }
        }

        string LocalTempFolderPath
        {
            get
            {
                return Path.Combine(LocalRootFolderPath, "Temp");
            }
        }

        string LocalPackagesFolderPath
        {
            get
            {
                return Path.Combine(m_asSettings.LocalApplicationFolderPath, "Packages");
            }
        }

        string LocalPendingOperationsFolderPath
        {
            get
            {
                return Path.Combine(LocalRootFolderPath, "PendingOperations");
            }
        }

        string DeviceIDFolderName
        {
            // Invariant culture and upper case make the same ID give the same remote folder name
            // whatever the device's locale.
            get { return Convert.ToString(m_asSettings.DeviceID, CultureInfo.InvariantCulture).ToUpper(); }
        }

        string RemoteDeviceFolderPath
        {
            // Per-device remote root: sync uploads go under its PDAToServer subfolder and support
            // packages under Support.
            get { return "Sync/" + DeviceIDFolderName; }
        }

        string RemoteDeviceSupportFolderPath
        {
            get { return RemoteDeviceFolderPath + "/Support"; }
        }


        public SFTPDataExchange(IApplicationSettings p_asSettings)
        {
            m_asSettings = p_asSettings;
        }

        /// <summary>
        /// Credentials are checked before the client is touched, so missing settings throw
        /// InvalidOperationException without opening any connection. A call on an already connected
        /// client does nothing more.
        /// </summary>
        public async Task ConnectAsync()
        {
            string l_strUserName = await m_asSettings.GetSFTPUserNameAsync();
            string l_strPassword = await m_asSettings.GetSFTPPasswordAsync();
            if (string.IsNullOrWhiteSpace(l_strUserName)
                || string.IsNullOrWhiteSpace(l_strPassword))
            {
                throw new InvalidOperationException(Properties.Resources.ErrorSFTPSettingsMissing);
            }

            if (m_scClient == null)
            {
                // User name and password are bound to the client when it is built; changed
                // settings take effect only after DisconnectAsync clears the field.
                m_scClient = new SftpClient("sftp.example", l_strUserName, l_strPassword);
                // Attached only when the client is built, so repeated ConnectAsync calls do not
                // add the handler twice.
                m_scClient.HostKeyReceived += SftpClient_HostKeyReceived;
            }

            if (!m_scClient.IsConnected)
            {
                await Task.Run(() => 
                    {
                        m_scClient.Connect();
                    });
            }
        }

        /// <summary>
        /// Downloads only PackageDescriptions.xml from each remote package folder into a same-named
        /// subfolder of the temp folder, then builds the list with GetLocalPackagesList. The temp
        /// folder is emptied before and after, so the result holds only what this call fetched.
        /// </summary>
        public async Task<List<PackageDescription>> LoadPackagesListAsync()
        {
            List<PackageDescription> l_arpdResult = 
                new List<PackageDescription>();

            await PrepareLocalTempFolderAsync();

            IEnumerable<SftpFile> l_asfFiles =  m_scClient.ListDirectory(REMOTE_PACKAGES_FOLDER_PATH);

            foreach(SftpFile l_sfCurrent in l_asfFiles)
            {
                if (l_sfCurrent.IsDirectory)
                {
                    string l_strRemoteDescriptionFilePath = l_sfCurrent.FullName
                        + FOLDER_SEPARATOR + "PackageDescriptions.xml";

                    // Remote folders without a description file are skipped and never reach the
                    // result.
                    if (m_scClient.Exists(l_strRemoteDescriptionFilePath))
                    {
                        string l_strLocalFolderPath =
                            Path.Combine(LocalTempFolderPath, l_sfCurrent.Name);
                
                        await Task.Run(() =>
                            {
                                if (!Directory.Exists(l_strLocalFolderPath))
                                {
                                    Directory.CreateDirectory(l_strLocalFolderPath);
                                }
                            });

                        string l_strLocalDescriptionFilePath =
                            Path.Combine(l_strLocalFolderPath, "PackageDescriptions.xml");

                        await DownloadFileAsync(l_strRemoteDescriptionFilePath, l_strLocalDescriptionFilePath, true);
                    }
                }
            }

            // Any reading of the description files has to happen here, because the next step
            // deletes the temp folder with them.
            l_arpdResult = GetLocalPackagesList(LocalTempFolderPath);

            await PrepareLocalTempFolderAsync();

            return l_arpdResult;
        }

        /// <summary>
        /// Each direct subfolder becomes a PackageDescription built from its path; only those that
        /// are both next-generation and of the ground-measurement inspection kind are kept. A
        /// missing root yields an empty list.
        /// </summary>
        public List<PackageDescription> GetLocalPackagesList(string p_strRootFolderPath)
        {
            List<PackageDescription> l_arpdResult = new List<PackageDescription>();

            if (!Directory.Exists(p_strRootFolderPath))
            {
                return l_arpdResult;
            }


            DirectoryInfo l_diRoot = new DirectoryInfo(p_strRootFolderPath);
            DirectoryInfo[] l_arrdiPackagesFolders = l_diRoot.GetDirectories();
            for (int l_nCurrentIndex = 0; l_nCurrentIndex < l_arrdiPackagesFolders.Length; l_nCurrentIndex++)
            {
                DirectoryInfo l_diCurrent = l_arrdiPackagesFolders[l_nCurrentIndex];

                PackageDescription l_pdCurrent = new PackageDescription(l_diCurrent.FullName);

                if (l_pdCurrent.IsNextGeneration
                    && l_pdCurrent.IsGroundMeasurementInspectionKind)
                {
                    l_arpdResult.Add(l_pdCurrent);
                }
            }

            // Order comes from the default comparer of PackageDescription.
            l_arpdResult.Sort();

            return l_arpdResult;
        }

        /// <summary>
        /// Copies the remote folder named by the ID, recursively, into a same-named folder under
        /// the local Packages folder. Existing local files are rewritten because File.Create
        /// truncates them, and local files absent from the server stay in place.
        /// </summary>
        public async Task DownloadPackageAsync(string p_strPackageID)
        {
            if (!Directory.Exists(LocalPackagesFolderPath))
            {
                Directory.CreateDirectory(LocalPackagesFolderPath);
            }

            string l_strRemotePackagePath = REMOTE_PACKAGES_FOLDER_PATH
                + FOLDER_SEPARATOR + p_strPackageID;

            string l_strLocalPackagePath =
                Path.Combine(LocalPackagesFolderPath, p_strPackageID);

            await DownloadDirectoryAsync(l_strRemotePackagePath, l_strLocalPackagePath);
        }

        /// <summary>
        /// Safe to call without a prior connect, since the null-conditional calls skip a missing
        /// client; the next ConnectAsync then builds a new client and attaches the host key handler
        /// again.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await Task.Run(() => 
            {
                m_scClient?.Disconnect();
                m_scClient?.Dispose();
                m_scClient = null;
            });
        }

        /// <summary>
        /// Lists packages already on the device, with the same filter as the remote listing.
        /// </summary>
        public List<PackageDescription> GetLocalPackagesList()
        {
            return GetLocalPackagesList(LocalPackagesFolderPath);
        }
       
        /// <summary>
        /// Writes one record as a pending-operation XML file: a Data root with operation, table,
        /// app version and time, then one child per stored property. A record with no pending
        /// operation writes nothing. Example: a nullable int holding 5 becomes Type="Int32"
        /// Value="5", and a null becomes Type="DBNull" with an empty Value.
        /// </summary>
        public void WriteXMLPendingOperation<T>(T p_tData) where T : BaseGuid
        {
            if (!p_tData.PendingOperation.HasValue)
            {
                return;
            }


            XmlDocument l_xdData = CreatePendingXMLDocument(p_tData.TableName, p_tData.PendingOperation.Value);

            PropertyInfo[] l_apiProperties = p_tData.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo l_piCurrent in l_apiProperties)
            {
                // Skips SQLite-ignored properties, the PendingOperation marker itself and
                // properties without a public setter; CanWrite is also true for a private setter,
                // hence the GetSetMethod(false) check.
                if (l_piCurrent.GetCustomAttribute<IgnoreAttribute>() != null
                    || l_piCurrent.Name == "PendingOperation"
                    || !l_piCurrent.CanWrite
                    || l_piCurrent.GetSetMethod(false) == null)
                {
                    continue;
                }

                object l_objValue = l_piCurrent.GetValue(p_tData);

                string l_strType = GetPropertyTypeName(l_piCurrent, l_objValue);
                string l_strValue = GetValueString(l_objValue);

                string l_strName = l_piCurrent.Name;
                // The SQLite column name replaces the property name, so elements match table
                // columns; CreateElement throws if the name is not a valid XML name.
                ColumnAttribute l_colAttrib = l_piCurrent.GetCustomAttribute<ColumnAttribute>();
                if (l_colAttrib != null)
                {
                    l_strName = l_colAttrib.Name;
                }

                XmlElement l_xnData = l_xdData.CreateElement(l_strName);
                AddAttribute(l_xnData, "Type", l_strType);
                AddAttribute(l_xnData, "Value", l_strValue);

                l_xdData.DocumentElement.AppendChild(l_xnData);
            }

            WritePendingXMLDocument(l_xdData);
         }

        /// <summary>
        /// Uploads pending files in the order GetFiles returns them, deleting each one after its
        /// upload. A failed upload throws out of the loop and leaves that file and the rest for the
        /// next call; a failed delete is ignored, so that file is sent again later under the same
        /// remote name.
        /// </summary>
        public async Task SendDataAsync()
        {
            if (DataToSendCount == 0)
            {
                return;
            }

            string l_strRemoteFolderPath = GetRemoteSyncFolderPath("Data");

            // Creates only the last folder of the path, so the device folder and its PDAToServer
            // folder must already exist on the server.
            await Task.Run(() =>
            {
                if (!m_scClient.Exists(l_strRemoteFolderPath))
                {
                    m_scClient.CreateDirectory(l_strRemoteFolderPath);
                }
            });

            DirectoryInfo l_diPendingFolder = new DirectoryInfo(LocalPendingOperationsFolderPath);
            FileInfo[] l_arfiPendings = l_diPendingFolder.GetFiles("*.xml");

            int l_nRemainingFilesCount = l_arfiPendings.Length;

            foreach (FileInfo l_fiCurrent in l_arfiPendings)
            {
                string l_strRemoteFilePath = l_strRemoteFolderPath + FOLDER_SEPARATOR + l_fiCurrent.Name;

                await UploadFileAsync(l_fiCurrent, l_strRemoteFilePath);

                try
                {
                    l_fiCurrent.Delete();
                }
                catch { }

                l_nRemainingFilesCount--;
                // Counts down from the number found at the start, e.g. 3 files give 2, 1 and 0.
                DataToSendCountChanged?.Invoke(this, l_nRemainingFilesCount);
            }
        }

        /// <summary>
        /// Uploads one picture into the device's Pictures sync folder, keeping its file name.
        /// </summary>
        public async Task SendPictureAsync(string p_strLocalFilePath)
        {
            string l_strRemoteFolderPath = GetRemoteSyncFolderPath("Pictures");

            await EnsureRemoteDirectoryExistsAsync(l_strRemoteFolderPath);

            string l_strFileName = Path.GetFileName(p_strLocalFilePath);
            string l_strRemoteFilePath = l_strRemoteFolderPath + FOLDER_SEPARATOR + l_strFileName;

            await UploadFileAsync(p_strLocalFilePath, l_strRemoteFilePath);
        }

        /// <summary>
        /// A blank or missing path returns quietly without touching the connection.
        /// </summary>
        public async Task SendDatabaseFileAsync(string p_strFilePath)
        {
            if (string.IsNullOrWhiteSpace(p_strFilePath))
            {
                return;
            }

            if (!File.Exists(p_strFilePath))
            {
                return;
            }

            string l_strRemoteFolderPath = GetRemoteSyncFolderPath("DataBaseFiles");

            await EnsureRemoteDirectoryExistsAsync(l_strRemoteFolderPath);

            string l_strFileName = Path.GetFileName(p_strFilePath);
            string l_strRemoteFilePath = l_strRemoteFolderPath + FOLDER_SEPARATOR + l_strFileName;

            await UploadFileAsync(p_strFilePath, l_strRemoteFilePath);
        }

        /// <summary>
        /// A blank path or missing folder returns quietly. The package is uploaded recursively
        /// under Support, inside a folder named after its local folder.
        /// </summary>
        public async Task SendPackageToSupportAsync(string p_strPackageFolderPath)
        {
            if (string.IsNullOrWhiteSpace(p_strPackageFolderPath))
            {
                return;
            }

            if (!Directory.Exists(p_strPackageFolderPath))
            {
                return;
            }

            await EnsureRemoteDirectoryExistsAsync(RemoteDeviceSupportFolderPath);

            // The package keeps its own folder, as the restore expects it.
            string l_strRemotePackageFolderPath = RemoteDeviceSupportFolderPath
                + FOLDER_SEPARATOR + Path.GetFileName(p_strPackageFolderPath);

            await EnsureRemoteDirectoryExistsAsync(l_strRemotePackageFolderPath);

            await UploadDirectoryAsync(p_strPackageFolderPath, l_strRemotePackageFolderPath);
        }

        /// <summary>
        /// Copies everything under the device's Support folder into the local Packages folder, so
        /// each package sent by SendPackageToSupportAsync comes back as its own subfolder. Ensuring
        /// the remote folder first means a device with no support uploads copies nothing instead of
        /// failing in Get.
        /// </summary>
        public async Task RestorePackageFromSupportAsync()
        {
            await EnsureRemoteDirectoryExistsAsync(RemoteDeviceSupportFolderPath);

            await DownloadDirectoryAsync(RemoteDeviceSupportFolderPath, LocalPackagesFolderPath);
        }

        /// <summary>
        /// Uses plain HTTP and needs no SFTP connection. Text that is not a version returns null;
        /// network errors throw from DownloadStringTaskAsync.
        /// </summary>
        public async Task<Version> GetRemoteSoftwareVersionAsync()
        {

            string l_strVersion;
            using (WebClient l_wcClient = new WebClient())
            {
                Uri l_uriDistantVersion = new Uri(REMOTE_HTTP_UPDATE_FOLDER + "Version.txt");
     
                l_strVersion = await l_wcClient.DownloadStringTaskAsync(l_uriDistantVersion);
            }

            if (Version.TryParse(l_strVersion, out Version l_verRemote))
            {
                return l_verRemote;
            }

            return null;
        }


        /// <summary>
        /// The server's host key is trusted on first use, then it must stay the same: another key
        /// stops the connection before the password is sent.
        /// </summary>
        void SftpClient_HostKeyReceived(object p_objSender, HostKeyEventArgs p_hkeArgs)
        {
            string l_strKnownHostFilePath = Path.Combine(m_asSettings.LocalApplicationFolderPath, "KnownHost.txt");
            // Stored as key type name plus Base64 key and compared as an exact string; deleting
            // KnownHost.txt makes the next key received be stored and accepted.
            string l_strHostKey = p_hkeArgs.HostKeyName + " " + Convert.ToBase64String(p_hkeArgs.HostKey);

            if (!File.Exists(l_strKnownHostFilePath))
            {
                File.WriteAllText(l_strKnownHostFilePath, l_strHostKey);
            }

            p_hkeArgs.CanTrust = File.ReadAllText(l_strKnownHostFilePath) == l_strHostKey;
        }

        /// <summary>
        /// AddAttribute writes the values with invariant culture, so the timestamp is local time in
        /// invariant format, without an offset.
        /// </summary>
        XmlDocument CreatePendingXMLDocument(string p_strTableName, DataOperations p_doOperation)
        {
            XmlDocument l_xdResult = new XmlDocument();
            XmlElement l_xnData = l_xdResult.CreateElement("Data");

            AddAttribute(l_xnData, "Operation", p_doOperation);
            AddAttribute(l_xnData, "TableName", p_strTableName);
            AddAttribute(l_xnData, "Version", GetType().Assembly.GetName().Version);
            AddAttribute(l_xnData, "DateTime", DateTime.Now);

            l_xdResult.AppendChild(l_xnData);

            return l_xdResult;
        }

        void WritePendingXMLDocument(XmlDocument p_xdData)
        {
            if (!Directory.Exists(LocalPendingOperationsFolderPath))
            {
                Directory.CreateDirectory(LocalPendingOperationsFolderPath);
            }

            // The sync index is padded to six digits, e.g. 42 gives 000042.xml, which keeps name
            // order equal to numeric order up to 999999. A repeated index rewrites the earlier
            // file, since XmlTextWriter creates or truncates it.
            string l_strFileName = string.Format("{0:000000}.xml",
                m_asSettings.GetSyncOperationIndex());

            using (XmlTextWriter l_xtwData = new XmlTextWriter(
                Path.Combine(LocalPendingOperationsFolderPath, l_strFileName), Encoding.UTF8))
            {
                l_xtwData.Formatting = Formatting.Indented;

                p_xdData.Save(l_xtwData);
            }
        }

        /// <summary>
        /// Example: "Data" gives Sync/&lt;DEVICEID&gt;/PDAToServer/Data.
        /// </summary>
        string GetRemoteSyncFolderPath(string p_strFolderName)
        {
            return RemoteDeviceFolderPath
                  + FOLDER_SEPARATOR + "PDAToServer"
                  + FOLDER_SEPARATOR + p_strFolderName;
        }

        /// <summary>
        /// Deletes and recreates the temp folder, so descriptions from an earlier listing cannot
        /// leak into the next one.
        /// </summary>
        async Task PrepareLocalTempFolderAsync()
        {
            await EnsureLocalDirectoryExistsAsync(LocalTempFolderPath, true);
        }

        /// <summary>
        /// Invariant culture keeps numbers and dates independent of the device's locale; a null
        /// value becomes an empty string.
        /// </summary>
        XmlAttribute AddAttribute(XmlNode p_xnData, string p_strName, object p_objValue)
        {
            XmlAttribute l_xaCurrent = p_xnData.OwnerDocument.CreateAttribute(p_strName);
            l_xaCurrent.Value = Convert.ToString(p_objValue, CultureInfo.InvariantCulture);
            p_xnData.Attributes.Append(l_xaCurrent);

            return l_xaCurrent;
        }

        /// <summary>
        /// Gives the name stored in the Type attribute: DBNull for null, Int32 for enums, the inner
        /// type for Nullable&lt;T&gt;, otherwise the declared type. The enum test uses the runtime
        /// value, so a nullable enum that holds a value also gives Int32.
        /// </summary>
        string GetPropertyTypeName(PropertyInfo p_piData, object p_objValue)
        {
            if (p_objValue == null)
            {
                return "DBNull";
            }
            else if (p_objValue.GetType().IsEnum)
            {
                return typeof(int).Name;
            }
            else
            {
                Type l_tNullable = Nullable.GetUnderlyingType(p_piData.PropertyType);

                if (l_tNullable != null)
                {
                    return l_tNullable.Name;
                }

                return p_piData.PropertyType.Name;
            }
        }


        /// <summary>
        /// Enums are unboxed to int so the value matches the Int32 type name, e.g. a member with
        /// value 2 gives "2"; this holds only for enums backed by int, as unboxing another
        /// underlying type throws.
        /// </summary>
        string GetValueString(object p_objValue)
        {
            if (p_objValue == null)
            {
                return string.Empty;
            }

            object l_objCurrent = p_objValue;

            if (l_objCurrent is Enum)
            {
                l_objCurrent = (int)l_objCurrent;
            }

            return Convert.ToString(l_objCurrent, CultureInfo.InvariantCulture);
        }

        async Task UploadFileAsync(string p_strLocalFilePath, string p_strRemoteFilePath, bool p_bOverwrite = false)
        {
            FileInfo l_fiLocal = new FileInfo(p_strLocalFilePath);

            await UploadFileAsync(l_fiLocal, p_strRemoteFilePath, p_bOverwrite);
        }

        /// <summary>
        /// With p_bOverwrite the remote file is deleted first, before the upload runs off the
        /// calling thread.
        /// </summary>
        async Task UploadFileAsync(FileInfo p_fiLocal, string p_strRemoteFilePath, bool p_bOverwrite = false)
        {
            await Task.Run(() =>
            {
                if (p_bOverwrite)
                {
                    if (m_scClient.Exists(p_strRemoteFilePath))
                    {
                        m_scClient.DeleteFile(p_strRemoteFilePath);
                    }
                }

                using (FileStream l_fsSource = p_fiLocal.OpenRead())
                {
                    // The length is read now: SSH.NET may report progress after the upload, when
                    // the file may already be moved away.
                    long l_nLength = l_fsSource.Length;
                    m_scClient.UploadFile(l_fsSource, p_strRemoteFilePath,
                        X => TransferProgressChanged?.Invoke(this, GetProgress(p_fiLocal.Name, X, l_nLength)));
                }
            });
        }

        /// <summary>
        /// Uploads this level's files first, then creates each missing subfolder on the server and
        /// recurses into it. The top remote folder must already exist, which callers ensure.
        /// </summary>
        async Task UploadDirectoryAsync(DirectoryInfo p_diLocal, string  p_strRemoteFolderPath, bool p_bOverwrite = false)
        {
            FileInfo[] l_arfiFile = p_diLocal.GetFiles();
            for(int l_nFileIndex = 0; l_nFileIndex < l_arfiFile.Length; l_nFileIndex++)
            {
                FileInfo l_fiCurrent = l_arfiFile[l_nFileIndex];
                string l_strRemoteFilePath = p_strRemoteFolderPath 
                    + FOLDER_SEPARATOR + l_fiCurrent.Name;

                await UploadFileAsync(l_fiCurrent, l_strRemoteFilePath, p_bOverwrite);
            }

            DirectoryInfo[] l_ardiDirectory = p_diLocal.GetDirectories();
            for(int l_nDirectoryIndex = 0; l_nDirectoryIndex < l_ardiDirectory.Length; l_nDirectoryIndex++)
            {
                DirectoryInfo l_diCurrent = l_ardiDirectory[l_nDirectoryIndex];
                string l_strSubFolderPath = p_strRemoteFolderPath 
                    + FOLDER_SEPARATOR + l_diCurrent.Name;

                // Each subfolder is created before its files are uploaded, because uploading into
                // a missing remote folder fails.
                if (!m_scClient.Exists(l_strSubFolderPath))
                {
                    await Task.Run(()=>
                        {
                            m_scClient.CreateDirectory(l_strSubFolderPath);
                        });
                }

                await UploadDirectoryAsync(l_diCurrent, l_strSubFolderPath);
            }
        }

        async Task UploadDirectoryAsync(string p_strLocalFolderPath, string p_strRemoteFolderPath, bool p_bOverwrite = false)
        {
            DirectoryInfo l_diLocal = new DirectoryInfo(p_strLocalFolderPath);
            
            await UploadDirectoryAsync(l_diLocal, p_strRemoteFolderPath, p_bOverwrite);
        }

        async Task DownloadFileAsync(string p_strRemoteFilePath, string p_strLocalFilePath, bool p_bOverwrite = false)
        {
            SftpFile l_sfRemote = null;

            // Get fetches the remote entry, so the SftpFile carries the FullName and Length used
            // for the transfer and its progress.
            await Task.Run(() => l_sfRemote = m_scClient.Get(p_strRemoteFilePath));

            await DownloadFileAsync(l_sfRemote, p_strLocalFilePath, p_bOverwrite);
        }

        async Task DownloadFileAsync(SftpFile p_sfRemote, string p_strLocalFilePath, bool p_bOverwrite = false)
        {
            // With the flag the old file is deleted before a new one is made; without it
            // File.Create still truncates an existing file.
            if (p_bOverwrite)
            {
                await Task.Run(() =>
                {
                    if (File.Exists(p_strLocalFilePath))
                    {
                        File.Delete(p_strLocalFilePath);
                    }
                });
            }

            // The local file exists before the transfer starts, so a failed download leaves an
            // empty or partial file behind.
            using (FileStream l_fsSource = File.Create(p_strLocalFilePath))
            {
                await Task.Run(() =>
                    m_scClient.DownloadFile(p_sfRemote.FullName, l_fsSource,
                        X => TransferProgressChanged?.Invoke(this, GetProgress(p_sfRemote, X))));
            }
        }
       
        async Task DownloadDirectoryAsync(string p_strRemoteFolderPath, string p_strLocalFolderPath, bool p_bOverwrite = false)
        {
            SftpFile l_sfRemote = null;
            await Task.Run(() => l_sfRemote = m_scClient.Get(p_strRemoteFolderPath));

            await DownloadDirectoryAsync(l_sfRemote, p_strLocalFolderPath, p_bOverwrite);
        }

        async Task DownloadDirectoryAsync(SftpFile p_sfRemote, string p_strLocalFolderPath, bool p_bOverwrite = false)
        {
            // The local folder is created if missing and left as is if it exists.
            await EnsureLocalDirectoryExistsAsync(p_strLocalFolderPath);

            IEnumerable<SftpFile> l_asfFiles = m_scClient.ListDirectory(p_sfRemote.FullName);
            foreach (SftpFile l_sfCurrent in l_asfFiles)
            {
                string l_strLocalFilePath = Path.Combine(p_strLocalFolderPath, l_sfCurrent.Name);

                if (l_sfCurrent.IsDirectory)
                {
                    // SFTP listings include the "." and ".." entries, and recursing into them
                    // would never end.
                    if (l_sfCurrent.Name == "." || l_sfCurrent.Name == "..")
                    {
                        continue;
                    }

                    await DownloadDirectoryAsync(l_sfCurrent, l_strLocalFilePath, p_bOverwrite);
                }
                else
                {
                    await DownloadFileAsync(l_sfCurrent, l_strLocalFilePath, p_bOverwrite);
                }
            }
        }

        /// <summary>
        /// Returns the transferred fraction, e.g. 512 of 2048 bytes gives 0.25; a zero length
        /// returns null instead of a NaN or infinite ratio.
        /// </summary>
        Tuple<string, double?> GetProgress(string p_strFileName, ulong p_ulTransferredBytes, long p_nBytesToTransfer)
        {
            if (p_nBytesToTransfer == 0)
            {
                return null;
            }

            double l_dProgress = (double)p_ulTransferredBytes / p_nBytesToTransfer;

            return new Tuple<string, double?>(p_strFileName, l_dProgress);
        }

        Tuple<string, double?> GetProgress(FileInfo p_fiFile, ulong p_ulTransferredBytes)
        {
            return GetProgress(p_fiFile.Name, p_ulTransferredBytes, p_fiFile.Length);
        }

        Tuple<string, double?> GetProgress(SftpFile p_sfRemote, ulong p_ulTransferredBytes)
        {
            return GetProgress(p_sfRemote.Name, p_ulTransferredBytes, p_sfRemote.Length);
        }


        /// <summary>
        /// With the flag an existing folder is deleted with its contents and recreated empty;
        /// without it an existing folder is left untouched.
        /// </summary>
        async Task EnsureLocalDirectoryExistsAsync(string p_strLocalFolderPath, bool p_bEmptyDirectoryIfExists = false)
        {
            await Task.Run(() =>
            {
                if (Directory.Exists(p_strLocalFolderPath))
                {
                    if (p_bEmptyDirectoryIfExists)
                    {
                        Directory.Delete(p_strLocalFolderPath, true);
                    }
                    else
                    {
                        return;
                    }
                }

                Directory.CreateDirectory(p_strLocalFolderPath);
            });
        }

        /// <summary>
        /// Same pattern on the server: an existing folder is kept unless the flag asks for
        /// DeleteDirectory followed by CreateDirectory.
        /// </summary>
        async Task EnsureRemoteDirectoryExistsAsync(string p_strRemoteFolderPath, bool p_bEmptyDirectoryIfExists = false)
        {
            await Task.Run(() =>
            {
                if (m_scClient.Exists(p_strRemoteFolderPath))
                {
                    if (p_bEmptyDirectoryIfExists)
                    {
                        m_scClient.DeleteDirectory(p_strRemoteFolderPath);
                    }
                    else
                    {
                        return;
                    }
                }

                m_scClient.CreateDirectory(p_strRemoteFolderPath);
            });
        }
    }
}
