namespace norlelio.UI.Button
{
    /// <summary>
    /// The client's ordinary button; windows give it their own styles (PayFinish).
    /// </summary>
    public class DefaultButton : System.Windows.Controls.Button
    {
    }
}
