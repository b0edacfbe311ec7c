namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Decimal exponents handed to WriteUnitValue and ReadValue for values without a unit.
    /// </summary>
    public static class UnitExponent
    {
        public const int One = 0;
    }
}
