/*
 * Holds a sign-up record as strings for user, card, store and sign-up date, plus an IsExisting
 * flag.
 */
namespace Obdeno
{
    public class RapidOnboardingSignUp
    {
        public string User { get; set; }
        public string Card { get; set; }
        public string Store { get; set; }
        public string SignUpDate { get; set; }
        public bool IsExisting { get; set; }
    }
}
