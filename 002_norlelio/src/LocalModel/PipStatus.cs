namespace norlelio.LocalModel
{
    /// <summary>
    /// Start is zero, so an unset PipStatus field reads as Start, not Stop.
    /// </summary>
    public enum PipStatus
    {
        Start,//开始 
        Stop//停止
    }
}
