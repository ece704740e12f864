namespace Melradex.UI.Common.Winforms
{
    /// <summary>
    /// Encodings offered by EncodingSaveDialog; the order matches its combo items, since the
    /// dialog casts the selected index to this type.
    /// </summary>
    public enum EncodingType
    {
        UTF8,
        Unicode,
        BigEndianUnicode,
        ANSI
    }
}
