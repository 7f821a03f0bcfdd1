namespace LansaLin
{
    /// <summary>
    /// Base of the client's popup windows. ModernTheme makes them borderless; the resize helper
    /// gives them their edges back, also where docked children cover them.
    /// </summary>
    public class StudioWindow : AntdUI.Window
    {
        private readonly StudioWindowResize resize;

        public StudioWindow()
        {
            resize = new StudioWindowResize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The resize helper is a message filter of the whole application, so it must go with
            // the window.
            if (disposing)
            {
                resize.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
