namespace OutlookViewer
{
    /// <summary>
    /// The window's position and size, kept in Settings.config through XmlSerializer.
    /// </summary>
    public class ApplicationSettings
    {
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
