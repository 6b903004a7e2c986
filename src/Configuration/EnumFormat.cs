/*
 * Bit values choosing code, label or both; CodeAndLabel equals 0x11.
 */
namespace Lorvivo.XmlDataEntry.Configuration
{
    public enum EnumFormat
    {
        None = 0,
        Code = 0x1,
        Label = 0x10,
        CodeAndLabel = Label | Code
    }
}
