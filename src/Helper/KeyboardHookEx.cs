namespace MP3D.Helper
{
    using System.Windows.Forms;

    /// <summary>
    /// Passes the event arguments by ref so that a handler can replace them for handlers further
    /// down the chain.
    /// </summary>
    public delegate void KeyEventHandlerEx(object sender, ref KeyEventArgs e);
}
