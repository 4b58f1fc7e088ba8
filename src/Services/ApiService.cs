/*
 * Wraps the HTTP calls the app makes to its counting server: login, reachability checks, downloads
 * of users, depots, stocks and barcodes, fetching a document number and posting count rows. Most
 * methods read the server address from SettingsService.LoadSettingsAsync on every call. The three
 * posting methods instead use _baseUrl, a copy taken in the constructor from the synchronous
 * GetSettings and replaced only through SetBaseUrl. Login, the connection tests and the posting
 * methods turn every exception into a result object or false, while the list downloads throw a
 * plain Exception instead.
 */
using Sayim.Models;
using Sayim.Models.Database;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace Sayim.Services
{
    public class ApiService
    {
        private readonly HttpClient _httpClient;
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Server address used only by KaydetSayimAsync, GetEvrakNoAsync and SendSayimSonucuAsync.
        /// It does not follow later changes to the saved settings unless SetBaseUrl is called.
        /// </summary>
        private string _baseUrl;

        public ApiService(HttpClient httpClient, SettingsService settingsService)
        {
            _httpClient = httpClient;
            _settingsService = settingsService;
            
            // Ayarları yükle
            var settings = _settingsService.GetSettings();
            // GetSettings reads the file synchronously and falls back to a new ApiSettings, so
            // when no settings file exists yet this holds whatever ApiUrl that default carries.
            _baseUrl = settings.ApiUrl;
        }

        public void SetBaseUrl(string baseUrl)
        {
            // Lets a caller bring the posting endpoints in line after the settings change; every
            // other method ignores this value.
            _baseUrl = baseUrl;
        }

        public async Task<LoginResponse> LoginAsync(string userName, string password)
        {
            // Never throws: a missing address, network errors and unreadable JSON all come back as
            // a LoginResponse with IsSuccess false and a Turkish message.
            try
            {
                // Ayarları yükle
                var settings = await _settingsService.LoadSettingsAsync();
                // Stops before any request is built when no address has been saved.
                if (string.IsNullOrEmpty(settings.ApiUrl))
                {
                    return new LoginResponse
                    {
                        IsSuccess = false,
                        Message = "API URL ayarlanmamış. Lütfen ayarları kontrol edin."
                    };
                }

                // The company code and working year from the settings travel in the same login
                // body as the credentials.
                var request = new LoginRequest
                {
                    UserName = userName,
                    Password = password,
                    FirmaKodu = settings.FirmaKodu,
                    CalismaYili = settings.CalismaYili
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(request),
                    Encoding.UTF8,
                    "application/json"
                );

                var response = await _httpClient.PostAsync($"{settings.ApiUrl}/api/auth/login", content);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseContent);
                    // A success status with an empty or JSON null body deserializes to null, which
                    // is replaced by a failure result rather than returned.
                    return loginResponse ?? new LoginResponse
                    {
                        IsSuccess = false,
                        Message = "Sunucudan geçersiz yanıt alındı."
                    };
                }

                // For error statuses only the status code is reported; the response body read
                // above is not inspected.
                return new LoginResponse
                {
                    IsSuccess = false,
                    Message = $"Giriş başarısız: {response.StatusCode}"
                };
            }
            catch (Exception ex)
            {
                return new LoginResponse
                {
                    IsSuccess = false,
                    Message = $"Giriş yapılırken bir hata oluştu: {ex.Message}"
                };
            }
        }

        public async Task<bool> TestConnectionAsync()
        {
            try
            {
                // API'nin çalıştığını kontrol et
                var settings = await _settingsService.LoadSettingsAsync();
                if (string.IsNullOrEmpty(settings.ApiUrl))
                {
                    return false;
                }

                // Reuses the users endpoint as a health probe, so it needs a valid address but no
                // separate test route.
                var response = await _httpClient.GetAsync($"{settings.ApiUrl}/api/Kullanicilar");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Requires the trimmed body to start with '[', so a 200 response that is not a
                    // JSON array, such as an HTML page, still counts as no connection.
                    return !string.IsNullOrEmpty(content) && content.Trim().StartsWith("[");
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> TestInternetConnectionAsync()
        {
            try
            {
                // Birden fazla test URL'si dene (HTTPS servisleri öncelikli)
                var testUrls = new[]
                {
                    "https://www.google.com",
                    "https://www.microsoft.com", 
                    "https://httpbin.org/get",
                    "http://www.google.com"
                };
                
                // One token covers the whole loop. Once 15 seconds have passed in total, each
                // remaining request is cancelled at once, its exception is caught below, and the
                // method ends with false.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15))) // 15 saniye timeout
                {
                    foreach (var testUrl in testUrls)
                    {
                        try
                        {
                            
                            // Addresses are tried in order and the first that answers ends the
                            // search. A 301 counts as reachable even though it is not a success
                            // code.
                            var response = await _httpClient.GetAsync(testUrl, cts.Token);
                            
                            // 200 OK veya kalıcı yönlendirme durumları başarılı
                            if (response.IsSuccessStatusCode || 
                                response.StatusCode == HttpStatusCode.MovedPermanently)
                            {
                                
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            // Bu URL çalışmadı, sonrakini dene
                            continue;
                        }
                    }
                    
                    // Reached only when every address threw or answered with some other status.
                    return false; // Hiçbir test URL'si çalışmadı
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<List<UserModel>> GetUsersAsync()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                var response = await _httpClient.GetAsync($"{settings.ApiUrl}/api/Kullanicilar");
                
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // A JSON null body yields null, which becomes an empty list, so callers get an
                    // empty list rather than null.
                    return JsonConvert.DeserializeObject<List<UserModel>>(content) ?? new List<UserModel>();
                }
                
                throw new Exception($"Kullanıcılar alınırken hata: {response.StatusCode}");
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the caught
                // message behind the same prefix, so callers see a single exception type and must
                // catch it.
                throw new Exception($"Kullanıcılar alınırken hata: {ex.Message}");
            }
        }

        public async Task<List<DepotModel>> GetDepotsAsync()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                var response = await _httpClient.GetAsync($"{settings.ApiUrl}/api/Depolar");
                
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Same handling as GetUsersAsync: a null result becomes an empty list, and
                    // anything else that goes wrong surfaces as a plain Exception.
                    return JsonConvert.DeserializeObject<List<DepotModel>>(content) ?? new List<DepotModel>();
                }
                
                throw new Exception($"Depolar alınırken hata: {response.StatusCode}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Depolar alınırken hata: {ex.Message}");
            }
        }

        public async Task<List<StockModel>> GetStocksAsync()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                
                // Timeout süresini 15 dakikaya çıkar (çok büyük veri seti için)
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(15)))
                {
                    // The 15-minute token applies only to this call. With the default completion
                    // option GetAsync waits for the full body, so the token bounds the download
                    // and the reading below works on buffered content. The client's own Timeout
                    // still applies, whichever ends first.
                    var response = await _httpClient.GetAsync($"{settings.ApiUrl}/api/Stoklar", cts.Token);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        // Deserializing through a JsonTextReader builds the list straight from the
                        // stream. It does not first turn the whole large response into one string.
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            var serializer = new Newtonsoft.Json.JsonSerializer();
                            var result = serializer.Deserialize<List<StockModel>>(jsonReader);
                            // A JSON null body yields null, which becomes an empty list.
                            return result ?? new List<StockModel>();
                        }
                    }
                    
                    throw new Exception($"Stoklar alınırken hata: {response.StatusCode}");
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from this token or from the client's timeout surfaces as
                // OperationCanceledException. This handler must precede the general one, so the
                // caller gets the timeout message instead of the raw cancellation text.
                throw new Exception("Stoklar alınırken zaman aşımı oluştu. Lütfen tekrar deneyin.");
            }
            catch (Exception ex)
            {
                // All other failures, including the status exception thrown above, are rewrapped
                // with the stock prefix.
                throw new Exception($"Stoklar alınırken hata: {ex.Message}");
            }
        }

        public async Task<List<BarcodeModel>> GetBarcodesAsync()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                
                // Timeout süresini 15 dakikaya çıkar (çok büyük veri seti için)
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(15)))
                {
                    // Same pattern as GetStocksAsync: one 15-minute token for the request,
                    // streamed deserialization and an empty list for a null body.
                    var response = await _httpClient.GetAsync($"{settings.ApiUrl}/api/Barkodlar", cts.Token);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var reader = new StreamReader(stream))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            var serializer = new Newtonsoft.Json.JsonSerializer();
                            var result = serializer.Deserialize<List<BarcodeModel>>(jsonReader);
                            return result ?? new List<BarcodeModel>();
                        }
                    }
                    
                    throw new Exception($"Barkodlar alınırken hata: {response.StatusCode}");
                }
            }
            catch (OperationCanceledException)
            {
                // Reports a timeout from either this token or the client's own timeout.
                throw new Exception("Barkodlar alınırken zaman aşımı oluştu. Lütfen tekrar deneyin.");
            }
            catch (Exception ex)
            {
                throw new Exception($"Barkodlar alınırken hata: {ex.Message}");
            }
        }

        public async Task<SayimSonucuResponse> KaydetSayimAsync(SayimSonucu sayimSonucu)
        {
            // Posts an already-built SayimSonucu. SendSayimSonucuAsync reaches the same endpoint
            // starting from a stored entity.
            try
            {
                var content = new StringContent(
                    JsonConvert.SerializeObject(sayimSonucu),
                    Encoding.UTF8,
                    "application/json"
                );

                // Uses _baseUrl rather than reloading settings, so the address is the one captured
                // in the constructor or set by the last SetBaseUrl call.
                var response = await _httpClient.PostAsync($"{_baseUrl}/api/kaydet/sayim", content);
                
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<SayimSonucuResponse>(responseContent);
                    return result ?? new SayimSonucuResponse 
                    { 
                        Basarili = false, 
                        Mesaj = "Yanıt alınamadı" 
                    };
                }
                else
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // Error bodies are parsed as the same response type so the server's own
                    // message is kept. An empty body gives null and the status-code fallback,
                    // while a non-JSON body makes Newtonsoft throw and ends in the catch below
                    // with a "Hata:" message.
                    var errorResult = JsonConvert.DeserializeObject<SayimSonucuResponse>(responseContent);
                    return errorResult ?? new SayimSonucuResponse 
                    { 
                        Basarili = false, 
                        Mesaj = $"HTTP Hatası: {response.StatusCode}" 
                    };
                }
            }
            catch (Exception ex)
            {
                return new SayimSonucuResponse 
                { 
                    Basarili = false, 
                    Mesaj = $"Hata: {ex.Message}" 
                };
            }
        }

        public async Task<EvrakNoAlResponse> GetEvrakNoAsync(int depoNo)
        {
            try
            {
                // The anonymous object serializes to a JSON object with the single property
                // depokodu, spelled in lower case as written, holding the depot number, for
                // example 5.
                var requestData = new { depokodu = depoNo };
                
                var content = new StringContent(
                    JsonConvert.SerializeObject(requestData),
                    System.Text.Encoding.UTF8,
                    "application/json"
                );
                
                var response = await _httpClient.PostAsync($"{_baseUrl}/api/evrakno-al", content);
                // The body is read before the status is checked so it can be quoted in the error
                // message.
                var responseContent = await response.Content.ReadAsStringAsync();
                
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<EvrakNoAlResponse>(responseContent);
                    // No fallback here: a success response whose body is empty or JSON null
                    // returns null, so callers must check for null as well as Basarili.
                    return result;
                }
                else
                {
                    return new EvrakNoAlResponse
                    {
                        Basarili = false,
                        Mesaj = $"HTTP {response.StatusCode}: {responseContent}"
                    };
                }
            }
            catch (Exception ex)
            {
                return new EvrakNoAlResponse
                {
                    Basarili = false,
                    Mesaj = $"Hata: {ex.Message}"
                };
            }
        }

        public async Task<SayimSonucuResponse> SendSayimSonucuAsync(SayimSonucuEntity sayimSonucu)
        {
            // The entity keeps the GUID as a string and the user fields as other types, so they
            // are converted here. If Guid.Parse cannot read the string it throws FormatException,
            // and the catch turns that into a failed response before any request is sent.
            try
            {
                // Entity'den DTO'ya dönüştür
                var sayimDto = new SayimSonucu
                {
                    SymGuid = Guid.Parse(sayimSonucu.SymGuid),
                    SymCreateUser = sayimSonucu.SymCreateUser.ToString(),
                    SymLastupUser = sayimSonucu.SymLastupUser.ToString(),
                    SymTarihi = sayimSonucu.SymTarihi,
                    SymDepono = sayimSonucu.SymDepono,
                    SymEvrakno = sayimSonucu.SymEvrakno,
                    SymSatirno = sayimSonucu.SymSatirno,
                    SymStokkodu = sayimSonucu.SymStokkodu,
                    SymRafkodu = sayimSonucu.SymRafkodu,
                    SymMiktar1 = sayimSonucu.SymMiktar1,
                    SymBirimPntr = sayimSonucu.SymBirimPntr,
                    SymBarkod = sayimSonucu.SymBarkod
                };

                // Posts to the same endpoint as KaydetSayimAsync and also builds the URL from
                // _baseUrl.
                var json = JsonConvert.SerializeObject(sayimDto);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync($"{_baseUrl}/api/kaydet/sayim", content);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<SayimSonucuResponse>(responseContent);
                    // As with GetEvrakNoAsync, a success with an empty or null body yields null
                    // rather than a failure object.
                    return result;
                }
                else
                {
                    // Error statuses put the raw response body into the message instead of parsing
                    // it as KaydetSayimAsync does.
                    return new SayimSonucuResponse
                    {
                        Basarili = false,
                        Mesaj = $"HTTP {response.StatusCode}: {responseContent}"
                    };
                }
            }
            catch (Exception ex)
            {
                return new SayimSonucuResponse
                {
                    Basarili = false,
                    Mesaj = $"Hata: {ex.Message}"
                };
            }
        }
    }
}
