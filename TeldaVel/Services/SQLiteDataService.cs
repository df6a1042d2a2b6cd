/*
 * Keeps one SQLite database open per package, stored as Data.sqlite inside the package folder.
 * Switching packages closes the old connection, creates any missing tables, reads the schema
 * version, then loads lookup lists, inspectors and the full Network, Tension, Post, Start, Pole
 * and GroundMeasurement tree into CurrentPackage. Inserts and updates mark items with a
 * PendingOperation. WritePendingOperationsAsync hands the marked poles and ground measurements to
 * a cloud exchange and clears the mark. Deletions are logged as DeleteOperations rows, and
 * Suspend/Resume close and reopen the connection to the current package's file.
 */
using TeldaVel.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeldaVel.Services
{
    public class SQLiteDataService : IDataService
    {
        /// <summary>
        /// Each row records the table name and ID of an item removed by DeleteItemAsync.
        /// </summary>
        [Table("DeleteOperations")]
        class DeleteOperation
        {
            [PrimaryKey, AutoIncrement]
            public int ID { get; set; }
            [NotNull]
            public string TableName { get; set; }
            [NotNull]
            public Guid ItemID { get; set; }
        }
        const string DatabaseFileName = "Data.sqlite";
        SQLiteAsyncConnection m_sacConnection;
        /// <summary>
        /// Read from the Settings table's Version column when that table exists, otherwise 0.
        /// LoadIDNamesAsync uses it to decide which lookup lists it can query.
        /// </summary>
        int m_nDatabaseVersion;
        List<Inspector> m_ariInspectors;
        public Package CurrentPackage { get; private set; }
        public IReadOnlyList<Inspector> Inspectors { get { return m_ariInspectors; } }
        public async Task SetCurrentPackageAsync(PackageDescription p_pdDescription)
        {
            // When both the current package and the argument are null, both sides are null and
            // compare equal, so the method returns early. The same package ID also returns without
            // reloading.
            if (CurrentPackage?.Description.ID == p_pdDescription?.ID)
                return;
            // The old connection is closed and the inspectors are cleared before anything else, so
            // no data from the previous package stays reachable.
            if (m_sacConnection != null)
            {
                await m_sacConnection.CloseAsync();
                m_sacConnection = null;
            }
            m_ariInspectors = null;
            if (p_pdDescription == null)
            {
                CurrentPackage = null;
                return;
            }
            string l_strDatabaseFilePath = GetDataFilePath(p_pdDescription);
            m_sacConnection = new SQLiteAsyncConnection(l_strDatabaseFilePath);
            // Only these four tables are created here if missing. The Network, Tension, Post and
            // Start tables read later are not created by this code.
            await m_sacConnection.CreateTableAsync<Pole>();
            await m_sacConnection.CreateTableAsync<GroundMeasurement>();
            await m_sacConnection.CreateTableAsync<Inspector>();
            await m_sacConnection.CreateTableAsync<DeleteOperation>();

            // A database without a Settings table is treated as version 0.
            if ((await m_sacConnection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Settings';")) > 0)
            {
                m_nDatabaseVersion = await m_sacConnection.ExecuteScalarAsync<int>("SELECT Version FROM Settings");
            }
            else
                m_nDatabaseVersion = 0;
            
            // This must be set before the loads, because LoadIDNamesAsync returns at once while
            // CurrentPackage is null.
            CurrentPackage = new Package(p_pdDescription);
            
            await LoadIDNamesAsync();
            await LoadPackageDataAsync();
        }
        public async Task LoadIDNamesAsync()
        {
            if (CurrentPackage == null)
                return;
            // Each IDName.Lists value is used as a table name in SELECT *. At version 0,
            // InspectionKinds and GroundMeasurementTypes are skipped, so after ClearLists those
            // two lists stay empty.
            IDName.ClearLists();
            foreach (IDName.Lists l_eCurrent in Enum.GetValues(typeof(IDName.Lists)))
                if (m_nDatabaseVersion >= 1 || (l_eCurrent != IDName.Lists.InspectionKinds && l_eCurrent != IDName.Lists.GroundMeasurementTypes))
                    IDName.AddItemsList(await m_sacConnection.QueryAsync<IDName>($"SELECT * FROM {l_eCurrent}"), l_eCurrent);

            m_ariInspectors = await m_sacConnection.Table<Inspector>().ToListAsync();
        }
        public async Task DeletePackage(PackageDescription p_pdDescription)
        {
            // Unloading the package first closes its connection before its folder is deleted
            // recursively.
            if (CurrentPackage != null && CurrentPackage.Description.ID == p_pdDescription.ID)
                await SetCurrentPackageAsync(null);
            Directory.Delete(p_pdDescription.PackageFolderPath, true);
        }
        /// <summary>
        /// These queries use m_sacConnection directly, so they need a current package with an open
        /// connection.
        /// </summary>
        public async Task<IReadOnlyList<Network>> GetNetworksAsync()
        {
            return await m_sacConnection.Table<Network>().ToListAsync();
        }
        public async Task<IReadOnlyList<Tension>> GetTensionsAsync(Guid p_gNetworkID)
        {
            return await m_sacConnection.Table<Tension>().Where(X => X.NetworkID == p_gNetworkID).ToListAsync();
        }
        public async Task<IReadOnlyList<Post>> GetPostsAsync(Guid p_gTensionID)
        {
            return await m_sacConnection.Table<Post>().Where(X => X.TensionID == p_gTensionID).ToListAsync();
        }
        public async Task<IReadOnlyList<Start>> GetStartsAsync(Guid p_gPostID)
        {
            return await m_sacConnection.Table<Start>().Where(X => X.PostID == p_gPostID).ToListAsync();
        }
        public async Task<IReadOnlyList<Pole>> GetPolesAsync(Guid p_gStartID)
        {
            return await m_sacConnection.Table<Pole>().Where(X => X.StartID == p_gStartID).ToListAsync();
        }
        public async Task<IReadOnlyList<GroundMeasurement>> GetGroundMeasurementsAsync(Guid p_gPoleID)
        {
            return await m_sacConnection.Table<GroundMeasurement>().Where(X => X.PoleID == p_gPoleID).ToListAsync();
        }
        public async Task<bool> InsertUpdateItemAsync<T>(T p_tItem) where T : BaseGuid
        {
            // An ID equal to the empty Guid marks a new item: it gets a fresh Guid and is
            // inserted. Any other ID is updated.
            if (p_tItem.ID == default)
            {
                p_tItem.ID = Guid.NewGuid();
                return await AddItemAsync(p_tItem, false);
            }
            else
                return await UpdateItemAsync(p_tItem);
        }
        /// <summary>
        /// InsertAsync returns the number of rows inserted, so success means exactly 1. Passing
        /// true keeps whatever PendingOperation the item already carries.
        /// </summary>
        public async Task<bool> AddItemAsync<T>(T p_tItem, bool p_bAvoidUpdatePendingOperation) where T : BaseGuid
        {
            if (!p_bAvoidUpdatePendingOperation)
                p_tItem.PendingOperation = DataOperations.Insert;
            return await m_sacConnection.InsertAsync(p_tItem) == 1;
        }
        async Task<bool> UpdateItemAsync<T>(T p_tItem, bool p_bAvoidUpdatePendingOperation = false) where T : BaseGuid
        {
            // An existing mark is kept, so an item inserted but not yet written out stays Insert
            // instead of becoming Update.
            if (!p_bAvoidUpdatePendingOperation)
                if (!p_tItem.PendingOperation.HasValue)
                    p_tItem.PendingOperation = DataOperations.Update;
            int l_nAffectedRowsCount = 0;
            try
            {
                // Any exception from UpdateAsync leaves the count at 0, so the method returns
                // false.
                l_nAffectedRowsCount = await m_sacConnection.UpdateAsync(p_tItem);
            }
            catch (Exception)
            {
            }
            return l_nAffectedRowsCount == 1;
        }
        public async Task WritePendingOperationsAsync(ICloudDataExchange p_cdeCloudDataExchange)
        {
            if (CurrentPackage == null)
                return;
            // Only the in-memory tree is walked, and each pole is written before its ground
            // measurements.
            foreach (Pole l_pCurrent in CurrentPackage.Poles)
            {
                await WritePendingOperation(p_cdeCloudDataExchange, l_pCurrent);
                foreach (GroundMeasurement l_gmCurrent in l_pCurrent.GroundMeasurements)
                    await WritePendingOperation(p_cdeCloudDataExchange, l_gmCurrent);
            }
        }
        async Task WritePendingOperation<T>(ICloudDataExchange p_cdeCloudDataExchange, T p_bgData) where T : BaseGuid
        {
            if (!p_bgData.PendingOperation.HasValue)
                return;
            p_cdeCloudDataExchange.WriteXMLPendingOperation(p_bgData);
            // The mark is cleared and saved with the avoid flag set to true, so UpdateItemAsync
            // does not set it back to Update.
            p_bgData.PendingOperation = null;
            await UpdateItemAsync(p_bgData, true);
        }
        async Task LoadPackageDataAsync()
        {
            // Each table is read once in full. Every Assign call then gets the complete list of
            // child rows, and links go from the package's networks down to the ground
            // measurements.
            List<Pole> l_arpPoles = await m_sacConnection.Table<Pole>().ToListAsync();
            List<GroundMeasurement> l_argmGroundMeasurements = await m_sacConnection.Table<GroundMeasurement>().ToListAsync();
            List<Start> l_arsStarts = await m_sacConnection.Table<Start>().ToListAsync();
            List<Post> l_arpPosts = await m_sacConnection.Table<Post>().ToListAsync();
            List<Tension> l_artTensions = await m_sacConnection.Table<Tension>().ToListAsync();
            List<Network> l_arnNetworks = await m_sacConnection.Table<Network>().ToListAsync();
            CurrentPackage.AssignNetworks(l_arnNetworks);
            CurrentPackage.Networks.ForEach(X => X.AssignTensions(l_artTensions));
            l_artTensions.ForEach(X => X.AssignPosts(l_arpPosts));
            l_arpPosts.ForEach(X => X.AssignStarts(l_arsStarts));
            l_arsStarts.ForEach(X => X.AssignPoles(l_arpPoles));
            l_arpPoles.ForEach(X => X.AssignGroundMeasurements(l_argmGroundMeasurements));
        }
        public async Task<string> BackupDatabaseAsync(string p_strBackupFolderPath)
        {
            if (CurrentPackage == null)
                return null;
            // The package ID is padded to six digits. For example, ID 42 gives 000042.sqlite in
            // the backup folder.
            string l_strFileName = $"{CurrentPackage.Description.ID:000000}.sqlite";
            string l_strResult = Path.Combine(p_strBackupFolderPath, l_strFileName);
            await m_sacConnection.BackupAsync(l_strResult, "main");
            return l_strResult;

        }
        public async Task<bool> DeleteItemAsync<T>(T p_tItem) where T : BaseGuid
        {
            int l_nAffectedRowsCount = await m_sacConnection.DeleteAsync(p_tItem);
            bool l_bSucceed = l_nAffectedRowsCount == 1;
            // A DeleteOperation row is written only when exactly one row was deleted. It keeps the
            // item's table name and ID after the row itself is gone.
            if (l_bSucceed)
            {
                DeleteOperation l_doItem = new DeleteOperation() { ItemID = p_tItem.ID, TableName = p_tItem.TableName };
                await m_sacConnection.InsertAsync(l_doItem);
            }
            return l_bSucceed;
        }
        /// <summary>
        /// CurrentPackage is kept, so ResumeConnection can reopen the same file later.
        /// </summary>
        public async Task SuspendConnectionAsync()
        {
            if (m_sacConnection == null)
                return;
            if (CurrentPackage == null)
                return;
            await m_sacConnection.CloseAsync();
            m_sacConnection = null;
        }
        public void ResumeConnection()
        {
            if (CurrentPackage == null)
                return;
            string l_strDatabaseFilePath = GetDataFilePath(CurrentPackage.Description);
            // Only the connection is reopened. Tables are not recreated and data is not reloaded,
            // so the in-memory package is used as it stands.
            m_sacConnection = new SQLiteAsyncConnection(l_strDatabaseFilePath);
        }
        string GetDataFilePath(PackageDescription p_pdDescription)
        {
            // A null description gives a null path.
            if (p_pdDescription == null)
                return null;
            return System.IO.Path.Combine(p_pdDescription.PackageFolderPath, DatabaseFileName);
        }
    }
}
