/*
 * xUnit tests that start Programme.MainQS through reflection and act on its first open window from
 * a timer. They also check the password helpers and Hote.Repondre without a relay.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sikour;
using Xunit;

public class Tests
{
    static int MainQS(Action<Form> ensuite, params string[] args)
    {
        // A Windows Forms timer ticks only while a message loop runs on this thread, so the
        // callback fires inside the MainQS call.
        var t = new System.Windows.Forms.Timer { Interval = 300, Enabled = true };
        t.Tick += (s, e) => { if (Application.OpenForms.Count > 0) { t.Stop(); ensuite(Application.OpenForms[0]); } };
        return (int)typeof(Programme).GetMethod("MainQS", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
    }

    [Fact]
    public void UneSeuleInstanceEtNouveauMotDePasse()
    {
        var b = new Barrier(2);
        // The barrier ensures the other thread holds the named mutex before the first run, and
        // that thread releases it one second after the second barrier.
        new Thread(() => { var m = new Mutex(true, "Global\\Sikour-QS"); b.SignalAndWait(); b.SignalAndWait(); Thread.Sleep(1000); m.ReleaseMutex(); }).Start();
        b.SignalAndWait();
        string titre = null, avant = null, apres = null;
        Assert.Equal(1, MainQS(f => { titre = f.Text; f.Close(); }));
        Assert.Equal("Sikour QS est déjà ouvert", titre);
        b.SignalAndWait();
        Assert.Equal(0, MainQS(f => { avant = f.Controls[0].Text; ((Button)f.Controls[1]).PerformClick(); apres = f.Controls[0].Text; f.Close(); }, "--eleve", "--mdp=abcd1234", "--serveur=ws://127.0.0.1:1/ws"));
        Assert.Matches(@"ID de ce PC :\n\d{9}\n\nMot de passe :\nabcd1234\n", avant);
        Assert.Matches(@"passe :\n[a-z2-9]{8}\n", apres);
    }

    [Fact]
    public void MotsDePasse()
    {
        Assert.True(Hote.Egal("mdp1", "mdp1"));
        Assert.False(Hote.Egal("mdp1", "mdp2"));
        Assert.False(Hote.Egal("mdp1", "mdp"));
        Assert.False(Hote.Egal(null, "mdp1"));
        Assert.Equal(8, Hote.NouveauMdp().Length);
        // Eight characters drawn from 32 give 2^40 passwords, so two draws almost never match.
        Assert.NotEqual(Hote.NouveauMdp(), Hote.NouveauMdp());
    }

    [Fact]
    public void AppelDuRelais()
    {
        // The empty URL is never used, because Relier only runs when the window loads. With
        // AccordRequis false, the dialog is skipped.
        var hote = new Hote("", new OptionsHote { VerifierMdp = e => Hote.Egal(e, "mdp1"), AccordRequis = () => false, Utilisateur = () => "marie" });
        Assert.Equal("refus", hote.Repondre("mdp2"));
        Assert.Equal("accord marie", hote.Repondre("mdp1"));
    }
}
