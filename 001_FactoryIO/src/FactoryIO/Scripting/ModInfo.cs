using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// A mod, loaded from Resources "Mods/&lt;name&gt;": the part prefabs it adds to the palette and the SHA-256 (hex) of
    /// the password that unlocks it; a mod with no password hash opens with any password.
    /// </summary>
    public class ModInfo : ScriptableObject
    {
        public GameObject[] Prefabs;

        [SerializeField] string _passwordHash;

        public bool CheckPassword(string password)
        {
            if (string.IsNullOrEmpty(_passwordHash))
            {
                return true;
            }

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
            return Convert.ToHexString(hash).Equals(_passwordHash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
