/*
 * Names a fixed set of advanced device operations as consecutive integers starting at zero, so
 * each member's position in the list is its stored value.
 */
namespace PeldeLor.Core
{
    public enum AdvancedFeature
    {
        ReadIDAndProductCode = 0,
        SetToNMButton,
        ReadCodeFlash,
        ReadUserConfigFlash,
        ReadBRIRARAConfigFlash,
        ReadBootFlash,
        CheckCodeFlashCRC,
        SetShippingState,
        ReadAccButton,
        ReadPButton,
        ReadTButton,
        ReadVButton,
        ReadV_TMButton,
        ReadT_TMButton,
        WriteBRIRARAConfig,
        DiagRCOsc,
        TestExtCaps
    }
}
