// Programme hôte de TeldaVel : tient la place de la tête Android et de sa plateforme (voir README).
using System;
using System.IO;

namespace TeldaVel.Host
{
    /// <summary>
    /// Point d'entrée : démarre TeldaVel comme la tête Android, montre la page affichée, et lit
    /// les gestes de l'utilisateur sur l'entrée standard jusqu'à sa fin.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Démarre l'application
        /// </summary>
        /// <param name="p_arstrArgs">Dossier des données de l'appareil (optionnel)</param>
        public static void Main(string[] p_arstrArgs)
        {
            var l_strDataFolder = p_arstrArgs.Length > 0
                ? p_arstrArgs[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TeldaVel");

            var l_ahHost = new AndroidHost(l_strDataFolder, Console.Out);
            Console.WriteLine("Appareil : " + l_ahHost.DataFolder + " (appareil photo : " + l_ahHost.CameraFolder + ")");
            l_ahHost.Start(() => new TeldaVel.App());
            l_ahHost.WaitIdle(500);
            l_ahHost.PrintCurrentPage();

            string l_strLine;
            while ((l_strLine = Console.ReadLine()) != null)
            {
                try
                {
                    // Une alerte attend sa réponse ?
                    if (l_ahHost.HasPendingAlert)
                    {
                        l_ahHost.AnswerAlert(l_strLine);
                    }
                    else
                    {
                        l_ahHost.Execute(l_strLine);
                    }
                }
                catch (Exception p_exError)
                {
                    Console.WriteLine("[erreur] " + (p_exError.InnerException ?? p_exError).Message);
                }

                l_ahHost.WaitIdle(500);
                if (!l_ahHost.HasPendingAlert)
                {
                    l_ahHost.PrintCurrentPage();
                }
            }
        }
    }
}
