/*
 * xUnit tests that drive the main form through the Gui helpers. They cover the saved settings on a
 * first and a later start, and the service toolbar button with its status bar and icon. They also
 * cover the log list during a real read transfer from a Cliente, the file log with its size limit,
 * and shutdown through the close button. Servers listen on loopback at a port taken from
 * TftpTests.PortaLibera.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MobileTFTP.Properties;
using MobileTFTP.TftpProtocol;
using Xunit;

namespace MobileTFTP.Tests
{
    public class FormMobileTFTPTests
    {
        [Fact]
        public void FirstStartWritesDefaultsAndLaterStartsLoadThem()
        {
            using (FormMobileTFTP f = Gui.Principale())
            {
                // A first start stores these defaults. Numbers and flags saved as DWord read back
                // as ints, so tftp-options is 1 and permissions is 3.
                Assert.Equal("0.0.0.0", Gui.Salvato("ip"));
                Assert.Equal(69, Gui.Salvato("port"));
                Assert.Equal(1, Gui.Salvato("packet-timeout"));
                Assert.Equal(10, Gui.Salvato("timeout"));
                Assert.Equal(3, Gui.Salvato("permissions"));
                Assert.Equal(30, Gui.Salvato("log-entries"));
                Assert.Equal(1, Gui.Salvato("tftp-options"));
                f.settaggi.Salva("port", 1069, OpenNETCF.Win32.RegistryValueKind.DWord);
                f.settaggi.Salva("timeout", 20, OpenNETCF.Win32.RegistryValueKind.DWord);
                f.settaggi.Salva("working-dir", "/tmp", OpenNETCF.Win32.RegistryValueKind.String);
                // The flags value goes through the DWord kind as its int value.
                f.settaggi.Salva("permissions", Server.Access.Read | Server.Access.AnyWrite, OpenNETCF.Win32.RegistryValueKind.DWord);
                f.settaggi.Salva("log-entries", 50, OpenNETCF.Win32.RegistryValueKind.DWord);
                f.settaggi.Salva("tftp-options", false, OpenNETCF.Win32.RegistryValueKind.DWord);
            }
            // The second form must pick up every value saved through the first.
            using (FormMobileTFTP f = Gui.Principale(false))
            {
                Assert.Equal(1069, f.tftpServer.Port);
                Assert.Equal(20, f.tftpServer.Timeout);
                Assert.Equal("/tmp", f.tftpServer.Directory);
                Assert.Equal(Server.Access.Read | Server.Access.AnyWrite, f.tftpServer.Permission);
                Assert.Equal(50, f.logEntries);
                Assert.False(f.tftpServer.UseOptions);
            }
        }

        [Fact]
        public void ServiceButtonStartsAndStopsTheServerAndShowsBindErrors()
        {
            using (FormMobileTFTP f = Gui.Principale())
            {
                StatusBar sb = Gui.Campo<StatusBar>(f, "statusBar");
                ToolBarButton servizio = Gui.Campo<ToolBarButton>(f, "toolBarButtonService");
                f.tftpServer.IPAddress = IPAddress.Loopback;
                f.tftpServer.Port = TftpTests.PortaLibera();

                Gui.Premi(f, "toolBarButtonService");
                Assert.True(f.tftpServer.IsRunning);
                Assert.Equal(String.Format(Resources.serviceRunonX, new IPEndPoint(IPAddress.Loopback, f.tftpServer.Port)), sb.Text);
                // Icon 1 marks a running service and icon 0 a stopped one.
                Assert.Equal(1, servizio.ImageIndex);

                Gui.Premi(f, "toolBarButtonService");
                Assert.False(f.tftpServer.IsRunning);
                Assert.Equal(Resources.serviceStopped, sb.Text);
                Assert.Equal(0, servizio.ImageIndex);

                // Holding the port with a socket that refuses address reuse makes the next start
                // fail, and the status bar then shows the socket error name.
                using (var occupata = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Mono riusa gli indirizzi: la porta è occupata solo se chi la tiene non lo permette
                    occupata.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    occupata.Bind(new IPEndPoint(IPAddress.Loopback, f.tftpServer.Port));
                    Gui.Premi(f, "toolBarButtonService");
                }
                Assert.False(f.tftpServer.IsRunning);
                Assert.Equal("Address_already_in_use", sb.Text);
                Assert.Equal(0, servizio.ImageIndex);
            }
        }

        [Fact]
        public void LogListShowsTransfersWithOneProgressRowPerConnection()
        {
            string cartella = Path.Combine(Path.GetTempPath(), "tftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cartella);
            // 1500 bytes at the default block size of 512 give blocks of 512, 512 and 476.
            File.WriteAllBytes(Path.Combine(cartella, "a.bin"), new byte[1500]);
            using (FormMobileTFTP f = Gui.Principale())
            {
                ListView lv = Gui.Campo<ListView>(f, "listView");
                f.tftpServer.IPAddress = IPAddress.Loopback;
                f.tftpServer.Port = TftpTests.PortaLibera();
                f.tftpServer.Directory = cartella;
                f.tftpServer.Start();

                using (var c = new Cliente(f.tftpServer.Port))
                {
                    // Opcode 1 is a read request; each DATA reply is then answered with an opcode
                    // 4 acknowledgement for block n.
                    c.Invia(Cliente.Richiesta(1, "a.bin"));
                    for (int n = 1; n <= 3; n++)
                    {
                        c.Ricevi();
                        // The connection's progress row is updated in place, so the list holds two
                        // rows after the first two ACKs: the request, then Sent 512 and later Sent
                        // 1024.
                        c.Invia(Cliente.Pacchetto(4, n));
                        // la riga di progresso si aggiorna a ogni blocco
                        if (n < 3)
                            Gui.Attendi(() => lv.Items.Count == 2 && lv.Items[1].SubItems[2].Text == Resources.Sent + " " + 512 * n + " bytes");
                    }
                }
                // Completion adds the total row and the closing row after the progress row, which
                // keeps 1024.
                Gui.Attendi(() => lv.Items.Count == 4);
                string[] righe = lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
                Assert.Equal(new[] { Resources.ReadReq + "a.bin", Resources.Sent + " 1024 bytes",
                    String.Format(Resources.TransXY, Resources.Sent, 1500), Resources.ConnClosed }, righe);
                Assert.Equal("127.0.0.1", lv.Items[0].SubItems[1].Text);

                // Lowering the limit to 3 drops the oldest row, leaving the progress row first.
                f.logEntries = 3;
                Gui.Attendi(() => lv.Items.Count == 3);
                Assert.Equal(Resources.Sent + " 1024 bytes", lv.Items[0].SubItems[2].Text);

                Gui.Campo<MenuItem>(f, "menuItemClear").PerformClick();
                Assert.Empty(lv.Items);
            }
            Directory.Delete(cartella, true);
        }

        [Fact]
        public void FileLogAppendsRowsAndStatusLinesAndWrapsAtItsLimit()
        {
            string log = Path.GetTempFileName();
            using (FormMobileTFTP f = Gui.Principale())
            {
                ListView lv = Gui.Campo<ListView>(f, "listView");
                // The connection only serves as the sender passed to OnError; it is built from the
                // first 10 bytes of a read request for x.
                Connection conn = new Connection(f.tftpServer, f, new IPEndPoint(IPAddress.Loopback, 1234),
                    new Packet(Cliente.Richiesta(1, "x"), 0, 10));
                f.tftpServer.IPAddress = IPAddress.Loopback;
                f.tftpServer.Port = TftpTests.PortaLibera();
                f.logToFile = true;
                // With a limit of 1, the asserts treat the log as wrapping at 1024 bytes. Thirty
                // rows of more than 45 characters exceed that, so the write position must be back
                // below 1024.
                f.logMax = 1;
                f.OpenLogStream(log);
                for (int i = 0; i < 30; i++)
                    f.OnError(conn, new MobileTFTP.TftpProtocol.ErrorEventArgs(0, "riga " + i + new string('.', 40)));
                Gui.Attendi(() => lv.Items.Count == 30);
                f.log.Flush();
                Assert.True(f.log.BaseStream.Position < 1024);
                // Starting and stopping the service add status lines, and the close button closes
                // the log before the file is read.
                Gui.Premi(f, "toolBarButtonService");
                Gui.Premi(f, "toolBarButtonService");
                Gui.Premi(f, "toolBarButtonClose");
            }
            string testo = File.ReadAllText(log);
            // The wrapped file keeps between 1024 and 1200 characters and still holds both the
            // last row and the stop line.
            Assert.InRange(testo.Length, 1024, 1200);
            Assert.Contains(Resources.serviceStopped, testo);
            Assert.Contains("127.0.0.1 - riga 29", testo);
            File.Delete(log);
        }

        [Fact]
        public void CloseClosesTheLogAndStopsTheServer()
        {
            // No using block here: the close button itself must dispose the form, close the log
            // and stop the server.
            FormMobileTFTP f = Gui.Principale();
            f.tftpServer.IPAddress = IPAddress.Loopback;
            f.tftpServer.Port = TftpTests.PortaLibera();
            f.OpenLogStream(Path.GetTempFileName());
            Gui.Premi(f, "toolBarButtonService");
            Server server = f.tftpServer;

            Gui.Premi(f, "toolBarButtonClose");
            Assert.Null(f.log);
            Assert.False(server.IsRunning);
            Assert.True(f.IsDisposed);
        }
    }
}
