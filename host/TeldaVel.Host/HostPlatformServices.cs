// Programme hôte de TeldaVel : tient la place de la tête Android et de sa plateforme (voir README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeldaVel.Host
{
    /// <summary>
    /// Services de plateforme de Xamarin.Forms tels que la tête Android les fournit : thread
    /// principal, minuteries, tailles nommées, plateforme "Android".
    /// </summary>
    public class HostPlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        /// <summary>
        /// Thread principal de l'hôte
        /// </summary>
        private readonly MainThreadContext m_mtcMain;

        /// <summary>
        /// Minuteries en cours
        /// </summary>
        private readonly HashSet<Timer> m_hstmTimers = new HashSet<Timer>();

        /// <summary>
        /// Constructeur principal
        /// </summary>
        /// <param name="p_mtcMain">Thread principal</param>
        public HostPlatformServices(MainThreadContext p_mtcMain)
        {
            m_mtcMain = p_mtcMain;
        }

        /// <summary>
        /// Constructeur pour le DependencyService (ressources système)
        /// </summary>
        public HostPlatformServices()
        {
        }

        #region IPlatformServices

        public bool IsInvokeRequired => Thread.CurrentThread != m_mtcMain.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            m_mtcMain.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(m_mtcMain);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var l_md5Hash = MD5.Create())
            {
                return BitConverter.ToString(l_md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty);
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Tailles en sp d'Android
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(null);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("[open] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer l_tmTimer = null;
            l_tmTimer = new Timer(_ => m_mtcMain.Post(__ =>
            {
                // La minuterie continue tant que la fonction retourne vrai
                if (!callback() && m_hstmTimers.Remove(l_tmTimer))
                {
                    l_tmTimer.Dispose();
                }
            }, null), null, interval, interval);
            // Une minuterie sans référence serait libérée avant d'avoir sonné
            m_hstmTimers.Add(l_tmTimer);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(40, heightConstraint)));
        }

        #endregion

        #region ISystemResourcesProvider

        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }

        #endregion

        /// <summary>
        /// Horloge des animations, cadencée sur le thread principal
        /// </summary>
        private class HostTicker : Ticker
        {
            private readonly MainThreadContext m_mtcMain;
            private Timer m_tmTimer;

            public HostTicker(MainThreadContext p_mtcMain)
            {
                m_mtcMain = p_mtcMain;
            }

            protected override void EnableTimer()
            {
                m_tmTimer = new Timer(_ => m_mtcMain.Post(__ => SendSignals(), null), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                m_tmTimer?.Dispose();
                m_tmTimer = null;
            }
        }
    }
}
