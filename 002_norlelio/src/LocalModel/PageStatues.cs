namespace norlelio.LocalModel
{
    /// <summary>
    /// PageDefault is zero, so any unset field of this type holds it.
    /// </summary>
    public enum PageStatues
    {
        PageDefault,
        PageLoaded,
        PageClosed
    }
}
