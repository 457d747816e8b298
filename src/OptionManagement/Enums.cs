namespace OptionManagement
{
    /// <summary>
    /// Result of an option manager call.
    /// </summary>
    public enum Return
    {
        SUCCESS = 0,
    }

    /// <summary>
    /// Audio format a folder converts its dictations to. None and NONE both mean "no conversion".
    /// </summary>
    public enum AudioFormat
    {
        None = 0,
        NONE = None,
        DSS_Mode_1,
        DSS_Mode_2,
        DS2_Mode_1,
        DS2_Mode_2,
        DS2_Mode_3,
        WMA_Mode_1,
        WMA_Mode_2,
        WMA_Mode_3,
        WMA_Mode_4,
        WMA_Mode_5,
        WMA_Mode_6,
        WMA_Mode_7,
        WMA_Mode_8,
    }
}
