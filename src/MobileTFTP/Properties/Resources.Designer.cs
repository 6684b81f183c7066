namespace MobileTFTP.Properties
{
    /// <summary>
    ///   Classe di risorse fortemente tipizzata per la ricerca di stringhe localizzate e così via.
    /// </summary>
    // Questa classe è stata generata automaticamente dalla classe StronglyTypedResourceBuilder
    // mediante uno strumento quale ResGen o Visual Studio.
    // Per aggiungere o rimuovere un membro, modificare il file con estensione ResX ed eseguire ResGen
    // con l'opzione /str oppure ricompilare il progetto VS.
    internal class Resources
    {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        
        /// <summary>
        ///   Restituisce l'istanza della classe ResourceManager nella cache utilizzata da questa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("MobileTFTP.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Esegue l'override della proprietà CurrentUICulture del thread corrente per tutte
        ///   le ricerche di risorse eseguite da questa classe di risorse fortemente tipizzata.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Chiusura connessione....
        /// </summary>
        internal static string ClosingConn
        {
            get
            {
                return ResourceManager.GetString("ClosingConn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Connessione chiusa.
        /// </summary>
        internal static string ConnClosed
        {
            get
            {
                return ResourceManager.GetString("ConnClosed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Connessione scaduta.
        /// </summary>
        internal static string ConnTimeout
        {
            get
            {
                return ResourceManager.GetString("ConnTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Impossibile valutare l&apos;espressione..
        /// </summary>
        internal static string EvalExp
        {
            get
            {
                return ResourceManager.GetString("EvalExp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File %1 %2 byte.
        /// </summary>
        internal static string FileIsXbytes
        {
            get
            {
                return ResourceManager.GetString("FileIsXbytes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Il pacchetto TFTP non è né RRQ né WRQ..
        /// </summary>
        internal static string isNotROrWRQ
        {
            get
            {
                return ResourceManager.GetString("isNotROrWRQ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Il pacchetto ricevuto non è un pacchetto TFTP..
        /// </summary>
        internal static string isNotTFTPPacket
        {
            get
            {
                return ResourceManager.GetString("isNotTFTPPacket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a License.
        /// </summary>
        internal static string License
        {
            get
            {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Licensed to:.
        /// </summary>
        internal static string Licensedto
        {
            get
            {
                return ResourceManager.GetString("Licensedto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Richiesta di lettura.
        /// </summary>
        internal static string ReadReq
        {
            get
            {
                return ResourceManager.GetString("ReadReq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Ricevuti.
        /// </summary>
        internal static string Received
        {
            get
            {
                return ResourceManager.GetString("Received", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Ricevuto un pacchetto malformato.
        /// </summary>
        internal static string RecMalfPacket
        {
            get
            {
                return ResourceManager.GetString("RecMalfPacket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a RecMalfPacket deve essere ipep.Packet.PTFTP.PocketPC.
        /// </summary>
        internal static string rmepmustIpep
        {
            get
            {
                return ResourceManager.GetString("rmepmustIpep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Inviati.
        /// </summary>
        internal static string Sent
        {
            get
            {
                return ResourceManager.GetString("Sent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Server in esecuzione su.
        /// </summary>
        internal static string serviceRunonX
        {
            get
            {
                return ResourceManager.GetString("serviceRunonX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Server fermo.
        /// </summary>
        internal static string serviceStopped
        {
            get
            {
                return ResourceManager.GetString("serviceStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Impostazioni.
        /// </summary>
        internal static string Settings
        {
            get
            {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Vuoi fermare il server TFTP?.
        /// </summary>
        internal static string StopServQ
        {
            get
            {
                return ResourceManager.GetString("StopServQ", resourceCulture);
            }
        }
        
        internal static string ErrNotDefined
        {
            get
            {
                return ResourceManager.GetString("ErrNotDefined", resourceCulture);
            }
        }
        
        internal static string ErrFileNotFound
        {
            get
            {
                return ResourceManager.GetString("ErrFileNotFound", resourceCulture);
            }
        }
        
        internal static string ErrAccessViolation
        {
            get
            {
                return ResourceManager.GetString("ErrAccessViolation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Disk full or allocation exceeded..
        /// </summary>
        internal static string ErrDiskFull
        {
            get
            {
                return ResourceManager.GetString("ErrDiskFull", resourceCulture);
            }
        }
        
        internal static string ErrIllegalOperation
        {
            get
            {
                return ResourceManager.GetString("ErrIllegalOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Unknown transfer ID..
        /// </summary>
        internal static string ErrUnknownTID
        {
            get
            {
                return ResourceManager.GetString("ErrUnknownTID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a File already exists..
        /// </summary>
        internal static string ErrFileExists
        {
            get
            {
                return ResourceManager.GetString("ErrFileExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a No such user..
        /// </summary>
        internal static string ErrNoSuchUser
        {
            get
            {
                return ResourceManager.GetString("ErrNoSuchUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Option negotiation failed..
        /// </summary>
        internal static string ErrOptionNegotiation
        {
            get
            {
                return ResourceManager.GetString("ErrOptionNegotiation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Vuoi creare delle cartelle?.
        /// </summary>
        internal static string StringCreateFolder
        {
            get
            {
                return ResourceManager.GetString("StringCreateFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Errore durante la creazione della cartella %1.
        /// </summary>
        internal static string StringErrorcreatingfolder
        {
            get
            {
                return ResourceManager.GetString("StringErrorcreatingfolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a New Folder.
        /// </summary>
        internal static string StringNewFolder
        {
            get
            {
                return ResourceManager.GetString("StringNewFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Inserisci il nome della nuova cartella....
        /// </summary>
        internal static string StringNewFoldNam
        {
            get
            {
                return ResourceManager.GetString("StringNewFoldNam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Server TFTP in esecuzione.
        /// </summary>
        internal static string TftpServerRunning
        {
            get
            {
                return ResourceManager.GetString("TftpServerRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a %1.%2.
        /// </summary>
        internal static string TransXY
        {
            get
            {
                return ResourceManager.GetString("TransXY", resourceCulture);
            }
        }
        
        internal static string Trial
        {
            get
            {
                return ResourceManager.GetString("Trial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Attenzione.
        /// </summary>
        internal static string Warning
        {
            get
            {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Richiesta di scrittura.
        /// </summary>
        internal static string WriteReq
        {
            get
            {
                return ResourceManager.GetString("WriteReq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Cerca una stringa localizzata simile a Cartella di lavoro non esistente.
        /// </summary>
        internal static string wrongWorkDir
        {
            get
            {
                return ResourceManager.GetString("wrongWorkDir", resourceCulture);
            }
        }
    }
}
