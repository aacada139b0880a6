/*
 * Byte-backed enumeration naming twelve fonts, with values running from 0 for DebugFont up to 11
 * for ComboFont.
 */
namespace ItzaData
{
    public enum FontsEnum : byte
    {
        DebugFont,
        ExceptionFont,
        HelpFont,
        MenuFont,
        MenuTitleFont,
        TextFont,
        GameTitleFont,
        ButtonFont,
        InfoTitleFont,
        CreditsFont
        ,PowerUpTitleFont
        ,ComboFont
    }
}
