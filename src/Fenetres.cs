/*
 * Builds a modal yes/no dialog and the main window, which shows this PC's ID, the current password
 * and a status line. Both take their font from Theme, so Theme.Charger must run before either is
 * built. The main window's button only raises NouveauMotDePasse, and its text changes only when
 * MotDePasse is set and Maj or Etat is then called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sikour
{
    static class Theme
    {
        public static Color Bleu = Color.RoyalBlue;
        public static Font Police;
        public static void Charger() => Police = new Font("Segoe UI", 10f);
    }

    class FenetreDialogue : Form
    {
        public static bool Demander(IWin32Window owner, string titre, string message, string oui, string non, string icone, Color couleur)
        {
            var f = new FenetreDialogue { Text = titre, Font = Theme.Police, ClientSize = new Size(440, 200), StartPosition = FormStartPosition.CenterScreen };
            // « icone » n’a pas de dessin : une image vide tient sa place.
            var bande = new Label { Text = titre, Dock = DockStyle.Top, Height = 56, BackColor = couleur, ForeColor = Color.White, Image = new Bitmap(48, 48), ImageAlign = ContentAlignment.MiddleLeft, TextAlign = ContentAlignment.MiddleCenter };
            var boutons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, FlowDirection = FlowDirection.RightToLeft };
            // In a right-to-left flow, non is added first and lands rightmost. A null label leaves
            // that button out.
            foreach (var t in new[] { non, oui })
                if (t != null) boutons.Controls.Add(new Button { Text = t, AutoSize = true, DialogResult = t == oui ? DialogResult.Yes : DialogResult.No });
            // Controls added last are docked first, so the band and the buttons claim their edges
            // and the Fill label gets the space that remains.
            f.Controls.AddRange(new Control[] { new Label { Text = message, Dock = DockStyle.Fill, Padding = new Padding(9) }, boutons, bande });
            // Any way of closing other than the oui button returns false.
            using (f) return f.ShowDialog(owner) == DialogResult.Yes;
        }
    }

    class FenetrePrincipale : Form
    {
        public string MotDePasse;
        public event Action NouveauMotDePasse;
        Label texte = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        Button bouton = new Button { Text = "Nouveau mot de passe", Dock = DockStyle.Bottom, Height = 40 };
        string id, etat = "Connexion au serveur…";

        public FenetrePrincipale(string id)
        {
            this.id = id;
            Text = "Sikour QS";
            Font = Theme.Police;
            bouton.Click += (s, e) => NouveauMotDePasse?.Invoke();
            // The tests find texte at Controls[0] and bouton at Controls[1].
            Controls.AddRange(new Control[] { texte, bouton });
            Load += (s, e) => Maj();
        }

        public string Etat { set { etat = value; Maj(); } }

        public void Maj() => texte.Text = $"ID de ce PC :\n{id}\n\nMot de passe :\n{MotDePasse}\n\n{etat}";
    }
}
