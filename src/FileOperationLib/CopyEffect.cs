namespace DSS.FileOperationLib
{
    /// <summary>What happens to the source after a copy.</summary>
    public enum CopyEffect
    {
        EFFECT_COPY,
        EFFECT_MOVE,
    }
}
