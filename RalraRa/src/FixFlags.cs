namespace RalraRa
{
    /// <summary>
    /// Flags for Shape.DeleteEx; None deletes the shape alone, leaving its connectors.
    /// </summary>
    public enum FixFlags
    {
        None = 0
    }
}
