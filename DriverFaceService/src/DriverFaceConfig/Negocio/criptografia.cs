/*
 * Encrypts and decrypts password strings with AES. The constructor derives the key and IV with
 * Rfc2898DeriveBytes (1000 iterations) from a fixed password and the salt bytes in iv. Because
 * both inputs are constants, every instance derives the same key and IV, so text encrypted by one
 * instance decrypts with any other. CriptografarSenha returns the ciphertext as Base64, and
 * DescriptografarSenha turns that Base64 back into the original string.
 */
using Microsoft.Extensions.Configuration.UserSecrets;
using System;
using System.Security.Cryptography;
using System.Text;

namespace DriverFaceService.DriverFaceConfig.Negocio
{
    public class criptografia
    {
        private byte[] chaveCriptografia;
        /// <summary>
        /// Used first as the derivation salt. The constructor then overwrites it with the derived
        /// 16-byte IV.
        /// </summary>
        private byte[] iv = Encoding.UTF8.GetBytes("PLACEHOLDER_SALT_VALUE");


        public criptografia()
        {
            string senha = "PLACEHOLDER_PASSWORD";

            // Deriva a chave e o IV a partir da string de senha
            using (var deriveBytes = new Rfc2898DeriveBytes(senha, this.iv, 1000))
            {
                // Key and IV are read from one byte stream: the first 32 bytes become the key and
                // the next 16 become the IV. Swapping these calls or changing the lengths changes
                // both values, and earlier ciphertext would no longer decrypt.
                chaveCriptografia = deriveBytes.GetBytes(32);  // 32 bytes para AES-256
                this.iv = deriveBytes.GetBytes(16);  // 16 bytes para o IV
            }
        }

        public string CriptografarSenha(string senha)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = chaveCriptografia;
                aesAlg.IV = this.iv;

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                // With a fixed key and IV, the same input always gives the same Base64 output. A
                // null senha throws ArgumentNullException here.
                var senhaBytes = Encoding.UTF8.GetBytes(senha);
                var senhaCriptografadaBytes = encryptor.TransformFinalBlock(senhaBytes, 0, senhaBytes.Length);

                string senhaCriptografada = Convert.ToBase64String(senhaCriptografadaBytes);

                return senhaCriptografada;
            }

        }

        public string DescriptografarSenha(string senhaCriptografada)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = chaveCriptografia;
                aesAlg.IV = this.iv;

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // Throws FormatException when the input is not valid Base64. Bad padding after
                // decryption makes TransformFinalBlock throw CryptographicException.
                var senhaCriptografadaBytes = Convert.FromBase64String(senhaCriptografada);
                var senhaBytes = decryptor.TransformFinalBlock(senhaCriptografadaBytes, 0, senhaCriptografadaBytes.Length);

                string senha = Encoding.UTF8.GetString(senhaBytes);
                return senha;
            }

        }



    }
}
