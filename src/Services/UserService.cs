using System;
using System.Linq;
using System.Threading.Tasks;
using Sayim.Models;
using Sayim.Models.Database;

namespace Sayim.Services
{
    public class UserService
    {
        private readonly SQLiteService _sqliteService;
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
                var user = users.FirstOrDefault(u => u.KullaniciAdi == userName);

                if (user != null && user.Sifre == password)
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
            catch (Exception)
            {
                return false;
            }
        }

        public void Logout()
        {
            _currentUser = null;
        }
    }
}
