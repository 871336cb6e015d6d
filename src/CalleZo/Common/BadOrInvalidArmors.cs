namespace CalleZo.Common
{
    /// <summary>
    /// Armors used in place of a real one.
    /// </summary>
    public static class BadOrInvalidArmors
    {
        /// <summary>
        /// Stands for an email address that could not be hashed; as long as a SHA-256 hex hash,
        /// and no real hash.
        /// </summary>
        public static readonly string BadArmorHash = new string('0', 64);
    }
}
