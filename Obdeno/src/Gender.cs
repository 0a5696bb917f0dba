/*
 * Localized gender choices with explicit numbers: Undefined 0, Male 1, Female 2, Unspecified 3,
 * whatever the listing order.
 */
namespace Obdeno
{
    public enum Gender
    {
        [LocalizationKey("Undefined")] Undefined,

        [LocalizationKey("Female")] Female = 2,

        [LocalizationKey("Male")] Male = 1,

        [LocalizationKey("Unspecified")] Unspecified = 3
    }
}
