/*
 * Keeps the logged-in user in memory and checks passwords against the salt:hash strings in the
 * local user table. LoginAsync verifies a user with SifreDogrula and stores a new UserEntity as
 * the current user, and Logout clears it again. SifreOzeti builds the stored strings, and
 * SifreDogrula rebuilds one from the stored salt and compares the two.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Sayim.Models;
using Sayim.Models.Database;

namespace Sayim.Services
{
    public class UserService
    {
        private readonly SQLiteService _sqliteService;
        /// <summary>
        /// Null until a successful login or a SetCurrentUser call, and again after Logout. Each
        /// service instance holds its own value.
        /// </summary>
        private UserEntity? _currentUser;

        public UserService(SQLiteService sqliteService)
        {
            _sqliteService = sqliteService;
        }

        public UserEntity? GetCurrentUser()
        {
            return _currentUser;
        }

        public void SetCurrentUser(UserEntity user)
        {
            _currentUser = user;
        }

        public async Task<bool> LoginAsync(string userName, string password)
        {
            try
            {
                // Kullanıcıyı veritabanından bul
                var users = await _sqliteService.GetUsersAsync();
                // == compares ordinally and is case-sensitive, so Ali and ali count as different
                // users; when names repeat, only the first user in the list is checked.
                var user = users.FirstOrDefault(u => u.KullaniciAdi == userName);

                if (user != null && SifreDogrula(password, user.Sifre))
                {
                    // UserEntity'ye dönüştür
                    var userEntity = new UserEntity
                    {
                        KullaniciAdi = user.KullaniciAdi,
                        Sifre = user.Sifre,
                        DepolarStr = user.DepolarStr,
                        MikroKullaniciNo = user.MikroKullaniciNo,
                        Aktif = user.Aktif,
                        OlusturmaTarihi = DateTime.Now,
                        SonGirisTarihi = DateTime.Now,
                        LastSyncTime = DateTime.Now
                    };

                    _currentUser = userEntity;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure, including a stored salt that is not valid base64, comes out as a
                // new Exception that carries only the original message.
                throw new Exception($"Giriş yapılırken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Yerel kullanıcı tablosuna yazılacak şifre özeti: "tuz:özet" (PBKDF2-SHA256, base64).
        /// </summary>
        public static string SifreOzeti(string sifre, byte[]? tuz = null)
        {
            // Without a salt, 16 random bytes are drawn, so each call gives a different string: 24
            // base64 characters of salt, a colon and 44 characters of the 32-byte hash, 69
            // characters in total.
            tuz ??= RandomNumberGenerator.GetBytes(16);
            var ozet = Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, 100_000, HashAlgorithmName.SHA256, 32);
            return $"{Convert.ToBase64String(tuz)}:{Convert.ToBase64String(ozet)}";
        }

        public static bool SifreDogrula(string sifre, string? kayitliOzet)
        {
            var parcalar = kayitliOzet?.Split(':') ?? Array.Empty<string>();
            // Base64 never contains a colon, so a well-formed record splits into exactly two
            // parts.
            if (parcalar.Length != 2) return false;
            // The stored salt is reused to rebuild the full string. FixedTimeEquals returns false
            // on any difference in length.
            return CryptographicOperations.FixedTimeEquals(
                System.Text.Encoding.ASCII.GetBytes(SifreOzeti(sifre, Convert.FromBase64String(parcalar[0]))),
                System.Text.Encoding.ASCII.GetBytes(kayitliOzet!));
        }

        public void Logout()
        {
            _currentUser = null;
        }
    }
}
