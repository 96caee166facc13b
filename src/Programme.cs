/*
 * Main routes UI-thread, domain and exit events to Hote.Urgence, loads the theme, then hands off
 * to MainQS. MainQS allows one instance per machine through a named mutex, then resolves the
 * server address and password. It builds an OptionsHote whose delegates share the local password
 * and runs the host window until it closes, returning 1 if blocked and 0 otherwise.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Sikour
{
    static class Programme
    {
        [STAThread]
        static int Main(string[] args)
        {
            Natif.ActiverDpi();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // CatchException sends UI-thread exceptions to ThreadException instead of ending the
            // process, and it must be set before any window exists.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => Hote.Urgence();
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Hote.Urgence();
            Application.ApplicationExit += (_, __) => Hote.Urgence();
            Theme.Charger();
            return MainQS(args);
        }

        private static int MainQS(string[] args)
        {
            // Une seule Sikour QS par PC.
            // En « élève » (?eleve), on attend que l’éventuelle ancienne fenêtre se ferme : un lien
            // relancé juste après un arrêt du serveur doit ramener les élèves (un peu d’attente, pas un refus).
            bool acquis;
            bool eleve = Array.IndexOf(args, "--eleve") >= 0;
            // acquis is true only when this call created the mutex and thus owns it.
            using (var mut = new System.Threading.Mutex(true, "Global\\Sikour-QS", out acquis))
            {
                if (!acquis && eleve)
                {
                    // Student launches wait up to 15 seconds for the older instance to release. An
                    // abandoned mutex passes ownership to this thread, so start-up continues.
                    try { acquis = mut.WaitOne(15000); }
                    catch (System.Threading.AbandonedMutexException) { acquis = true; }
                }
                if (!acquis)
                {
                    FenetreDialogue.Demander(null, "Sikour QS est déjà ouvert",
                        "La fenêtre Sikour QS est déjà affichée sur ce poste (regardez dans la barre des tâches).",
                        "OK", null, "ecran", Theme.Bleu);
                    return 1;
                }
                string url = "wss://relais.example/ws";
                string mdpFixe = null;
                foreach (var a in args)
                {
                    if (a.StartsWith("--serveur=")) url = a.Substring(10);
                    // Only an 8-character value is kept, e.g. "--mdp=abcd1234" gives "abcd1234";
                    // other lengths fall back to a generated password.
                    if (a.StartsWith("--mdp=") && a.Length == 14) mdpFixe = a.Substring(6);
                }
                // Serveur alternatif via sikour.ini à côté de l’exe.
                try
                {
                    string ini = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sikour.ini");
                    // Read after the arguments, so a serveur= line overrides --serveur=, and any
                    // file error keeps the earlier address.
                    if (File.Exists(ini))
                        foreach (var ligne in File.ReadAllLines(ini))
                            if (ligne.Trim().StartsWith("serveur=")) url = ligne.Trim().Substring(8).Trim();
                }
                catch { }
                string mdp = mdpFixe ?? Hote.NouveauMdp();
                var opt = new OptionsHote
                {
                    Mode = "qs", Id = Hote.CalculerIdQS(),
                    Fenetre = true,
                    Utilisateur = () => Environment.UserName,     // ne demande rien : on est déjà dans une session
                    AccordRequis = () => true,
                    VerifierMdp = essai => Hote.Egal(essai, mdp),
                    MotDePasseActuel = () => mdp
                };
                var hote = new Hote(url, opt);
                hote.Principale.MotDePasse = mdp;
                // Assigning the captured mdp lets VerifierMdp and MotDePasseActuel see the new
                // password at once.
                Action regen = () => { mdp = Hote.NouveauMdp(); hote.Principale.MotDePasse = mdp; hote.Principale.Maj(); };
                hote.Principale.NouveauMotDePasse += regen;
                opt.RegenererMotDePasse = regen;
                // Blocks until the main window closes, and the mutex stays held until the using
                // block ends.
                Application.Run(hote.Principale);
                return 0;
            }
        }
    }

    internal class OptionsHote
    {
        public string Mode = "qs";
        public string Id, Nom;
        public bool Fenetre = true;
        public Func<string, bool> VerifierMdp;
        public Func<bool> AccordRequis;
        public Func<string> Utilisateur;
        public Func<string> MotDePasseActuel;
        public Action RegenererMotDePasse;
    }
}
