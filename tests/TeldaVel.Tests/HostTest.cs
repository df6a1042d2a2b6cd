using System;
using System.Diagnostics;
using System.IO;
using TeldaVel.Host;
using TeldaVel.Services;
using Xunit;

// Xamarin.Forms et l'hôte sont uniques dans le processus : un test à la fois
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeldaVel.Tests
{
    /// <summary>
    /// Base des tests de l'application : un appareil neuf (dossier de données), l'hôte qui démarre
    /// la vraie App, et les gestes de l'utilisateur.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// ID du package de mesures de terre des serveurs locaux
        /// </summary>
        protected const string c_strPackageID = "004711";

        /// <summary>
        /// Dossier de la solution
        /// </summary>
        protected static readonly string RepositoryFolder = FindRepositoryFolder();

        /// <summary>
        /// Dossier des données de l'appareil
        /// </summary>
        protected string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "TeldaVelTest-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Dossier local des packages de l'application
        /// </summary>
        protected string PackagesFolder => Path.Combine(DataFolder, "Packages");

        /// <summary>
        /// Sortie de l'hôte
        /// </summary>
        protected StringWriter Output { get; } = new StringWriter();

        /// <summary>
        /// Hôte démarré
        /// </summary>
        protected AndroidHost Host { get; private set; }

        /// <summary>
        /// Démarre (ou redémarre) l'application et attend la page principale chargée
        /// </summary>
        protected void Start()
        {
            Host?.Stop();
            Host = new AndroidHost(DataFolder, Output);
            Host.Start(() => new App());
            Host.WaitIdle();
        }

        /// <summary>
        /// Réglages de l'application (les siens, lus comme elle les lit)
        /// </summary>
        protected IApplicationSettings Settings => new EssentialsApplicationSettings();

        /// <summary>
        /// Installe dans l'appareil un package fait par le script des serveurs
        /// </summary>
        protected void InstallPackage()
        {
            Run("bash", Path.Combine(RepositoryFolder, "servers", "servers.sh") + " make-package " + PackagesFolder + " " + c_strPackageID);
        }

        /// <summary>
        /// Ouvre l'entrée du menu principal donnée depuis la page principale
        /// </summary>
        protected void OpenMenu(int p_nIndex)
        {
            Host.Tap("MainMenuCommand");
            WaitForPage<TeldaVel.ViewModels.MainMenuPopupPageViewModel>();
            Host.Select("SelectedMenuItem", p_nIndex);
        }

        /// <summary>
        /// Enregistre le compte SFTP des serveurs locaux dans les réglages (après Start)
        /// </summary>
        protected void SetSFTPAccount()
        {
            Settings.SetSFTPUserNameAsync("teldavel").Wait();
            Settings.SetSFTPPasswordAsync("abcd1234").Wait();
        }

        /// <summary>
        /// Exécute une commande et vérifie sa réussite
        /// </summary>
        protected static void Run(string p_strFile, string p_strArguments)
        {
            using (var l_pProcess = Process.Start(new ProcessStartInfo(p_strFile, p_strArguments) { RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var l_strError = l_pProcess.StandardError.ReadToEnd();
                l_pProcess.WaitForExit();
                Assert.True(l_pProcess.ExitCode == 0, l_strError);
            }
        }

        /// <summary>
        /// Attend une condition sur le thread principal
        /// </summary>
        protected void WaitUntil(Func<bool> p_fCondition, string p_strWhat)
        {
            Assert.True(Host.WaitUntil(p_fCondition), p_strWhat + Environment.NewLine + Output + Host.DescribeCurrentPage());
        }

        /// <summary>
        /// Attend que la page affichée soit du type donné et retourne son view model
        /// </summary>
        protected T WaitForPage<T>() where T : class
        {
            WaitUntil(() => Host.CurrentViewModel is T, "page de " + typeof(T).Name);
            Host.WaitIdle();
            return (T)Host.CurrentViewModel;
        }

        private static string FindRepositoryFolder()
        {
            var l_strFolder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(l_strFolder, "TeldaVel.slnx")))
            {
                l_strFolder = Path.GetDirectoryName(l_strFolder);
            }
            return l_strFolder;
        }

        public void Dispose()
        {
            Host?.Stop();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
