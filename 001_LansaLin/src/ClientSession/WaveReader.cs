namespace LansaLin.ClientSession
{
    /// <summary>
    /// The wave source of VirtualClientSession. The test session never opens its .wav file (it
    /// only replays pictures), so nothing is held and disposal has nothing to free.
    /// </summary>
    internal class WaveReader : DisposableClass
    {
        protected override void FreeRessources() { }
    }
}
