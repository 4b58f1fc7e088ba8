/*
 * Keeps a local SQLite copy of users, depots, stock cards and barcodes, plus count results and a
 * log of sent batches, all on one connection opened in the constructor. The constructor creates
 * every table before any other call can run. The four master-data lists are replaced wholesale:
 * each Save method empties its table and reinserts the given list, stamping rows with the current
 * time, and GetLastSyncTime reports the oldest of those per-table stamps. Count results are added
 * row by row, numbered through GetNextEvrakNoAsync and GetNextSatirNoAsync, flagged as sent and
 * then purged. Master-data Save and Get methods rethrow failures wrapped in a new Exception, while
 * most other methods return 0, false, null or an empty list instead.
 */
using SQLite;
using Sayim.Models.Database;
using Sayim.Models;

namespace Sayim.Services
{
    public class SQLiteService
    {
        /// <summary>
        /// The single connection shared by every method, including the work queued through
        /// Task.Run, so calls from different threads all go through this one object.
        /// </summary>
        private readonly SQLiteConnection _database;
        /// <summary>
        /// Kept after construction so GetTotalDataSize can measure the database file on disk.
        /// </summary>
        private readonly string _databasePath;

        /// <summary>
        /// Builds the file path under the app data directory, opens the connection, which creates
        /// the file if it is absent, and then ensures the tables exist, so an instance is ready for
        /// queries as soon as it is built.
        /// </summary>
        public SQLiteService()
        {
            _databasePath = Path.Combine(FileSystem.AppDataDirectory, "SayimDatabase.db3");
            _database = new SQLiteConnection(_databasePath);
            CreateTables();
        }

        /// <summary>
        /// Registers every entity type with the connection so queries on any of them find a table.
        /// Any exception is caught here, so the constructor still finishes even if a table cannot
        /// be created.
        /// </summary>
        private void CreateTables()
        {
            try
            {
                
                // CreateTable creates each table only when it does not yet exist, so running this
                // on every start leaves stored rows in place.
                _database.CreateTable<UserEntity>();
                _database.CreateTable<DepotEntity>();
                _database.CreateTable<StockEntity>();
                _database.CreateTable<BarcodeEntity>();
                _database.CreateTable<InventoryEntity>();
                _database.CreateTable<InventoryItemEntity>();
                _database.CreateTable<SayimSonucuEntity>();
                _database.CreateTable<GonderilenVerilerEntity>();
            }
            catch (Exception ex)
            {
                // Hata durumunda devam et
            }
        }

        // User İşlemleri
        public async Task SaveUsersAsync(List<UserModel> users)
        {
            try
            {
                // Replaces the whole user table with the given list on a worker thread; the caller
                // awaits completion.
                await Task.Run(() =>
                {
                    // Emptying first gives replace semantics: a user missing from the new list
                    // disappears locally, and reinserting the same list twice never leaves
                    // duplicates.
                    _database.DeleteAll<UserEntity>();
                    // Every row gets the same kind of stamp, the local time at save, which
                    // GetLastSyncTime later reads; Id is not copied from the model, so the
                    // database assigns fresh ones.
                    var entities = users.Select(u => new UserEntity
                    {
                        KullaniciAdi = u.KullaniciAdi,
                        // Şifre düz metin olarak değil, tuzlu özeti olarak saklanır
                        Sifre = UserService.SifreOzeti(u.Sifre ?? string.Empty),
                        MikroKullaniciNo = u.MikroKullaniciNo,
                        Aktif = u.Aktif,
                        DepolarStr = u.DepolarStr,
                        OlusturmaTarihi = u.OlusturmaTarihi,
                        SonGirisTarihi = u.SonGirisTarihi,
                        LastSyncTime = DateTime.Now
                    }).ToList();
                    
                    // Inserts the mapped list in one call; an empty input list leaves the table
                    // empty.
                    _database.InsertAll(entities);
                });
            }
            catch (Exception ex)
            {
                // The caller receives a plain Exception whose message is the prefix followed by
                // the original message.
                throw new Exception($"Kullanıcılar kaydedilirken hata: {ex.Message}");
            }
        }

        public async Task<List<UserModel>> GetUsersAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Reads every user row into memory and maps it back to the model type,
                    // including the database Id.
                    var entities = _database.Table<UserEntity>().ToList();
                    // Sifre carries whatever SaveUsersAsync stored, the output of
                    // UserService.SifreOzeti, so anything comparing a typed password must compare
                    // in that same form.
                    return entities.Select(e => new UserModel
                    {
                        Id = e.Id,
                        KullaniciAdi = e.KullaniciAdi,
                        Sifre = e.Sifre,
                        MikroKullaniciNo = e.MikroKullaniciNo,
                        Aktif = e.Aktif,
                        DepolarStr = e.DepolarStr,
                        OlusturmaTarihi = e.OlusturmaTarihi,
                        SonGirisTarihi = e.SonGirisTarihi
                    }).ToList();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Kullanıcılar yüklenirken hata: {ex.Message}");
            }
        }

        public int GetUserCount()
        {
            try
            {
                // Returns 0 both for an empty table and for any failure, so the result alone
                // cannot tell the two apart.
                return _database.Table<UserEntity>().Count();
            }
            catch
            {
                return 0;
            }
        }

        // Depot İşlemleri
        public async Task SaveDepotsAsync(List<DepotModel> depots)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Same replace-all pattern as users: the depot table is emptied and refilled
                    // with the given list, without a transaction around the two steps.
                    _database.DeleteAll<DepotEntity>();
                    var entities = depots.Select(d => new DepotEntity
                    {
                        DepNo = d.DepNo,
                        DepAdi = d.DepAdi,
                        LastSyncTime = DateTime.Now
                    }).ToList();
                    
                    _database.InsertAll(entities);
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Depolar kaydedilirken hata: {ex.Message}");
            }
        }

        public async Task<List<DepotModel>> GetDepotsAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    var entities = _database.Table<DepotEntity>().ToList();
                    // Only the number and name survive the round trip; the sync stamp stays in the
                    // table.
                    return entities.Select(e => new DepotModel
                    {
                        DepNo = e.DepNo,
                        DepAdi = e.DepAdi
                    }).ToList();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Depolar yüklenirken hata: {ex.Message}");
            }
        }

        public int GetDepotCount()
        {
            try
            {
                // Counts depot rows, or returns 0 on any failure.
                return _database.Table<DepotEntity>().Count();
            }
            catch
            {
                return 0;
            }
        }

        // Stock İşlemleri
        public async Task SaveStocksAsync(List<StockModel> stocks)
        {
            try
            {
                // The delete and all inserts run in one transaction, so a failure outside the
                // per-row inserts rolls the table back to its previous contents.
                await Task.Run(() =>
                {
                    // Transaction başlat
                    _database.BeginTransaction();
                    
                    try
                    {
                        // Eski stokları sil
                        _database.DeleteAll<StockEntity>();

                        // 1000'lik gruplar halinde ekle
                        var stockBatches = stocks.Select((stock, index) => new { stock, index })
                                                .GroupBy(x => x.index / 1000) // 1000'lik gruplar
                                                .Select(g => g.Select(x => x.stock).ToList())
                                                .ToList();

                        // Each group holds up to 1000 consecutive items: index / 1000 puts items
                        // 0–999 in group 0 and 1000–1999 in group 1. For example, 2500 stocks give
                        // groups of 1000, 1000 and 500, all still inside the same transaction.
                        foreach (var stockBatch in stockBatches)
                        {
                            // Copies every field one to one from the model, adding the local time
                            // as the sync stamp.
                            var entities = stockBatch.Select(s => new StockEntity
                            {
                                StoKod = s.StoKod,
                                StoIsim = s.StoIsim,
                                StoKisaIsmi = s.StoKisaIsmi,
                                StoYabanciIsim = s.StoYabanciIsim,
                                StoSatCariKod = s.StoSatCariKod,
                                StoCins = s.StoCins,
                                StoDovizCinsi = s.StoDovizCinsi,
                                StoDetayTakip = s.StoDetayTakip,
                                StoBirim1Ad = s.StoBirim1Ad,
                                StoBirim1Katsayi = s.StoBirim1Katsayi,
                                StoBirim1Agirlik = s.StoBirim1Agirlik,
                                StoBirim1En = s.StoBirim1En,
                                StoBirim1Boy = s.StoBirim1Boy,
                                StoBirim1Yukseklik = s.StoBirim1Yukseklik,
                                StoBirim1Dara = s.StoBirim1Dara,
                                StoBirim2Ad = s.StoBirim2Ad,
                                StoBirim2Katsayi = s.StoBirim2Katsayi,
                                StoBirim2Agirlik = s.StoBirim2Agirlik,
                                StoBirim2En = s.StoBirim2En,
                                StoBirim2Boy = s.StoBirim2Boy,
                                StoBirim2Yukseklik = s.StoBirim2Yukseklik,
                                StoBirim2Dara = s.StoBirim2Dara,
                                StoBirim3Ad = s.StoBirim3Ad,
                                StoBirim3Katsayi = s.StoBirim3Katsayi,
                                StoBirim3Agirlik = s.StoBirim3Agirlik,
                                StoBirim3En = s.StoBirim3En,
                                StoBirim3Boy = s.StoBirim3Boy,
                                StoBirim3Yukseklik = s.StoBirim3Yukseklik,
                                StoBirim3Dara = s.StoBirim3Dara,
                                StoBirim4Ad = s.StoBirim4Ad,
                                StoBirim4Katsayi = s.StoBirim4Katsayi,
                                StoBirim4Agirlik = s.StoBirim4Agirlik,
                                StoBirim4En = s.StoBirim4En,
                                StoBirim4Boy = s.StoBirim4Boy,
                                StoBirim4Yukseklik = s.StoBirim4Yukseklik,
                                StoBirim4Dara = s.StoBirim4Dara,
                                StoMinStok = s.StoMinStok,
                                StoSiparisStok = s.StoSiparisStok,
                                StoMaxStok = s.StoMaxStok,
                                StoVerSipBirim = s.StoVerSipBirim,
                                StoAlSipBirim = s.StoAlSipBirim,
                                StoSiparisSure = s.StoSiparisSure,
                                StoPerakendeVergi = s.StoPerakendeVergi,
                                StoToptanVergi = s.StoToptanVergi,
                                StoYerKod = s.StoYerKod,
                                StoKategoriKodu = s.StoKategoriKodu,
                                StoUrunSorkod = s.StoUrunSorkod,
                                StoAltgrupKod = s.StoAltgrupKod,
                                StoAnagrupKod = s.StoAnagrupKod,
                                StoUreticiKodu = s.StoUreticiKodu,
                                StoSektorKodu = s.StoSektorKodu,
                                StoReyonKodu = s.StoReyonKodu,
                                StoMarkaKodu = s.StoMarkaKodu,
                                StoBedenKodu = s.StoBedenKodu,
                                StoRenkKodu = s.StoRenkKodu,
                                StoModelKodu = s.StoModelKodu,
                                StoSezonKodu = s.StoSezonKodu,
                                StoHammaddeKodu = s.StoHammaddeKodu,
                                StoKalkonKodu = s.StoKalkonKodu,
                                StoYerliYabanci = s.StoYerliYabanci,
                                StoMensei = s.StoMensei,
                                LastSyncTime = DateTime.Now
                            }).ToList();
                            
                            // Her entity'yi tek tek ekle ki duplicate kontrolü yapılabilsin
                            foreach (var entity in entities)
                            {
                                // Each row is inserted on its own so a row whose insert throws is
                                // dropped and the loop carries on; that exception never reaches
                                // the transaction-level catch.
                                try
                                {
                                    _database.Insert(entity);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        
                        // Commit only after all groups are processed; nothing becomes visible to
                        // other readers of the file before this point.
                        _database.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the delete and any inserts made so far, then passes the exception
                        // out to the wrapping catch below.
                        _database.Rollback();
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                // Callers see a plain Exception whose message starts with the stock-save prefix
                // and ends with the original message.
                throw new Exception($"Stoklar kaydedilirken hata: {ex.Message}");
            }
        }

        public async Task<List<StockModel>> GetStocksAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Loads the whole stock table into memory before mapping, so memory use grows
                    // with the number of stock cards.
                    var entities = _database.Table<StockEntity>().ToList();
                    return entities.Select(e => new StockModel
                    {
                        StoKod = e.StoKod,
                        StoIsim = e.StoIsim,
                        StoKisaIsmi = e.StoKisaIsmi,
                        StoYabanciIsim = e.StoYabanciIsim,
                        StoSatCariKod = e.StoSatCariKod,
                        StoCins = e.StoCins,
                        StoDovizCinsi = e.StoDovizCinsi,
                        StoDetayTakip = e.StoDetayTakip,
                        StoBirim1Ad = e.StoBirim1Ad,
                        StoBirim1Katsayi = e.StoBirim1Katsayi,
                        StoBirim1Agirlik = e.StoBirim1Agirlik,
                        StoBirim1En = e.StoBirim1En,
                        StoBirim1Boy = e.StoBirim1Boy,
                        StoBirim1Yukseklik = e.StoBirim1Yukseklik,
                        StoBirim1Dara = e.StoBirim1Dara,
                        StoBirim2Ad = e.StoBirim2Ad,
                        StoBirim2Katsayi = e.StoBirim2Katsayi,
                        StoBirim2Agirlik = e.StoBirim2Agirlik,
                        StoBirim2En = e.StoBirim2En,
                        StoBirim2Boy = e.StoBirim2Boy,
                        StoBirim2Yukseklik = e.StoBirim2Yukseklik,
                        StoBirim2Dara = e.StoBirim2Dara,
                        StoBirim3Ad = e.StoBirim3Ad,
                        StoBirim3Katsayi = e.StoBirim3Katsayi,
                        StoBirim3Agirlik = e.StoBirim3Agirlik,
                        StoBirim3En = e.StoBirim3En,
                        StoBirim3Boy = e.StoBirim3Boy,
                        StoBirim3Yukseklik = e.StoBirim3Yukseklik,
                        StoBirim3Dara = e.StoBirim3Dara,
                        StoBirim4Ad = e.StoBirim4Ad,
                        StoBirim4Katsayi = e.StoBirim4Katsayi,
                        StoBirim4Agirlik = e.StoBirim4Agirlik,
                        StoBirim4En = e.StoBirim4En,
                        StoBirim4Boy = e.StoBirim4Boy,
                        StoBirim4Yukseklik = e.StoBirim4Yukseklik,
                        StoBirim4Dara = e.StoBirim4Dara,
                        StoMinStok = e.StoMinStok,
                        StoSiparisStok = e.StoSiparisStok,
                        StoMaxStok = e.StoMaxStok,
                        StoVerSipBirim = e.StoVerSipBirim,
                        StoAlSipBirim = e.StoAlSipBirim,
                        StoSiparisSure = e.StoSiparisSure,
                        StoPerakendeVergi = e.StoPerakendeVergi,
                        StoToptanVergi = e.StoToptanVergi,
                        StoYerKod = e.StoYerKod,
                        StoKategoriKodu = e.StoKategoriKodu,
                        StoUrunSorkod = e.StoUrunSorkod,
                        StoAltgrupKod = e.StoAltgrupKod,
                        StoAnagrupKod = e.StoAnagrupKod,
                        StoUreticiKodu = e.StoUreticiKodu,
                        StoSektorKodu = e.StoSektorKodu,
                        StoReyonKodu = e.StoReyonKodu,
                        StoMarkaKodu = e.StoMarkaKodu,
                        StoBedenKodu = e.StoBedenKodu,
                        StoRenkKodu = e.StoRenkKodu,
                        StoModelKodu = e.StoModelKodu,
                        StoSezonKodu = e.StoSezonKodu,
                        StoHammaddeKodu = e.StoHammaddeKodu,
                        StoKalkonKodu = e.StoKalkonKodu,
                        StoYerliYabanci = e.StoYerliYabanci,
                        StoMensei = e.StoMensei
                    }).ToList();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Stoklar yüklenirken hata: {ex.Message}");
            }
        }

        public int GetStockCount()
        {
            try
            {
                // Counts stock rows, or returns 0 on any failure.
                return _database.Table<StockEntity>().Count();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }


        // Barcode İşlemleri
        public async Task SaveBarcodesAsync(List<BarcodeModel> barcodes)
        {
            try
            {
                // Mirrors SaveStocksAsync: delete, grouped per-row inserts and commit all happen
                // inside one transaction on a worker thread.
                await Task.Run(() =>
                {
                    // Transaction içinde işlem yap
                    _database.BeginTransaction();

                    try
                    {
                        // Eski barkodları sil
                        _database.DeleteAll<BarcodeEntity>();

                        // 1000'lik gruplar halinde ekle
                        var barcodeBatches = barcodes.Select((barcode, index) => new { barcode, index })
                                                    .GroupBy(x => x.index / 1000) // 1000'lik gruplar
                                                    .Select(g => g.Select(x => x.barcode).ToList())
                                                    .ToList();

                        foreach (var barcodeBatch in barcodeBatches)
                        {
                            // BarHarUid is a nullable Guid in the model but is stored as text; a
                            // null Guid becomes a null column value.
                            var entities = barcodeBatch.Select(b => new BarcodeEntity
                            {
                                BarKodu = b.BarKodu,
                                BarStokkodu = b.BarStokkodu,
                                BarPartikodu = b.BarPartikodu,
                                BarLotno = b.BarLotno,
                                BarSerinoVeyaBagkodu = b.BarSerinoVeyaBagkodu,
                                BarBarkodtipi = b.BarBarkodtipi,
                                BarIcerigi = b.BarIcerigi,
                                BarBirimpntr = b.BarBirimpntr,
                                BarMaster = b.BarMaster,
                                BarBedenpntr = b.BarBedenpntr,
                                BarRenkpntr = b.BarRenkpntr,
                                BarBaglantitipi = b.BarBaglantitipi,
                                BarHarUid = b.BarHarUid?.ToString(),
                                BarAsortitanimkodu = b.BarAsortitanimkodu,
                                LastSyncTime = DateTime.Now
                            }).ToList();
                            
                            // Her entity'yi tek tek ekle ki duplicate kontrolü yapılabilsin
                            foreach (var entity in entities)
                            {
                                try
                                {
                                    // An insert that throws skips only this barcode; the remaining
                                    // rows and the commit go ahead.
                                    _database.Insert(entity);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        // Makes the emptied and refilled barcode table visible as one change.
                        _database.Commit();
                    }
                    catch (Exception ex)
                    {
                        _database.Rollback();
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Barkodlar kaydedilirken hata: {ex.Message}");
            }
        }

        public async Task<List<BarcodeModel>> GetBarcodesAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    var entities = _database.Table<BarcodeEntity>().ToList();
                    // The stored text is turned back into a Guid: null or empty text gives null,
                    // and text that Guid.Parse rejects throws, which ends up in the wrapped
                    // exception below.
                    return entities.Select(e => new BarcodeModel
                    {
                        BarKodu = e.BarKodu,
                        BarStokkodu = e.BarStokkodu,
                        BarPartikodu = e.BarPartikodu,
                        BarLotno = e.BarLotno,
                        BarSerinoVeyaBagkodu = e.BarSerinoVeyaBagkodu,
                        BarBarkodtipi = e.BarBarkodtipi,
                        BarIcerigi = e.BarIcerigi,
                        BarBirimpntr = e.BarBirimpntr,
                        BarMaster = e.BarMaster,
                        BarBedenpntr = e.BarBedenpntr,
                        BarRenkpntr = e.BarRenkpntr,
                        BarBaglantitipi = e.BarBaglantitipi,
                        BarHarUid = string.IsNullOrEmpty(e.BarHarUid) ? null : Guid.Parse(e.BarHarUid),
                        BarAsortitanimkodu = e.BarAsortitanimkodu
                    }).ToList();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Barkodlar yüklenirken hata: {ex.Message}");
            }
        }

        public int GetBarcodeCount()
        {
            try
            {
                return _database.Table<BarcodeEntity>().Count();
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        // Genel Sync İşlemleri
        public DateTime? GetLastSyncTime()
        {
            try
            {
                // Takes the newest stamp in each of the four master-data tables; any exception
                // along the way makes the method return null.
                var lastUserSync = _database.Table<UserEntity>().Max(u => u.LastSyncTime);
                var lastDepotSync = _database.Table<DepotEntity>().Max(d => d.LastSyncTime);
                var lastStockSync = _database.Table<StockEntity>().Max(s => s.LastSyncTime);
                var lastBarcodeSync = _database.Table<BarcodeEntity>().Max(b => b.LastSyncTime);

                // DateTime.MinValue is treated as "no stamp" and dropped, so a table whose newest
                // value is the default date does not decide the result.
                var syncTimes = new[] { lastUserSync, lastDepotSync, lastStockSync, lastBarcodeSync }
                    .Where(t => t != DateTime.MinValue).ToArray();

                // Returns the oldest of the per-table newest stamps, i.e. the table refreshed
                // longest ago. Example: users 10:00, depots 10:00, stocks 09:58, barcodes 09:59
                // give 09:58; if every value was filtered out, the result is null.
                return syncTimes.Any() ? syncTimes.Min() : null;
            }
            catch
            {
                // Any failure, including one raised by a Max call, is reported as "never synced".
                return null;
            }
        }

        public async Task ClearAllDataAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    // Empties the four master-data tables one after another with no transaction,
                    // so a failure part way leaves the earlier tables already emptied; count
                    // results and the sent log are not touched.
                    _database.DeleteAll<UserEntity>();
                    _database.DeleteAll<DepotEntity>();
                    _database.DeleteAll<StockEntity>();
                    _database.DeleteAll<BarcodeEntity>();
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Veriler temizlenirken hata: {ex.Message}");
            }
        }

        public async Task DeleteAllTablesAsync()
        {
            try
            {
                // Unlike ClearAllDataAsync this keeps users but also removes count results and the
                // sent-data log, all inside one transaction.
                await Task.Run(() =>
                {
                    // Kullanıcılar hariç tablolardaki verileri sil
                    _database.BeginTransaction();
                    
                    try
                    {
                        // Sıralı silme (foreign key constraints olabilir)
                        _database.DeleteAll<SayimSonucuEntity>(); // Sayım sonuçları da siliniyor
                        _database.DeleteAll<BarcodeEntity>();
                        _database.DeleteAll<StockEntity>();
                        _database.DeleteAll<DepotEntity>();
                        _database.DeleteAll<GonderilenVerilerEntity>();
                        
                        
                        // All five deletions become visible together; none of them are kept unless
                        // every one succeeded.
                        _database.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Restores all five tables and passes the error on to be wrapped with the
                        // table-deletion prefix.
                        _database.Rollback();
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                throw new Exception($"Tüm tablolar silinirken hata: {ex.Message}");
            }
        }

        public long GetTotalDataSize()
        {
            try
            {
                // Reports the size in bytes of the database file itself, or 0 when the file is
                // missing or cannot be read.
                var fileInfo = new FileInfo(_databasePath);
                return fileInfo.Exists ? fileInfo.Length : 0;
            }
            catch
            {
                return 0;
            }
        }

        // Sayım Sonucu İşlemleri
        public async Task<int> SaveSayimSonucuAsync(SayimSonucuEntity sayimSonucu)
        {
            try
            {
                // A null argument returns 0 without touching the database, the same value a failed
                // insert yields.
                if (sayimSonucu == null)
                {
                    return 0;
                }
                
                // The field is set in the constructor, so this branch only matters if construction
                // left it null.
                if (_database == null)
                {
                    return 0;
                }
                
                return await Task.Run(() => 
                {
                    try
                    {
                        // Returns Insert's row count, so 1 means the row was stored and 0 from
                        // this method means nothing was saved.
                        return _database.Insert(sayimSonucu);
                    }
                    catch (Exception insertEx)
                    {
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure, including the rethrown insert error, is reported as 0 rather than
                // an exception.
                return 0;
            }
        }

        public async Task<List<SayimSonucuEntity>> GetSayimSonuclariAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Returns every stored count result, sent or not, or an empty list on failure.
                    return _database.Table<SayimSonucuEntity>().ToList();
                });
            }
            catch (Exception ex)
            {
                return new List<SayimSonucuEntity>();
            }
        }

        public async Task<List<SayimSonucuEntity>> GetGonderilmeyenSayimSonuclariAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Selects rows still waiting to be sent; rows flagged by
                    // MarkSayimSonuclariAsGonderildiAsync drop out of this list.
                    return _database.Table<SayimSonucuEntity>().Where(s => !s.Gonderildi).ToList();
                });
            }
            catch (Exception ex)
            {
                return new List<SayimSonucuEntity>();
            }
        }

        public async Task<bool> UpdateSayimSonucuAsync(SayimSonucuEntity sayimSonucu)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // True only when Update reports at least one changed row, so an entity whose
                    // key matches no row yields false.
                    return _database.Update(sayimSonucu) > 0;
                });
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<int> GetNextEvrakNoAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // The cast to int? makes Max return null on an empty table, which then becomes
                    // 0. Example: stored numbers 3 and 7 give 8; no rows give 1, as does any
                    // failure.
                    var maxEvrakNo = _database.Table<SayimSonucuEntity>()
                        .Max(s => (int?)s.SymEvrakno) ?? 0;
                    return maxEvrakNo + 1;
                });
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        public async Task<int> GetNextSatirNoAsync(int evrakNo)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var maxSatirNo = _database.Table<SayimSonucuEntity>()
                        .Where(s => s.SymEvrakno == evrakNo)
                        .Max(s => (int?)s.SymSatirno) ?? 0;
                    return maxSatirNo + 1;
                });
            }
            catch (Exception ex)
            {
                return 1;
            }
        }

        public async Task<bool> MarkSayimSonuclariAsGonderildiAsync(List<string> symGuids)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Each guid triggers its own lookup and update, with no transaction, so rows
                    // flagged before a failure stay flagged.
                    foreach (var guid in symGuids)
                    {
                        var sayimSonucu = _database.Table<SayimSonucuEntity>()
                            .FirstOrDefault(s => s.SymGuid == guid);
                        
                        // A guid with no matching row is skipped silently.
                        if (sayimSonucu != null)
                        {
                            sayimSonucu.Gonderildi = true;
                            _database.Update(sayimSonucu);
                        }
                    }
                    // True means the loop finished, not that any row matched; a null list throws
                    // inside the task and gives false.
                    return true;
                });
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<bool> DeleteGonderilenSayimSonuclariAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Removes every row already flagged as sent; false covers both "nothing to
                    // delete" and a failure.
                    return _database.Table<SayimSonucuEntity>()
                        .Where(s => s.Gonderildi)
                        .Delete() > 0;
                });
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<UserEntity> GetCurrentUserAsync(string kullaniciAdi)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Returns the stored entity, including the stored Sifre value, for an exact
                    // user-name match, or null if there is none or the query fails.
                    return _database.Table<UserEntity>().FirstOrDefault(u => u.KullaniciAdi == kullaniciAdi);
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<List<SayimSonucuEntity>> GetSayimSonuclariByEvrakNoAsync(int evrakNo)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Rows come back in line-number order so a document reads in the order its
                    // lines were numbered.
                    return _database.Table<SayimSonucuEntity>()
                        .Where(s => s.SymEvrakno == evrakNo)
                        .OrderBy(s => s.SymSatirno)
                        .ToList();
                });
            }
            catch (Exception ex)
            {
                return new List<SayimSonucuEntity>();
            }
        }

        public async Task<int> GetSayimSonucuCountByEvrakNoAsync(int evrakNo)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Counts the lines of one document, or returns 0 on failure.
                    return _database.Table<SayimSonucuEntity>()
                        .Where(s => s.SymEvrakno == evrakNo)
                        .Count();
                });
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public async Task<bool> DeleteSayimSonucuAsync(string guid)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // True when at least one row with that guid was deleted; an unknown guid and a
                    // failure both give false.
                    return _database.Table<SayimSonucuEntity>()
                        .Where(s => s.SymGuid == guid)
                        .Delete() > 0;
                });
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task<StockModel> GetStockByCodeAsync(string stokKodu)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Takes the first row whose code matches exactly; the comparison runs against
                    // the stored text as given.
                    var stockEntity = _database.Table<StockEntity>()
                        .FirstOrDefault(s => s.StoKod == stokKodu);

                    // A missing code returns null, the same value callers get when the query
                    // fails.
                    if (stockEntity == null)
                        return null;

                    return new StockModel
                    {
                        StoKod = stockEntity.StoKod,
                        StoIsim = stockEntity.StoIsim,
                        StoKisaIsmi = stockEntity.StoKisaIsmi,
                        StoYabanciIsim = stockEntity.StoYabanciIsim,
                        StoSatCariKod = stockEntity.StoSatCariKod,
                        StoCins = stockEntity.StoCins,
                        StoDovizCinsi = stockEntity.StoDovizCinsi,
                        StoDetayTakip = stockEntity.StoDetayTakip,
                        StoBirim1Ad = stockEntity.StoBirim1Ad,
                        StoBirim1Katsayi = stockEntity.StoBirim1Katsayi,
                        StoBirim1Agirlik = stockEntity.StoBirim1Agirlik,
                        StoBirim1En = stockEntity.StoBirim1En,
                        StoBirim1Boy = stockEntity.StoBirim1Boy,
                        StoBirim1Yukseklik = stockEntity.StoBirim1Yukseklik,
                        StoBirim1Dara = stockEntity.StoBirim1Dara,
                        StoBirim2Ad = stockEntity.StoBirim2Ad,
                        StoBirim2Katsayi = stockEntity.StoBirim2Katsayi,
                        StoBirim2Agirlik = stockEntity.StoBirim2Agirlik,
                        StoBirim2En = stockEntity.StoBirim2En,
                        StoBirim2Boy = stockEntity.StoBirim2Boy,
                        StoBirim2Yukseklik = stockEntity.StoBirim2Yukseklik,
                        StoBirim2Dara = stockEntity.StoBirim2Dara,
                        StoBirim3Ad = stockEntity.StoBirim3Ad,
                        StoBirim3Katsayi = stockEntity.StoBirim3Katsayi,
                        StoBirim3Agirlik = stockEntity.StoBirim3Agirlik,
                        StoBirim3En = stockEntity.StoBirim3En,
                        StoBirim3Boy = stockEntity.StoBirim3Boy,
                        StoBirim3Yukseklik = stockEntity.StoBirim3Yukseklik,
                        StoBirim3Dara = stockEntity.StoBirim3Dara,
                        StoBirim4Ad = stockEntity.StoBirim4Ad,
                        StoBirim4Katsayi = stockEntity.StoBirim4Katsayi,
                        StoBirim4Agirlik = stockEntity.StoBirim4Agirlik,
                        StoBirim4En = stockEntity.StoBirim4En,
                        StoBirim4Boy = stockEntity.StoBirim4Boy,
                        StoBirim4Yukseklik = stockEntity.StoBirim4Yukseklik,
                        StoBirim4Dara = stockEntity.StoBirim4Dara,
                        StoMinStok = stockEntity.StoMinStok,
                        StoSiparisStok = stockEntity.StoSiparisStok,
                        StoMaxStok = stockEntity.StoMaxStok,
                        StoVerSipBirim = stockEntity.StoVerSipBirim,
                        StoAlSipBirim = stockEntity.StoAlSipBirim,
                        StoSiparisSure = stockEntity.StoSiparisSure,
                        StoPerakendeVergi = stockEntity.StoPerakendeVergi,
                        StoToptanVergi = stockEntity.StoToptanVergi,
                        StoYerKod = stockEntity.StoYerKod,
                        StoKategoriKodu = stockEntity.StoKategoriKodu,
                        StoUrunSorkod = stockEntity.StoUrunSorkod,
                        StoAltgrupKod = stockEntity.StoAltgrupKod,
                        StoAnagrupKod = stockEntity.StoAnagrupKod,
                        StoUreticiKodu = stockEntity.StoUreticiKodu,
                        StoSektorKodu = stockEntity.StoSektorKodu,
                        StoReyonKodu = stockEntity.StoReyonKodu,
                        StoMarkaKodu = stockEntity.StoMarkaKodu,
                        StoBedenKodu = stockEntity.StoBedenKodu,
                        StoRenkKodu = stockEntity.StoRenkKodu,
                        StoModelKodu = stockEntity.StoModelKodu,
                        StoSezonKodu = stockEntity.StoSezonKodu,
                        StoHammaddeKodu = stockEntity.StoHammaddeKodu,
                        StoKalkonKodu = stockEntity.StoKalkonKodu,
                        StoYerliYabanci = stockEntity.StoYerliYabanci,
                        StoMensei = stockEntity.StoMensei
                    };
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // LastSyncTime'ı güncelle
        public async Task SetLastSyncTimeAsync(DateTime syncTime)
        {
            try
            {
                // Overwrites the sync stamp on every row of the four master-data tables with the
                // given time, so GetLastSyncTime afterwards returns this value for each non-empty
                // table.
                await Task.Run(() =>
                {
                    // Tüm tablolardaki LastSyncTime değerlerini güncelle
                    var usersList = _database.Table<UserEntity>().ToList();
                    // Rows are loaded into memory and updated one by one without a transaction, so
                    // the cost grows with table size and a failure leaves earlier rows already
                    // restamped.
                    foreach (var user in usersList)
                    {
                        user.LastSyncTime = syncTime;
                        _database.Update(user);
                    }
                    
                    var depotsList = _database.Table<DepotEntity>().ToList();
                    foreach (var depot in depotsList)
                    {
                        depot.LastSyncTime = syncTime;
                        _database.Update(depot);
                    }
                    
                    var stocksList = _database.Table<StockEntity>().ToList();
                    foreach (var stock in stocksList)
                    {
                        stock.LastSyncTime = syncTime;
                        _database.Update(stock);
                    }
                    
                    var barcodesList = _database.Table<BarcodeEntity>().ToList();
                    foreach (var barcode in barcodesList)
                    {
                        barcode.LastSyncTime = syncTime;
                        _database.Update(barcode);
                    }
                    
                });
            }
            catch (Exception ex)
            {
            }
        }

        // GonderilenVeriler İşlemleri
        public async Task SaveGonderilenVeriAsync(GonderilenVerilerModel gonderilenVeri)
        {
            try
            {
                await Task.Run(() =>
                {
                    // Copies the log fields from the model; Id is left for the database to assign.
                    var entity = new GonderilenVerilerEntity
                    {
                        EvrakNo = gonderilenVeri.EvrakNo,
                        DepoNo = gonderilenVeri.DepoNo,
                        DepoAdi = gonderilenVeri.DepoAdi,
                        SayimTarihi = gonderilenVeri.SayimTarihi,
                        GonderilmeTarihi = gonderilenVeri.GonderilmeTarihi,
                        StokSayisi = gonderilenVeri.StokSayisi,
                        GonderimDurumu = gonderilenVeri.GonderimDurumu,
                        HataMesaji = gonderilenVeri.HataMesaji
                    };
                    
                    _database.Insert(entity);
                });
            }
            catch (Exception ex)
            {
                // Unlike the master-data writers, the original exception propagates unchanged,
                // including the NullReferenceException from a null argument.
                throw;
            }
        }

        public async Task<List<GonderilenVerilerModel>> GetGonderilenVerilerAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Newest sends come first so the list reads from the latest send backwards.
                    var entities = _database.Table<GonderilenVerilerEntity>()
                        .OrderByDescending(g => g.GonderilmeTarihi)
                        .ToList();
                    
                    // Maps each row back to the model, keeping the database Id assigned on insert.
                    return entities.Select(e => new GonderilenVerilerModel
                    {
                        Id = e.Id,
                        EvrakNo = e.EvrakNo,
                        DepoNo = e.DepoNo,
                        DepoAdi = e.DepoAdi,
                        SayimTarihi = e.SayimTarihi,
                        GonderilmeTarihi = e.GonderilmeTarihi,
                        StokSayisi = e.StokSayisi,
                        GonderimDurumu = e.GonderimDurumu,
                        HataMesaji = e.HataMesaji
                    }).ToList();
                });
            }
            catch (Exception ex)
            {
                return new List<GonderilenVerilerModel>();
            }
        }

        public async Task<int> GetGonderilenVeriSayisiAsync()
        {
            try
            {
                return await Task.Run(() =>
                {
                    // Number of logged sends, or 0 on failure.
                    return _database.Table<GonderilenVerilerEntity>().Count();
                });
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        // GUID ile sayım sonucu getir
        public async Task<SayimSonucuEntity> GetSayimSonucuByGuidAsync(string guid)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // First count result with that guid, or null when none matches or the query
                    // fails.
                    return _database.Table<SayimSonucuEntity>()
                        .FirstOrDefault(s => s.SymGuid == guid);
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // Depo no ile depo bilgisi getir
        public async Task<DepotEntity> GetDepotByNoAsync(int depoNo)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // First depot with that number, returned as the entity rather than the model,
                    // or null when absent or on failure.
                    return _database.Table<DepotEntity>()
                        .FirstOrDefault(d => d.DepNo == depoNo);
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Closes and disposes the shared connection; the null checks only matter if construction
        /// left the field unset.
        /// </summary>
        public void Dispose()
        {
            _database?.Close();
            _database?.Dispose();
        }
    }
}
