/*
 * Provides small helpers: the device's network reachability, reversible encryption of text such as
 * the user's password, and opening the feedback page in a browser. Encrypt and Decrypt are
 * inverses. Encrypt turns the text into UTF-8, encrypts it with AES in ECB mode with PKCS7 padding
 * under the fixed key, and returns it as Base64. Decrypt therefore only accepts Base64 made that
 * way with the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Museum
{
    public static class GameTools
    {
        // The password's own key; never the activation key.
        const string pwKey = "Museum-UserPassword-Key-32Bytes!";

        /// <summary>
        /// 当前设备的网络状态
        /// </summary>
        public static NetworkReachability NetWorkEnv
        {
            get { return Application.internetReachability; }
        }

        public static string Encrypt(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            return Convert.ToBase64String(Aes().CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
        }

        public static string Decrypt(string value)
        {
            byte[] bytes = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(Aes().CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
        }

        static Aes Aes()
        {
            Aes aes = System.Security.Cryptography.Aes.Create();
            // The key string has 32 ASCII characters, which gives 32 bytes, so AES runs with a
            // 256-bit key; ECB mode needs no IV.
            aes.Key = Encoding.UTF8.GetBytes(pwKey);
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        /// <summary>
        /// 打开信息反馈页面
        /// </summary>
        public static void TurnInfoFeedback()
        {
            Application.OpenURL("http://www.museum-api.example/feedback/");
        }
    }
}
