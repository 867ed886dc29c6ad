/// <summary>
/// Lists the character map kinds, each with a fixed integer value and 0 for none.
/// </summary>
public enum KeyCharMap : int
{
    None = 0,
    Subscii_x96 = 1,
    Subscii_x64 = 2,
    Subscii_x48 = 3,
    Subscii_x37 = 4,
    Ascii_x95 = 5,
    PetsciiShifted_x91 = 6,
    PetsciiUnshifted_x62 = 7,
    C64RomMixed_x91 = 8,
    C64RomUpper_x64 = 9,
}
