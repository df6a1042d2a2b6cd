/*
 * Persists app settings through Xamarin.Essentials: plain values go to Preferences under keys
 * equal to their property names, while SFTP credentials go to SecureStorage, or to Preferences
 * when running on a non-physical iOS device. Nullable Guid and int settings are stored as strings
 * through paired converters, so an absent or unparseable entry reads back as null. Reading
 * DeviceID or GetSyncOperationIndex can write to Preferences, so those getters change stored
 * state.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeldaVel.Services
{
    public class EssentialsApplicationSettings : IApplicationSettings
    {
        private const string m_strSFTPUserNameKeyName = "cgkpoevwoansvhm";
        private const string m_strSFTPPasswordKeyName = "kbgvvneaeveqsma";

        public bool LastLaunchSucceed
        {
            // The default of true makes a first launch, with nothing stored yet, read as
            // succeeded.
            get { return Preferences.Get(nameof(LastLaunchSucceed), defaultValue: true); }
            set { Preferences.Set(nameof(LastLaunchSucceed), value); }
        }
        
        public string LocalApplicationFolderPath
        {
            get
            {
                //For now we use different approaches on Android and iOS
                //Android requires this way to have access to "My Files/Data Explorer"
                //iOS will not properly share the file with Windows
                Environment.SpecialFolder sf = Environment.SpecialFolder.LocalApplicationData;
                if (Device.RuntimePlatform == Device.Android)
                {
                    sf = Environment.SpecialFolder.UserProfile;
                }
                return Environment.GetFolderPath(sf);
            }
        }

        public string LastSelectedPackageFolderPath
        {
            get { return Preferences.Get(nameof(LastSelectedPackageFolderPath), defaultValue: (string)null); }
            set { Preferences.Set(nameof(LastSelectedPackageFolderPath), value); }
        }

        public Guid? LastSelectedPoleID
        {
            get { return StringToGuid(Preferences.Get(nameof(LastSelectedPoleID), defaultValue: (string)null)); }
            set { Preferences.Set(nameof(LastSelectedPoleID), GuidToString(value)); }
        }
        public Guid DeviceID
        {
            get
            {
                // An absent or unparseable stored value yields null here, so a new Guid is
                // generated and persisted, and later reads return that same Guid.
                Guid? gDeviceID = StringToGuid(Preferences.Get(nameof(DeviceID), defaultValue: (string)null));
                if (!gDeviceID.HasValue)
                {
                    gDeviceID = Guid.NewGuid();
                    Preferences.Set(nameof(DeviceID), GuidToString(gDeviceID));
                }
                return gDeviceID.Value;
            }
        }

        public int? LastSelectedInspectorID
        {
            get { return StringToInt(Preferences.Get(nameof(LastSelectedInspectorID), defaultValue: (string)null)); }
            set { Preferences.Set(nameof(LastSelectedInspectorID), IntToString(value)); }
        }

        public async Task<string> GetSFTPUserNameAsync()
        {
            return await GetSecure(m_strSFTPUserNameKeyName);
        }

        public async Task SetSFTPUserNameAsync(string p_strValue)
        {
            await SetSecure(m_strSFTPUserNameKeyName, p_strValue);
        }

        public async Task<bool> GetIsSFTPUserNameValidAsync()
        {
            // When no user name has been stored, GetSecure returns null and the check below
            // reports false.
            string strUserName = await GetSFTPUserNameAsync();
            return GetIsUsernameValid(strUserName);
        }

        public bool GetIsUsernameValid(string p_strValue)
        {
            // This guard runs first because Regex.Match throws on a null input.
            if (string.IsNullOrWhiteSpace(p_strValue))
            {
                return false;
            }

            // Accepts only 3 to 50 ASCII letters or digits: "abc1" passes, while "ab" (too short)
            // and "ab_c" (underscore) fail.
            Regex rxUserName = new Regex(@"^[0-9A-Za-z]{3,50}$");
            return rxUserName.Match(p_strValue).Success;
        }

        public async Task<string> GetSFTPPasswordAsync()
        {
            return await GetSecure(m_strSFTPPasswordKeyName);
        }

        public async Task SetSFTPPasswordAsync(string p_strValue)
        {
            await SetSecure(m_strSFTPPasswordKeyName, p_strValue);
        }

        /// <summary>
        /// Returns the stored index and persists the next one: the first call returns 1 and stores
        /// 2, and the following call returns 2 and stores 3.
        /// </summary>
        public int GetSyncOperationIndex()
        {
            int nIndex = Preferences.Get("SyncOperationIndex", defaultValue: 1);
            Preferences.Set("SyncOperationIndex", nIndex + 1);

            return nIndex;
        }

        private Guid? StringToGuid(string p_strValue)
        {
            if (string.IsNullOrEmpty(p_strValue))
            {
                return null;
            }

            // Non-empty but malformed text also comes back as null instead of throwing, so a
            // corrupted entry behaves like a missing one.
            if (Guid.TryParse(p_strValue, out Guid g))
            {
                return g;
            }

            return null;
        }

        private string GuidToString(Guid? p_gValue)
        {
            if (!p_gValue.HasValue)
            {
                return null;
            }

            // Writing with the invariant culture gives text that StringToGuid can parse back, so
            // values round-trip.
            return Convert.ToString(p_gValue.Value, CultureInfo.InvariantCulture);
        }

        private async Task SetSecure(string p_strKey, string p_strValue)
        {
            // SetSecure and GetSecure use the same platform test, so a value is read back from the
            // same store it was written to.
            if (Device.RuntimePlatform == Device.iOS
                && DeviceInfo.DeviceType != DeviceType.Physical)
            {
                //iOS Simulator throws a exception when accessing SecureStorage. 
                Preferences.Set(p_strKey, p_strValue);
            }
            else
            {
                await SecureStorage.SetAsync(p_strKey, p_strValue);
            }
        }

        private async Task<string> GetSecure(string p_strKey)
        {
            if (Device.RuntimePlatform == Device.iOS 
                && DeviceInfo.DeviceType != DeviceType.Physical)
            {
                //iOS Simulator throws a exception when accessing SecureStorage. 
                return Preferences.Get(p_strKey, defaultValue: (string)null);
            }
            else
            {
                return await SecureStorage.GetAsync(p_strKey);
            }
        }

        private int? StringToInt(string p_strValue)
        {
            if (string.IsNullOrEmpty(p_strValue))
            {
                return null;
            }

            // Text outside the int range, such as "99999999999", fails TryParse and reads as null.
            if (int.TryParse(p_strValue, out int nValue))
            {
                return nValue;
            }

            return null;
        }

        private string IntToString(int? p_nValue)
        {
            if (!p_nValue.HasValue)
            {
                return null;
            }

            // The invariant culture keeps the stored text free of culture-specific formatting, so
            // StringToInt can read it back.
            return Convert.ToString(p_nValue.Value, CultureInfo.InvariantCulture);
        }
    }
}
