/*
 * Tests for the TFTP server, driven over real UDP on 127.0.0.1. Each test instance gets a fresh
 * temporary directory and a Server listening on a free loopback port, with a Registro that records
 * connection events as strings. Cliente builds raw TFTP packets and sends the first one to the
 * listening port, then follows the endpoint of each reply, so the rest of a transfer goes to the
 * connection's own port. Tests check the bytes on the wire, the files on disk and the recorded
 * events. Events are read through Eventi only after the expected number of connections has closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MobileTFTP.TftpProtocol;
using Xunit;

namespace MobileTFTP.Tests
{
    /// <summary>Registra gli eventi delle connessioni</summary>
    class Registro : IConnectionEventReceiver
    {
        /// <summary>
        /// The list is also the lock object: every add and the copy in TftpTests.Eventi take the
        /// same lock.
        /// </summary>
        public readonly List<string> Eventi = new List<string>();
        /// <summary>
        /// Raised with Interlocked on each close; Eventi polls it to know when enough connections
        /// have ended.
        /// </summary>
        public int Chiuse;

        public void OnError(Connection c, MobileTFTP.TftpProtocol.ErrorEventArgs e) { lock (Eventi) Eventi.Add("error " + e.Message); }
        /// <summary>
        /// A positive byte count is recorded as "progress N" with the running total; otherwise the
        /// status text is kept as is, such as the read or write request line the tests expect
        /// first.
        /// </summary>
        public void OnProgress(Connection c, ProgressEventArgs e) { lock (Eventi) Eventi.Add(e.Bytes > 0 ? "progress " + e.Bytes : e.Status); }
        public void OnTransferComplete(Connection c, ProgressEventArgs e) { lock (Eventi) Eventi.Add("complete " + e.Bytes); }
        public void OnConnectionClosed(Connection c, EventArgs e) { lock (Eventi) Eventi.Add("closed"); Interlocked.Increment(ref Chiuse); }
    }

    /// <summary>Un piccolo cliente TFTP su 127.0.0.1</summary>
    class Cliente : IDisposable
    {
        readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
        IPEndPoint tid;

        /// <summary>
        /// attesaMs becomes the receive timeout, so Ricevi throws SocketException when nothing
        /// arrives in time.
        /// </summary>
        public Cliente(int porta, int attesaMs = 5000)
        {
            // Mono apre i socket con SO_REUSEADDR: con questo, due clienti possono avere la stessa porta
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            // Port 0 lets the system choose a free local port; the option above must be set before
            // this bind to take effect.
            udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // tid starts as the server's listening port; Ricevi replaces it with the sender of
            // each reply.
            tid = new IPEndPoint(IPAddress.Loopback, porta);
            udp.Client.ReceiveTimeout = attesaMs;
        }

        /// <summary>
        /// Request layout: opcode in two bytes, then NUL-terminated file name, mode "octet" and
        /// each option string; Richiesta(1, "a") gives 00 01 'a' 00 'o' 'c' 't' 'e' 't' 00.
        /// </summary>
        public static byte[] Richiesta(int opcode, string file, params string[] opzioni)
        {
            var b = new List<byte> { 0, (byte)opcode };
            foreach (string s in new[] { file, "octet" }.Concat(opzioni))
            {
                b.AddRange(Encoding.ASCII.GetBytes(s));
                b.Add(0);
            }
            return b.ToArray();
        }

        /// <summary>
        /// Block number goes big-endian in bytes 2 and 3, e.g. 300 gives 0x01 0x2C; only the low 16
        /// bits survive. For error packets (opcode 5) this field carries the error code.
        /// </summary>
        public static byte[] Pacchetto(int opcode, int blocco, byte[] dati = null)
        {
            var b = new List<byte> { 0, (byte)opcode, (byte)(blocco >> 8), (byte)blocco };
            if (dati != null) b.AddRange(dati);
            return b.ToArray();
        }

        public void Invia(byte[] d) { udp.Send(d, d.Length, tid); }

        public byte[] Ricevi()
        {
            IPEndPoint ep = null;
            byte[] b = udp.Receive(ref ep);
            // Later sends go to whoever answered, which is how the client reaches the connection's
            // port instead of the listening one.
            tid = ep;
            return b;
        }

        public static int Opcode(byte[] p) { return p[1]; }
        public static int Blocco(byte[] p) { return (p[2] << 8) | p[3]; }

        /// <summary>
        /// Sends a read request and acknowledges each data block in order. blkSize must match the
        /// size the server uses, because a payload shorter than blkSize ends the loop: 1300 bytes
        /// at 512 arrive as 512, 512 and 276.
        /// </summary>
        public byte[] Scarica(string file, int blkSize = 512, params string[] opzioni)
        {
            Invia(Richiesta(1, file, opzioni));
            var dati = new MemoryStream();
            for (int n = 1; ; n++)
            {
                byte[] p = Ricevi();
                // An option acknowledgement is answered with ACK 0 before the first data block is
                // read.
                if (Opcode(p) == 6)
                {
                    Invia(Pacchetto(4, 0));
                    p = Ricevi();
                }
                Assert.Equal(3, Opcode(p));
                Assert.Equal(n, Blocco(p));
                dati.Write(p, 4, p.Length - 4);
                Invia(Pacchetto(4, n));
                if (p.Length - 4 < blkSize)
                    return dati.ToArray();
            }
        }

        /// <summary>
        /// Sends a write request and expects an option acknowledgement when options are given, ACK
        /// 0 otherwise. Each block must be acknowledged with its own number.
        /// </summary>
        public void Carica(string file, byte[] dati, int blkSize = 512, params string[] opzioni)
        {
            Invia(Richiesta(2, file, opzioni));
            byte[] p = Ricevi();
            Assert.Equal(opzioni.Length > 0 ? 6 : 4, Opcode(p));
            for (int n = 1; ; n++)
            {
                // On the last round quanti can be 0: 1024 bytes at 512 are sent as 512, 512 and an
                // empty block, since only a short block ends the upload.
                int da = (n - 1) * blkSize, quanti = Math.Min(blkSize, dati.Length - da);
                Invia(Pacchetto(3, n, dati.Skip(da).Take(quanti).ToArray()));
                p = Ricevi();
                Assert.Equal(4, Opcode(p));
                Assert.Equal(n, Blocco(p));
                if (quanti < blkSize)
                    return;
            }
        }

        public void Dispose() { udp.Close(); }
    }

    public class TftpTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own directory and
        /// server.
        /// </summary>
        readonly string cartella = Path.Combine(Path.GetTempPath(), "tftp-" + Guid.NewGuid().ToString("N"));
        readonly Registro registro = new Registro();
        readonly Server server;

        /// <summary>
        /// Binds to port 0, reads the port the system chose and releases it so the server can bind
        /// it.
        /// </summary>
        public static int PortaLibera()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        public TftpTests()
        {
            Directory.CreateDirectory(cartella);
            server = new Server(registro, null);
            server.IPAddress = IPAddress.Loopback;
            server.Port = PortaLibera();
            server.Directory = cartella;
            server.Start();
            // Start must have succeeded, otherwise every client below would time out.
            Assert.True(server.IsRunning);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(cartella, true);
        }

        /// <summary>
        /// Seeded with n, so the same length always yields the same bytes; tests compare two
        /// separate Casuali(10) or Casuali(700) calls.
        /// </summary>
        static byte[] Casuali(int n)
        {
            var b = new byte[n];
            new Random(n).NextBytes(b);
            return b;
        }

        /// <summary>Gli eventi, una volta chiuse tante connessioni</summary>
        string[] Eventi(int chiuse = 1, int attesaMs = 5000)
        {
            // Waits up to attesaMs for the close counter to reach chiuse, failing the test
            // otherwise, then returns a copy of the events.
            DateTime fine = DateTime.Now.AddMilliseconds(attesaMs);
            while (registro.Chiuse < chiuse)
            {
                Assert.True(DateTime.Now < fine, "connessione non chiusa");
                Thread.Sleep(10);
            }
            lock (registro.Eventi) return registro.Eventi.ToArray();
        }

        [Fact]
        public void DownloadOfSeveralBlocks()
        {
            byte[] file = Casuali(1300);
            File.WriteAllBytes(Path.Combine(cartella, "a.bin"), file);
            using (var c = new Cliente(server.Port))
                Assert.Equal(file, c.Scarica("a.bin"));
            // Three data blocks give three progress events carrying running totals, then
            // completion and close.
            Assert.Equal(new[] { Properties.Resources.ReadReq + "a.bin", "progress 512", "progress 1024", "progress 1300", "complete 1300", "closed" }, Eventi());
        }

        [Fact]
        public void RequestsArrivingTogetherEachGetTheirOwnFile()
        {
            // Each client has its own port and asks for a different file name: "f", "ff", "fff"
            // and so on.
            var clienti = Enumerable.Range(1, 100).Select(i => new Cliente(server.Port)).ToArray();
            for (int i = 0; i < clienti.Length; i++)
                File.WriteAllText(Path.Combine(cartella, new string('f', i + 1)), "file " + i);
            // tutte le richieste partono prima di leggere le risposte
            for (int i = 0; i < clienti.Length; i++)
                clienti[i].Invia(Cliente.Richiesta(1, new string('f', i + 1)));
            for (int i = 0; i < clienti.Length; i++)
                using (clienti[i])
                {
                    byte[] p = clienti[i].Ricevi();
                    // Each short file fits in block 1, so a single ACK 1 ends each transfer.
                    Assert.Equal("file " + i, Encoding.ASCII.GetString(p, 4, p.Length - 4));
                    clienti[i].Invia(Cliente.Pacchetto(4, 1));
                }
            Eventi(clienti.Length);
        }

        [Fact]
        public void ErrorPacketIsValidOnlyWithItsEndingZero()
        {
            // Error code 1 with message "basta" and its NUL; the second packet is cut one byte
            // short to drop that NUL.
            byte[] b = Cliente.Pacchetto(5, 1, Encoding.ASCII.GetBytes("basta\0"));
            Packet chiuso = new Packet(b, 0, b.Length), aperto = new Packet(b, 0, b.Length - 1);
            chiuso.Parse();
            aperto.Parse();
            Assert.True(chiuso.IsValid);
            Assert.Equal("basta", chiuso.ErrorMessage);
            Assert.False(aperto.IsValid);
        }

        [Fact]
        public void UploadOfMultipleOfBlockSizeEndsWithEmptyBlock()
        {
            byte[] file = Casuali(1024);
            using (var c = new Cliente(server.Port))
                c.Carica("b.bin", file);
            // The final empty block still reports progress, so 1024 appears twice before
            // completion.
            Assert.Equal(new[] { Properties.Resources.WriteReq + "b.bin", "progress 512", "progress 1024", "progress 1024", "complete 1024", "closed" }, Eventi());
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(cartella, "b.bin")));
        }

        [Fact]
        public void OptionsAreAcknowledgedAndUsed()
        {
            byte[] file = Casuali(3000);
            File.WriteAllBytes(Path.Combine(cartella, "c.bin"), file);
            using (var c = new Cliente(server.Port))
            {
                // blksize oltre il buffer di ricezione: ridotto a BufferSize-4
                c.Invia(Cliente.Richiesta(1, "c.bin", "blksize", "4000", "timeout", "3", "tsize", "0"));
                byte[] oack = c.Ricevi();
                // The server echoes the options, lowering blksize to 2044 and filling tsize with
                // the real size 3000.
                Assert.Equal("\0\u0006blksize\02044\0timeout\03\0tsize\03000\0", Encoding.ASCII.GetString(oack));
                // Refusing the acknowledgement with error code 8 ends this first connection.
                c.Invia(Cliente.Pacchetto(5, 8, Encoding.ASCII.GetBytes("no\0")));
            }
            using (var c = new Cliente(server.Port))
                Assert.Equal(file, c.Scarica("c.bin", 1024, "blksize", "1024"));
            using (var c = new Cliente(server.Port))
                c.Carica("d.bin", file, 1024, "blksize", "1024", "tsize", "3000");
            // Three connections: the refused one, the download and the upload.
            Assert.Contains("complete 3000", Eventi(3));
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(cartella, "d.bin")));
        }

        [Fact]
        public void OptionsAreIgnoredWhenUseOptionsIsOff()
        {
            server.UseOptions = false;
            File.WriteAllBytes(Path.Combine(cartella, "e.bin"), Casuali(600));
            using (var c = new Cliente(server.Port))
                Assert.Equal(600, c.Scarica("e.bin", 512, "blksize", "1024").Length);
        }

        /// <summary>
        /// Sends a bad request and expects an error packet whose code field equals codice, plus an
        /// error event with the matching text from Packet.ErrorString.
        /// </summary>
        void AttendiErrore(byte[] richiesta, int codice)
        {
            using (var c = new Cliente(server.Port))
            {
                c.Invia(richiesta);
                byte[] p = c.Ricevi();
                Assert.Equal(5, Cliente.Opcode(p));
                Assert.Equal(codice, Cliente.Blocco(p));
            }
            Assert.Contains("error " + Packet.ErrorString[codice], Eventi());
        }

        [Fact]
        public void MissingFileGivesError1()
        {
            AttendiErrore(Cliente.Richiesta(1, "manca.bin"), 1);
        }

        [Fact]
        public void ReadWithoutPermissionGivesError2()
        {
            File.WriteAllBytes(Path.Combine(cartella, "f.bin"), Casuali(10));
            // Write-only permission, so reading an existing file is refused.
            server.Permission = Server.Access.Write;
            AttendiErrore(Cliente.Richiesta(1, "f.bin"), 2);
        }

        [Fact]
        public void WriteWithoutPermissionGivesError2()
        {
            server.Permission = Server.Access.Read;
            AttendiErrore(Cliente.Richiesta(2, "g.bin"), 2);
            Assert.False(File.Exists(Path.Combine(cartella, "g.bin")));
        }

        [Fact]
        public void ExistingFileWithoutOverWriteGivesError6()
        {
            File.WriteAllBytes(Path.Combine(cartella, "h.bin"), Casuali(10));
            AttendiErrore(Cliente.Richiesta(2, "h.bin"), 6);
            // The existing content is unchanged.
            Assert.Equal(Casuali(10), File.ReadAllBytes(Path.Combine(cartella, "h.bin")));
        }

        [Fact]
        public void ExistingFileIsOverwrittenWithOverWrite()
        {
            File.WriteAllBytes(Path.Combine(cartella, "i.bin"), Casuali(2000));
            // AnyWrite allows replacing an existing file; the check below shows the old 2000 bytes
            // are cut down to 700.
            server.Permission = Server.Access.Read | Server.Access.AnyWrite;
            using (var c = new Cliente(server.Port))
                c.Carica("i.bin", Casuali(700));
            Eventi();
            Assert.Equal(Casuali(700), File.ReadAllBytes(Path.Combine(cartella, "i.bin")));
        }

        [Fact]
        public void LostAckMakesTheBlockBeSentAgain()
        {
            File.WriteAllBytes(Path.Combine(cartella, "j.bin"), Casuali(100));
            using (var c = new Cliente(server.Port))
            {
                c.Invia(Cliente.Richiesta(1, "j.bin"));
                byte[] primo = c.Ricevi();
                DateTime t = DateTime.Now;
                // No ACK is sent, so the server must resend block 1 after its retry delay, more
                // than 800 ms later and byte for byte the same.
                byte[] secondo = c.Ricevi();
                Assert.True(DateTime.Now - t > TimeSpan.FromMilliseconds(800));
                Assert.Equal(primo, secondo);
                c.Invia(Cliente.Pacchetto(4, 1));
            }
            Assert.Contains("complete 100", Eventi());
        }

        [Fact]
        public void RepeatedDataBlockIsAcknowledgedButNotWrittenTwice()
        {
            using (var c = new Cliente(server.Port))
            {
                c.Invia(Cliente.Richiesta(2, "k.bin"));
                c.Ricevi();
                // The same block 1 sent twice is acknowledged both times, but the file ends with
                // 512 + 3 = 515 bytes.
                for (int i = 0; i < 2; i++)
                {
                    c.Invia(Cliente.Pacchetto(3, 1, Casuali(512)));
                    Assert.Equal(1, Cliente.Blocco(c.Ricevi()));
                }
                c.Invia(Cliente.Pacchetto(3, 2, new byte[3]));
                Assert.Equal(2, Cliente.Blocco(c.Ricevi()));
            }
            Eventi();
            Assert.Equal(515, new FileInfo(Path.Combine(cartella, "k.bin")).Length);
        }

        [Fact]
        public void SilentClientIsEndedByTheTimeout()
        {
            // With a 2 second timeout and no ACK, the connection ends by itself; Eventi waits up
            // to 6 seconds for it.
            server.Timeout = 2;
            File.WriteAllBytes(Path.Combine(cartella, "l.bin"), Casuali(100));
            using (var c = new Cliente(server.Port))
            {
                c.Invia(Cliente.Richiesta(1, "l.bin"));
                Assert.Contains("error " + Properties.Resources.ConnTimeout, Eventi(1, 6000));
            }
        }

        [Fact]
        public void UnexpectedPacketGivesError4AndClientErrorEndsTheConnection()
        {
            File.WriteAllBytes(Path.Combine(cartella, "m.bin"), Casuali(100));
            using (var c = new Cliente(server.Port))
            {
                c.Invia(Cliente.Richiesta(1, "m.bin"));
                c.Ricevi();
                // A data packet during a download is unexpected and answered with error code 4.
                c.Invia(Cliente.Pacchetto(3, 1, new byte[5]));
                byte[] p = c.Ricevi();
                Assert.Equal(5, Cliente.Opcode(p));
                Assert.Equal(4, Cliente.Blocco(p));
            }
            Assert.Contains("error " + Properties.Resources.RecMalfPacket, Eventi());

            // Shorter receive timeout, so the final Ricevi fails quickly.
            using (var c = new Cliente(server.Port, 1500))
            {
                c.Invia(Cliente.Richiesta(1, "m.bin"));
                c.Ricevi();
                // An error from the client ends the connection: nothing more arrives and Ricevi
                // throws.
                c.Invia(Cliente.Pacchetto(5, 0, Encoding.ASCII.GetBytes("basta\0")));
                Assert.Contains("error basta", Eventi(2));
                Assert.Throws<SocketException>(() => c.Ricevi());
            }
        }

        [Fact]
        public void StopTellsTheClientAndClosesTheConnection()
        {
            File.WriteAllBytes(Path.Combine(cartella, "n.bin"), Casuali(100));
            using (var c = new Cliente(server.Port))
            {
                c.Invia(Cliente.Richiesta(1, "n.bin"));
                c.Ricevi();
                server.Stop();
                byte[] p = c.Ricevi();
                // Resent data blocks may still arrive before the error packet, so they are
                // skipped.
                while (Cliente.Opcode(p) == 3)
                    p = c.Ricevi();
                Assert.Equal(5, Cliente.Opcode(p));
                Assert.Equal(0, Cliente.Blocco(p));
                // Error code 0; the length drops the header and the trailing NUL of the message.
                Assert.StartsWith("Chiusura connessione", Encoding.ASCII.GetString(p, 4, p.Length - 5));
            }
            Assert.Contains("closed", Eventi());
            Assert.False(server.IsRunning);
        }
    }
}
