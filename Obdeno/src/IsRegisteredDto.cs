namespace Obdeno
{
    /// <summary>
    /// Registration state of an email (ocapiex CustomerRegistration).
    /// </summary>
    public class IsRegisteredDto
    {
        public bool Registered { get; set; }
        public bool Legacy { get; set; }
        public bool Migrated { get; set; }
    }
}
