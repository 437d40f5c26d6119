namespace RaldaRix.Admin.Client.Stuff
{
    /// <summary>
    /// Connection and work state of the client shown in the user interface.
    /// </summary>
    public enum ClientState
    {
        /// <summary>Keine Verbindung</summary>
        NoConnection,
        /// <summary>Der letzte Befehl wird ausgeführt</summary>
        Busy,
        /// <summary>Auf Befehl wartend, oder bereit</summary>
        Idle,
        /// <summary>Client konnte keine Verbindung aufbauen</summary>
        NoServiceConnectionAvailable,
        /// <summary>Noch nicht bestimmt (vor der ersten Abfrage)</summary>
        Unknown,
        /// <summary>Die Verbindung wird vorbereitet</summary>
        Uninitialized
    } // enum ClientState
}
