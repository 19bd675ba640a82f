using System.Security.Cryptography;
using System.Text;

namespace WorkspaceManager.Helpers;

/// <summary>
/// Simple password-based encryption helpers using AES with a random salt and IV.
/// </summary>
/// <remarks>
/// The output format is:
/// [16 bytes salt][16 bytes IV][ciphertext]
/// </remarks>
public static class CryptoHelper
{
    private const int SaltSize = 16;
    private const int IvSize = 16;
    private const int KeySize = 32; // AES-256
    private const int Iterations = 100_000;

    /// <summary>
    /// Encrypts a string using AES and a password-derived key.
    /// </summary>
    public static byte[] Encrypt(string plainText, string password)
    {
        if (password == null) throw new ArgumentNullException(nameof(password));

        // Random salt per encryption (prevents identical keys for same password)
        var salt = RandomNumberGenerator.GetBytes(SaltSize);

        // PBKDF2 with SHA-256 and 100,000 iterations produces a 32-byte key. Decrypt must use
        // exactly the same parameters to read the data back.
        using var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256);
        var key = derive.GetBytes(KeySize);

        using var aes = Aes.Create();
        aes.Key = key;
        aes.GenerateIV();
        var iv = aes.IV; // 16 bytes

        using var encryptor = aes.CreateEncryptor();
        var inputBuffer = Encoding.UTF8.GetBytes(plainText);
        var ciphertext = encryptor.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);

        // Combine: salt + iv + ciphertext
        var result = new byte[SaltSize + IvSize + ciphertext.Length];
        Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
        Buffer.BlockCopy(iv, 0, result, SaltSize, IvSize);
        Buffer.BlockCopy(ciphertext, 0, result, SaltSize + IvSize, ciphertext.Length);

        return result;
    }

    /// <summary>
    /// Decrypts a byte array containing salt + iv + ciphertext.
    /// </summary>
    public static string Decrypt(byte[] data, string password)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));
        if (password == null) throw new ArgumentNullException(nameof(password));
        // Input shorter than 32 bytes cannot hold the salt and IV. An empty or corrupt ciphertext
        // still fails later, in TransformFinalBlock.
        if (data.Length < SaltSize + IvSize)
            throw new CryptographicException("Encrypted data is too short or corrupted.");

        var salt = new byte[SaltSize];
        var iv = new byte[IvSize];
        Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
        Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

        var cipherLength = data.Length - SaltSize - IvSize;
        var ciphertext = new byte[cipherLength];
        Buffer.BlockCopy(data, SaltSize + IvSize, ciphertext, 0, cipherLength);

        using var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256);
        var key = derive.GetBytes(KeySize);

        using var aes = Aes.Create();
        aes.Key = key;
        aes.IV = iv;

        using var decryptor = aes.CreateDecryptor();
        // A wrong password usually shows up here as a padding CryptographicException rather than
        // as garbled text.
        var plainBytes = decryptor.TransformFinalBlock(ciphertext, 0, ciphertext.Length);

        return Encoding.UTF8.GetString(plainBytes);
    }
}
