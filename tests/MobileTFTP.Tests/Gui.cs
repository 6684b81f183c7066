using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileTFTP.Tests
{
    /// <summary>Aiuti per guidare le finestre del programma sotto Xvfb</summary>
    static class Gui
    {
        static Exception errore;

        static Gui()
        {
            // il registro di Mono in una cartella temporanea
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
                Path.Combine(Path.GetTempPath(), "tftp-registro-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Una nuova finestra principale, senza settaggi salvati se nuovo è vero</summary>
        public static FormMobileTFTP Principale(bool nuovo = true)
        {
            if (nuovo)
                Registry.LocalMachine.DeleteSubKeyTree("Software\\MobileTFTP", false);
            FormMobileTFTP f = new FormMobileTFTP();
            f.Show();
            return f;
        }

        public static object Salvato(string nome)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey("Software\\MobileTFTP"))
                return k.GetValue(nome);
        }

        public static T Campo<T>(object o, string nome)
        {
            return (T)o.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static void Premi(FormMobileTFTP f, string bottone)
        {
            ToolBar tb = Campo<ToolBar>(f, "toolBar");
            typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tb, new object[] { new ToolBarButtonClickEventArgs(Campo<ToolBarButton>(f, bottone)) });
        }

        /// <summary>Quando appare una finestra che soddisfa trova, esegue azione su di essa</summary>
        public static void Quando(Func<Form, bool> trova, Action<Form> azione)
        {
            var t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && trova(x));
                if (f == null)
                    return;
                t.Stop();
                t.Dispose();
                try
                {
                    azione(f);
                }
                catch (Exception ex)
                {
                    errore = ex;
                    f.Close();
                }
            };
            t.Start();
        }

        /// <summary>Chiude un MessageBox premendo il bottone indicato e ne restituisce il testo in testo</summary>
        public static void MessageBox(string bottone, Action<string> testo)
        {
            Quando(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                testo(Campo<string>(f, "msgbox_text"));
                f.Controls.OfType<Button>().First(b => b.Text == bottone).PerformClick();
            });
        }

        /// <summary>Fa girare i messaggi finché la condizione è vera</summary>
        public static void Attendi(Func<bool> condizione)
        {
            DateTime fine = DateTime.Now.AddSeconds(10);
            while (!condizione())
            {
                Assert.True(DateTime.Now < fine, "condizione non raggiunta");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Riporta un errore avvenuto dentro una finestra modale</summary>
        public static void Verifica()
        {
            Exception ex = errore;
            errore = null;
            if (ex != null)
                throw new Exception("errore nella finestra", ex);
        }
    }
}
