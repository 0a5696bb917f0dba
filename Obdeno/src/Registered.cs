/*
 * Three registration flags in a struct; a default value has all three false.
 */
namespace Obdeno
{
    public struct Registered
    {
        public bool IsRegistered { get; set; }
        public bool IsLegacy { get; set; }
        public bool IsMigrated { get; set; }
    }
}
