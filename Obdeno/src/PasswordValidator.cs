namespace Obdeno
{
    /// <summary>
    /// A password needs at least 5 characters, the rule the create-password page also applies.
    /// </summary>
    public static class PasswordValidator
    {
        private const int MIN_LENGTH = 5;

        public static bool IsValid(string password) => password != null && password.Length >= MIN_LENGTH;
    }
}
