// Stand-in of Mono.Android's Java bindings (Java.Lang, Java.IO, Java.Util, Java.Security, Javax.Crypto,
// Android.Security.Keystore): files, a calendar in a time zone, an in-memory key store whose keys
// encrypt with AES.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Android.Security.Keystore;
using Java.Security;

namespace Java.Lang
{
    public class Object { }

    public interface ICharSequence { }

    public sealed class String(string value) : Object, ICharSequence
    {
        public override string ToString() => value;
    }

    public sealed record Class(System.Type Type)
    {
        public static Class FromType(System.Type type) => new Class(type);
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string Path { get; } = path;
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        // Everyone may read it (there is one user here); false when there is no such file.
        public bool SetReadable(bool readable) => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14 }

    public record TimeZone(TimeZoneInfo Info)
    {
        public static TimeZone GetTimeZone(string id) => new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id));
    }

    // Starts at the current time in its zone; the fields set replace those of that moment.
    public class Calendar
    {
        readonly TimeZoneInfo zone;
        readonly DateTime now;
        readonly Dictionary<CalendarField, int> fields = new Dictionary<CalendarField, int>();
        Calendar(TimeZone zone) => now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, this.zone = zone.Info);
        public static Calendar GetInstance(TimeZone zone) => new Calendar(zone);
        public void Set(CalendarField field, int value) => fields[field] = value;
        int Get(CalendarField field, int current) => fields.TryGetValue(field, out var value) ? value : current;

        // Milliseconds since 1970 of the fields as wall-clock time in the zone (months count from 0).
        public long TimeInMillis => Millis(new DateTime(Get(CalendarField.Year, now.Year), Get(CalendarField.Month, now.Month - 1) + 1, Get(CalendarField.DayOfMonth, now.Day),
            Get(CalendarField.HourOfDay, now.Hour), Get(CalendarField.Minute, now.Minute), Get(CalendarField.Second, now.Second), Get(CalendarField.Millisecond, now.Millisecond)));

        long Millis(DateTime local) => new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds();
    }
}

namespace Java.Security
{
    public interface IKey { }

    // The AndroidKeyStore: keys by alias, in memory.
    public class KeyStore
    {
        internal static readonly Dictionary<string, IKey> Keys = new Dictionary<string, IKey>();
        public static KeyStore GetInstance(string type) => new KeyStore();
        public void Load(object param) { }
        public IKey GetKey(string alias, char[] password) => Keys.GetValueOrDefault(alias);
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1 }

    class SecretKey : IKey
    {
        public readonly byte[] Bytes = RandomNumberGenerator.GetBytes(16);
        public bool UserAuthenticationRequired;
    }

    public class KeyGenerator
    {
        KeyGenParameterSpec spec;
        public static KeyGenerator GetInstance(string algorithm, string provider) => new KeyGenerator();
        public void Init(KeyGenParameterSpec spec) => this.spec = spec;
        public IKey GenerateKey() => KeyStore.Keys[spec.Alias] = new SecretKey { UserAuthenticationRequired = spec.UserAuthenticationRequired };
    }

    public class Cipher
    {
        SecretKey key;
        // Set by the fingerprint sensor when it authenticated the user for this cipher.
        internal bool Authenticated;
        public static Cipher GetInstance(string transformation) => new Cipher();
        public void Init(CipherMode mode, IKey key) => this.key = (SecretKey)key;
        // AES/CBC/PKCS7 with a zero IV; a key that needs the user's authentication works only after it.
        public byte[] DoFinal(byte[] input)
        {
            if (key.UserAuthenticationRequired && !Authenticated)
                throw new InvalidOperationException("IllegalBlockSizeException: Key user not authenticated");
            using var aes = Aes.Create();
            aes.Key = key.Bytes;
            return aes.EncryptCbc(input, new byte[16]);
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES", BlockModeCbc = "CBC", EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    // The key store here makes AES/CBC/PKCS7 keys whatever the spec says of modes and paddings.
    public record KeyGenParameterSpec(string Alias, KeyStorePurpose Purposes, bool UserAuthenticationRequired)
    {
        public class Builder(string alias, KeyStorePurpose purposes)
        {
            bool userAuthenticationRequired;
            public Builder SetBlockModes(params string[] modes) => this;
            public Builder SetEncryptionPaddings(params string[] paddings) => this;
            public Builder SetUserAuthenticationRequired(bool required)
            {
                userAuthenticationRequired = required;
                return this;
            }
            public KeyGenParameterSpec Build() => new KeyGenParameterSpec(alias, purposes, userAuthenticationRequired);
        }
    }
}
