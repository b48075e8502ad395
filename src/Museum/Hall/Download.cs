namespace Museum.Hall
{
    /// <summary>
    /// The answer to the download dialog, as HallManage writes it into judgingDownload.
    /// </summary>
    public enum Download
    {
        Null = 0,
        No = 1,
        Yes = 5,
    }
}
