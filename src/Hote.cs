/*
 * Connects this PC to a relay over a WebSocket, announces it as a host, and answers each "appel"
 * request with "refus" or with "accord" plus a user name. The socket lives in the static lien,
 * which Relier, Envoyer and Urgence share, and the connection starts only when the main window
 * loads. Progress goes to the window's Etat, and the window closes when the relay closes the link
 * or it fails.
 */
using System;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Sikour
{
    static class Natif
    {
        [DllImport("user32.dll")] static extern bool SetProcessDPIAware();
        public static void ActiverDpi() { try { SetProcessDPIAware(); } catch { } }
    }

    class Hote
    {
        static ClientWebSocket lien;
        OptionsHote opt;
        public FenetrePrincipale Principale;

        public Hote(string url, OptionsHote opt)
        {
            this.opt = opt;
            Principale = new FenetrePrincipale(opt.Id);
            // Au chargement : les await reviennent sur le fil de la fenêtre.
            Principale.Load += (s, e) => Relier(url);
        }

        async void Relier(string url)
        {
            // Because lien is set before connecting, Urgence can also abort an attempt that is
            // still in progress.
            var ws = lien = new ClientWebSocket();
            try
            {
                await ws.ConnectAsync(new Uri(url), default);
                await Envoyer($"hote {opt.Mode} {opt.Id}");
            }
            catch (Exception ex) { Principale.Etat = "Serveur injoignable : " + ex.Message; return; }
            Principale.Etat = "Prêt : ce PC peut être aidé.";
            var t = new byte[4096];
            try
            {
                // Each receive is decoded as one message of up to 4096 bytes.
                for (WebSocketReceiveResult r; (r = await ws.ReceiveAsync(new ArraySegment<byte>(t), default)).MessageType != WebSocketMessageType.Close;)
                {
                    var m = Encoding.UTF8.GetString(t, 0, r.Count);
                    if (m.StartsWith("appel ")) await Envoyer(Repondre(m.Substring(6)));
                }
            }
            catch { }
            Principale.Close();
        }

        static Task Envoyer(string m) => lien.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(m)), WebSocketMessageType.Text, true, default);

        /// <summary>
        /// The &amp;&amp; binds tighter than the ||, so the answer is a refusal if the password
        /// fails, or if consent is required and the dialog is declined. The dialog only appears
        /// after a good password.
        /// </summary>
        internal string Repondre(string mdp) => !opt.VerifierMdp(mdp) || opt.AccordRequis() && !FenetreDialogue.Demander(Principale, "Demande d’aide",
            "Quelqu’un demande à prendre la main sur ce PC.", "Accepter", "Refuser", "ecran", Theme.Bleu) ? "refus" : "accord " + opt.Utilisateur();

        public static void Urgence() => lien?.Abort();

        public static string NouveauMdp()
        {
            var o = new byte[8];
            using (var g = RandomNumberGenerator.Create()) g.GetBytes(o);
            // The alphabet has 32 characters and 256 is 8 × 32, so b % 32 picks each character
            // equally often.
            return new string(Array.ConvertAll(o, b => "abcdefghijkmnpqrstuvwxyz23456789"[b % 32]));
        }

        public static string CalculerIdQS()
        {
            // Takes the first four hash bytes as a number and maps it into 100000000–999999999, so
            // the ID always has nine digits. For example, 900000005 gives 100000005.
            using (var h = SHA256.Create())
                return (BitConverter.ToUInt32(h.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)), 0) % 900000000 + 100000000).ToString();
        }

        // Sans s’arrêter à la première différence.
        public static bool Egal(string a, string b)
        {
            if (a == null || b == null) return false;
            // Unequal lengths leave d nonzero: "mdp1" against "mdp" gives 4 ^ 3 = 7.
            int d = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++) d |= a[i] ^ b[i];
            return d == 0;
        }
    }
}
