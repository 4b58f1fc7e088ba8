/*
 * Keeps ApiSettings as indented JSON in the app data directory and holds the last loaded or saved
 * instance in memory, so later reads return that same object. A one-slot semaphore serializes the
 * async load and save, while GetSettings and ClearCache touch the cache without it. Remembered
 * passwords are kept in SecureStorage under the RememberedPassword key rather than in the file.
 * LoadLoginInfoAsync moves any password still found in the file over to SecureStorage.
 */
using Sayim.Models;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Sayim.Services
{
    public class SettingsService
    {
        private const string SettingsFileName = "api_settings.json";
        private const string RememberedPasswordKey = nameof(ApiSettings.RememberedPassword);
        private readonly string _settingsPath;
        private ApiSettings _cachedSettings;
        /// <summary>
        /// Not reentrant: code already holding it must not call LoadSettingsAsync or
        /// SaveSettingsAsync. This is why the login-info methods call those two one after the other
        /// and never nest them.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public SettingsService()
        {
            _settingsPath = Path.Combine(FileSystem.AppDataDirectory, SettingsFileName);
        }

        public async Task<ApiSettings> LoadSettingsAsync()
        {
            await _semaphore.WaitAsync();
            try
            {
                // Returns the shared instance itself, so a caller that changes its properties
                // changes the cache before anything is saved.
                if (_cachedSettings != null)
                {
                    return _cachedSettings;
                }

                if (File.Exists(_settingsPath))
                {
                    var json = await File.ReadAllTextAsync(_settingsPath);
                    _cachedSettings = JsonSerializer.Deserialize<ApiSettings>(json);
                }

                if (_cachedSettings == null)
                {
                    _cachedSettings = new ApiSettings();
                }

                return _cachedSettings;
            }
            catch (Exception)
            {
                // An unreadable or malformed file leaves defaults cached, and the file is not read
                // again until ClearCache is called.
                _cachedSettings = new ApiSettings();
                return _cachedSettings;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task SaveSettingsAsync(ApiSettings settings)
        {
            await _semaphore.WaitAsync();
            try
            {
                var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
                {
                    WriteIndented = true
                });

                await File.WriteAllTextAsync(_settingsPath, json);
                // The cache is replaced only after the write succeeds. A failed write keeps the
                // previous cache and rethrows to the caller.
                _cachedSettings = settings;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public bool SettingsExist()
        {
            return File.Exists(_settingsPath);
        }

        public ApiSettings GetSettings()
        {
            // Runs without the semaphore. Only a successful read is cached; with no file or a bad
            // one, a fresh default is returned on each call and is not kept.
            if (_cachedSettings == null)
            {
                // Synchronous olarak dosyayı okumaya çalış
                try
                {
                    if (File.Exists(_settingsPath))
                    {
                        var json = File.ReadAllText(_settingsPath);
                        _cachedSettings = JsonSerializer.Deserialize<ApiSettings>(json);
                    }
                }
                catch (Exception)
                {
                }
            }
            
            return _cachedSettings ?? new ApiSettings();
        }

        public void ClearCache()
        {
            _cachedSettings = null;
        }

        public async Task SaveLoginInfoAsync(string userName, string password, bool rememberMe)
        {
            try
            {
                // The loaded object is the cached instance, so these edits reach the cache at
                // once, even if the save below fails.
                var settings = await LoadSettingsAsync() ?? new ApiSettings();
                settings.RememberedUserName = rememberMe ? userName : string.Empty;
                // The password is never written to the file. It goes to SecureStorage only when
                // rememberMe is set and the password is non-empty; otherwise any stored one is
                // removed.
                settings.RememberedPassword = string.Empty;
                settings.RememberMe = rememberMe;

                if (rememberMe && !string.IsNullOrEmpty(password))
                {
                    await SecureStorage.Default.SetAsync(RememberedPasswordKey, password);
                }
                else
                {
                    SecureStorage.Default.Remove(RememberedPasswordKey);
                }

                // Any failure, including from SecureStorage or the save, is swallowed, so a caller
                // cannot tell whether the info was kept.
                await SaveSettingsAsync(settings);
            }
            catch (Exception)
            {
            }
        }

        public async Task<LoginModel> LoadLoginInfoAsync()
        {
            try
            {
                var settings = await LoadSettingsAsync() ?? new ApiSettings();
                var password = await SecureStorage.Default.GetAsync(RememberedPasswordKey);

                // When SecureStorage is empty but the file still holds a password, the password is
                // moved into SecureStorage and blanked in the saved file, so the move happens only
                // once.
                if (string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(settings.RememberedPassword))
                {
                    password = settings.RememberedPassword;
                    await SecureStorage.Default.SetAsync(RememberedPasswordKey, password);
                    settings.RememberedPassword = string.Empty;
                    await SaveSettingsAsync(settings);
                }

                return new LoginModel
                {
                    UserName = settings.RememberedUserName ?? string.Empty,
                    Password = password ?? string.Empty,
                    RememberMe = settings.RememberMe
                };
            }
            catch (Exception)
            {
                // Any failure yields an empty LoginModel, which the caller cannot tell apart from
                // having nothing remembered.
                return new LoginModel();
            }
        }
    }
}
