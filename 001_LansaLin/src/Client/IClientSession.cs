namespace LansaLin
{
    /// <summary>
    /// The client's side of a session: a live connection or a recording being played.
    /// </summary>
    internal interface IClientSession
    {
        ClientSendQueue SendQueue { get; }
        void SendChat(uint UserKey, byte[] BytesStr);
        int VodPlayLength { get; }
        int VodPlayFullLength { get; }
        int VodPlayBackTime { get; set; }
        float VodPlaySpeed { get; set; }
        bool VodPlayPause { get; set; }
    }
}
