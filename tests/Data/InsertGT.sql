-- Źródłowa baza Insert GT dla testu importu: 2–3 wiersze na tabelę, tylko kolumny czytane przez definicje.
CREATE TABLE pd__Podmiot (pd_Id INT, pd_Regon VARCHAR(20), pd_Email VARCHAR(50), pd_NrBDO VARCHAR(20), pd_DataRejestracji DATETIME, pd_DataRozpDzial DATETIME, pd_Obraz IMAGE);
INSERT INTO pd__Podmiot VALUES (3, '123456785', 'biuro@zolw.pl', '000012345', '2015-03-02', '2015-04-01', NULL);
CREATE TABLE adr__Ewid (adr_Id INT, adr_IdObiektu INT, adr_TypAdresu INT, adr_Symbol VARCHAR(20), adr_Nazwa VARCHAR(50), adr_NazwaPelna VARCHAR(200), adr_NIP VARCHAR(20),
    adr_Ulica VARCHAR(60), adr_NrDomu VARCHAR(10), adr_NrLokalu VARCHAR(10), adr_Kod VARCHAR(10), adr_Miejscowosc VARCHAR(40), adr_Poczta VARCHAR(40), adr_Gmina VARCHAR(40),
    adr_Powiat VARCHAR(40), adr_IdPanstwo INT, adr_IdWojewodztwo INT, adr_Telefon VARCHAR(30), adr_Faks VARCHAR(30), adr_Skrytka VARCHAR(10), adr_NrEORI VARCHAR(20), adr_DataZmiany DATETIME);
INSERT INTO adr__Ewid VALUES
 (1, 3, 8, 'ZÓŁW', 'Żółw Sp. z o.o.', 'Przedsiębiorstwo Żółw Sp. z o.o.', '525-000-00-00', 'Długa', '5', '2', '00-950', 'Łódź', 'Łódź', 'Łódź', 'łódzki', 1, 1, '42 600 00 00', NULL, NULL, 'PL5250000000', '2024-01-10'),
 (2, 10, 1, 'KOWAL', 'Kowalski', 'Jan Kowalski Usługi', '7770001122', 'Śląska', '12', '', '30-001', 'Kraków', 'Kraków', 'Kraków', 'krakowski', 1, 2, '12 300 00 00', '', '', '', '2024-02-01'),
 (3, 11, 1, 'NOWAK', 'Nowak', 'Anna Nowak Hurt', '', 'Polna', '1', '', '60-001', 'Poznań', 'Poznań', 'Poznań', 'poznański', 1, 3, '', '', '', '', '2024-02-01'),
 (4, 10, 2, 'KOWAL', 'Kowalski', 'Jan Kowalski Usługi', '7770001122', 'Wąska', '3', '', '30-002', 'Kraków', 'Kraków', 'Kraków', 'krakowski', 1, 2, '12 300 00 02', '', '', '', '2024-02-01'),
 (5, 20, 3, NULL, 'Wiśniewski', NULL, NULL, 'Leśna', '7', '4', '90-001', 'Łódź', 'Łódź', 'Łódź', 'łódzki', 1, 1, '600100200', NULL, NULL, NULL, '2024-03-01'),
 (6, 30, 5, 'US-ŁÓDŹ', 'Urząd Skarbowy Łódź-Bałuty', 'Urząd Skarbowy Łódź-Bałuty', NULL, 'Zachodnia', '47', '', '91-066', 'Łódź', 'Łódź', 'Łódź', 'łódzki', 1, 1, NULL, NULL, NULL, NULL, '2024-01-01');
CREATE TABLE sl_Panstwo (pa_Id INT, pa_Nazwa VARCHAR(50), pa_KodPanstwaISO VARCHAR(3));
INSERT INTO sl_Panstwo VALUES (1, 'Polska', 'PL'), (2, 'Niemcy', 'DE');
CREATE TABLE sl_Wojewodztwo (woj_Id INT, woj_Nazwa VARCHAR(30));
INSERT INTO sl_Wojewodztwo VALUES (1, 'łódzkie'), (2, 'małopolskie'), (3, 'wielkopolskie');
CREATE TABLE vat_MetodaRozl (mv_IdObiektu INT, mv_Metoda INT);
INSERT INTO vat_MetodaRozl VALUES (3, 0);
CREATE TABLE kh__Kontrahent (kh_Id INT, kh_Symbol VARCHAR(20), kh_Rodzaj INT, kh_Zablokowany BIT, kh_Jednorazowy BIT, kh_EMail VARCHAR(50), kh_WWW VARCHAR(50), kh_Uwagi VARCHAR(500),
    kh_REGON VARCHAR(20), kh_PESEL VARCHAR(11), kh_NrDowodu VARCHAR(20), kh_OrganWyd VARCHAR(50), kh_CzynnyPodatnikVAT BIT, kh_ProcKarta MONEY, kh_ProcKredyt MONEY, kh_ProcGotowka MONEY,
    kh_MaxWartKred MONEY, kh_MaxDniSp INT, kh_IdGrupa INT, kh_IdFormaP INT, kh_IdOpiekun INT, kh_DomyslnaWaluta VARCHAR(3), kh_Akcyza BIT, kh_PodatekCukrowyNaliczaj BIT, kh_EFakturyZgoda BIT, kh_AdresyDostawy BIT);
INSERT INTO kh__Kontrahent VALUES
 (10, 'KOWAL', 0, 0, 0, 'jan@kowalski.pl', 'kowalski.pl', 'Stały klient', '123456785', NULL, NULL, NULL, 1, 0, 100, 0, 5000.50, 14, 1, 1, NULL, 'PLN', 0, 0, 1, 1),
 (11, 'NOWAK', 0, 0, 0, 'anna@nowak.pl', NULL, NULL, NULL, '85010112345', 'ABC123456', 'Prezydent Poznania', 0, 0, 0, 100, 0, 7, 2, 2, NULL, 'PLN', 0, 0, 0, 0);
CREATE TABLE sl_GrupaKh (grk_Id INT, grk_Nazwa VARCHAR(50));
INSERT INTO sl_GrupaKh VALUES (1, 'Hurtownie'), (2, 'Detal');
CREATE TABLE sl_bank (bn_NrRozliczeniowy VARCHAR(8), bn_Nazwa VARCHAR(100));
INSERT INTO sl_bank VALUES ('10201026', 'Bank Pierwszy'), ('11402004', 'Bank Żółty');
CREATE TABLE is__Instytucja (is_Id INT, is_Rodzaj INT, is_KodUS VARCHAR(10), is_EMail VARCHAR(50));
INSERT INTO is__Instytucja VALUES (30, 1, '1006', 'us@mf.gov.pl');
CREATE TABLE rb__RachBankowy (rb_Id INT, rb_IdObiektu INT, rb_TypObiektu INT, rb_Numer VARCHAR(40), rb_NumerZnormalizowany VARCHAR(40), rb_IBAN BIT, rb_Nazwa VARCHAR(50),
    rb_Bank VARCHAR(100), rb_IdWaluty VARCHAR(3), rb_Podstawowy BIT, rb_Status CHAR(1), rb_RachunekVAT BIT, rb_IndywidualnyPodatkowy BIT);
INSERT INTO rb__RachBankowy VALUES
 (1, 3, 0, '12 1020 1026 0000 0102 0000 0001', '12102010260000010200000001', 1, 'Rachunek główny', 'Bank Pierwszy', 'PLN', 1, 'N', 0, 0),
 (2, 10, 1, 'PL34 1140 2004 0000 3002 0000 0002', 'PL34114020040000300200000002', 1, 'Rachunek Kowalskiego', 'Bank Żółty', 'PLN', 1, 'N', 0, 0),
 (3, 20, 2, '56 1020 1026 0000 0102 0000 0003', '56102010260000010200000003', 1, NULL, 'Bank Pierwszy', 'PLN', 1, 'N', 0, 0),
 (4, 30, 3, '78 1010 1371 0000 2222 0000 0004', '78101013710000222200000004', 1, 'Rachunek US', 'NBP', 'PLN', 1, 'N', 0, 0);
CREATE TABLE pr_Pracownik (pr_Id INT, pr_Imie VARCHAR(30), pr_Imie2 VARCHAR(30), pr_Nazwisko VARCHAR(40), pr_NazwiskoRodowe VARCHAR(40), pr_ImieOjca VARCHAR(30), pr_ImieMatki VARCHAR(30),
    pr_NazwiskoRodoweMatki VARCHAR(40), pr_DataUrodzenia DATETIME, pr_MiejsceUrodzenia VARCHAR(40), pr_PESEL VARCHAR(11), pr_NIP VARCHAR(20), pr_Plec INT, pr_DTNr VARCHAR(20),
    pr_DTDataWydania DATETIME, pr_DTWydanyPrzez VARCHAR(50), pr_IdUrzeduSkarbowego INT, pr_EMail VARCHAR(50), pr_Aktywny BIT);
INSERT INTO pr_Pracownik VALUES (20, 'Józef', NULL, 'Wiśniewski', 'Wiśniewski', 'Jan', 'Zofia', 'Kowalczyk', '1980-05-17', 'Łódź', '80051712345', NULL, 1, 'ABC123457', '2015-06-01', 'Prezydent Łodzi', 30, 'jozef@zolw.pl', 1);
CREATE TABLE dks_Kasa (ks_Id INT, ks_Symbol VARCHAR(20), ks_Nazwa VARCHAR(100));
INSERT INTO dks_Kasa VALUES (1, 'KASA-GŁÓWNA', 'Kasa główna'), (2, 'K2', 'Kasa sklepu');
CREATE TABLE su_Parametr (su_Id INT, su_Algorytm INT);
INSERT INTO su_Parametr VALUES (1, 1);
CREATE TABLE sl_Magazyn (mag_Id INT, mag_Symbol VARCHAR(20), mag_Nazwa VARCHAR(50), mag_Opis VARCHAR(200));
INSERT INTO sl_Magazyn VALUES (1, 'MAG', 'Magazyn główny', 'Główny magazyn firmy'), (2, 'SKL', 'Sklep', NULL);
CREATE TABLE sl_FormaPlatnosci (fp_Id INT, fp_Nazwa VARCHAR(50), fp_Termin INT);
INSERT INTO sl_FormaPlatnosci VALUES (1, 'Przelew', 14), (2, 'Gotówka', 0);
CREATE TABLE sl_StawkaVAT (vat_Id INT, vat_Symbol VARCHAR(5), vat_Stawka MONEY);
INSERT INTO sl_StawkaVAT VALUES (1, '23', 23.00), (2, '8', 8.00), (3, 'zw', 0);
CREATE TABLE sl_GrupaTw (grt_Id INT, grt_Nazwa VARCHAR(50));
INSERT INTO sl_GrupaTw VALUES (1, 'Narzędzia'), (2, 'Materiały budowlane');
CREATE TABLE tw__Towar (tw_Id INT, tw_Symbol VARCHAR(20), tw_Nazwa VARCHAR(50), tw_Opis VARCHAR(255), tw_Rodzaj INT, tw_Zablokowany BIT, tw_JednMiary VARCHAR(10), tw_JednMiaryZak VARCHAR(10),
    tw_JednMiarySprz VARCHAR(10), tw_IdVatSp INT, tw_IdVatZak INT, tw_IdGrupa INT, tw_IdProducenta INT, tw_IdRabat INT, tw_IdKrajuPochodzenia INT, tw_PKWiU VARCHAR(20), tw_SWW VARCHAR(20),
    tw_KodTowaru VARCHAR(20), tw_PLU INT, tw_PodstKodKresk VARCHAR(20), tw_Masa MONEY, tw_Wysokosc MONEY, tw_Szerokosc MONEY, tw_Glebokosc MONEY, tw_StanMin MONEY, tw_StanMaks MONEY,
    tw_SklepInternet BIT, tw_MechanizmPodzielonejPlatnosci BIT, tw_Akcyza BIT);
INSERT INTO tw__Towar VALUES
 (100, '1001', 'Młotek stolarski', 'Młotek 500 g', 1, 0, 'szt.', 'szt.', 'szt.', 1, 1, 1, 10, 0, 1, '25.73.30', NULL, '8205', NULL, '5901234123457', 0.5, 30, 10, 3, 2, 50, 1, 0, 0),
 (101, 'CEG-P', 'Cegła pełna', NULL, 1, 0, 'szt.', 'paleta', 'szt.', 2, 2, 2, NULL, 1, 1, NULL, NULL, NULL, NULL, '5901234123464', 3.2, 6.5, 12, 25, 0, 0, 0, 0, 0),
 (102, 'USŁ-TR', 'Usługa transportowa', NULL, 2, 0, 'km', 'km', 'km', 1, 1, NULL, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 0, 0, 0, 0, 0, 0, 0, 0, 0);
CREATE TABLE tw_Cena (tc_Id INT, tc_IdTowar INT,
    tc_CenaNetto1 MONEY, tc_CenaBrutto1 MONEY, tc_IdWaluta1 VARCHAR(3), tc_CenaNetto2 MONEY, tc_CenaBrutto2 MONEY, tc_IdWaluta2 VARCHAR(3), tc_CenaNetto3 MONEY, tc_CenaBrutto3 MONEY, tc_IdWaluta3 VARCHAR(3),
    tc_CenaNetto4 MONEY, tc_CenaBrutto4 MONEY, tc_IdWaluta4 VARCHAR(3), tc_CenaNetto5 MONEY, tc_CenaBrutto5 MONEY, tc_IdWaluta5 VARCHAR(3), tc_CenaNetto6 MONEY, tc_CenaBrutto6 MONEY, tc_IdWaluta6 VARCHAR(3),
    tc_CenaNetto7 MONEY, tc_CenaBrutto7 MONEY, tc_IdWaluta7 VARCHAR(3), tc_CenaNetto8 MONEY, tc_CenaBrutto8 MONEY, tc_IdWaluta8 VARCHAR(3), tc_CenaNetto9 MONEY, tc_CenaBrutto9 MONEY, tc_IdWaluta9 VARCHAR(3),
    tc_CenaNetto10 MONEY, tc_CenaBrutto10 MONEY, tc_IdWaluta10 VARCHAR(3));
INSERT INTO tw_Cena VALUES
 (1, 100, 40, 49.2, 'PLN', 35, 43.05, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN'),
 (2, 101, 1.5, 1.62, 'PLN', 1.2, 1.3, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN', 0, 0, 'PLN');
CREATE TABLE tw_Parametr (twp_Id INT, twp_NazwaCeny1 VARCHAR(50), twp_NazwaCeny2 VARCHAR(50), twp_NazwaCeny3 VARCHAR(50), twp_NazwaCeny4 VARCHAR(50), twp_NazwaCeny5 VARCHAR(50),
    twp_NazwaCeny6 VARCHAR(50), twp_NazwaCeny7 VARCHAR(50), twp_NazwaCeny8 VARCHAR(50), twp_NazwaCeny9 VARCHAR(50), twp_NazwaCeny10 VARCHAR(50));
INSERT INTO tw_Parametr VALUES (1, 'Detaliczna', 'Hurtowa', '', '', '', '', '', '', '', '');
CREATE TABLE tw_JednMiary (jm_IdTowar INT, jm_IdJednMiary VARCHAR(10), jm_Przelicznik DECIMAL(16,6));
INSERT INTO tw_JednMiary VALUES (101, 'Paleta', 400), (101, 'Ćwiartka', 100), (100, 'Opak.', 10);
CREATE TABLE tw_KodKreskowy (kk_Id INT, kk_IdTowar INT, kk_Kod VARCHAR(20));
INSERT INTO tw_KodKreskowy VALUES (1, 100, '5901234123471'), (2, 101, '5901234123488');
CREATE TABLE tw_ZdjecieTw (zd_Id INT, zd_IdTowar INT, zd_Zdjecie IMAGE, zd_Glowne BIT);
INSERT INTO tw_ZdjecieTw VALUES (1, 100, 0x89504E470D0A1A0A, 1);
CREATE TABLE tw_Stan (st_TowId INT, st_MagId INT, st_Stan MONEY);
INSERT INTO tw_Stan VALUES (100, 1, 12), (101, 1, 800);
CREATE TABLE dok__Dokument (dok_Id INT, dok_Typ INT, dok_Status INT, dok_Nr INT, dok_NrPelny VARCHAR(30), dok_DataWyst DATETIME, dok_TerminRealizacji DATETIME, dok_PlatTermin DATETIME,
    dok_OdbiorcaId INT, dok_PlatnikId INT, dok_MagId INT, dok_PlatId INT, dok_WartNetto MONEY, dok_WartBrutto MONEY, dok_Waluta VARCHAR(3), dok_WalutaKurs MONEY, dok_WalutaDataKursu DATETIME,
    dok_KwGotowka MONEY, dok_KwKarta MONEY, dok_CenyNarzut MONEY, dok_CenyTyp INT, dok_Uwagi VARCHAR(500));
INSERT INTO dok__Dokument VALUES
 (500, 16, 5, 7, 'ZK 7/2026', '2026-11-20', '2026-12-31', '2026-12-04', 10, 10, 1, 1, 400, 492, 'PLN', 1, NULL, 0, 492, 0, 1, 'Dostawa po południu'),
 (501, 2, 0, 15, 'FS 15/2026', '2026-10-05', NULL, '2026-10-19', 11, 11, 1, 2, 80, 98.4, '', 1, NULL, 98.4, 0, 0, 1, NULL),
 (502, 10, 0, 3, 'PZ 3/2026', '2026-09-01 10:30:00', NULL, NULL, NULL, NULL, 1, NULL, 600, 648, 'PLN', 1, NULL, 0, 0, 0, 1, NULL);
CREATE TABLE dok_Pozycja (ob_Id INT, ob_DokHanId INT, ob_DokMagId INT, ob_TowId INT, ob_Ilosc MONEY, ob_Jm VARCHAR(10), ob_CenaNetto MONEY, ob_CenaBrutto MONEY, ob_CenaWaluta MONEY,
    ob_VatProc MONEY, ob_Rabat MONEY, ob_Opis VARCHAR(500), ob_NumerSeryjny VARCHAR(50));
INSERT INTO dok_Pozycja VALUES
 (900, 500, NULL, 100, 10, 'szt.', 40, 49.2, 0, 23, 0, 'Młotki dla brygady', NULL),
 (901, 501, NULL, 100, 2, 'szt.', 40, 49.2, 0, 23, 5, NULL, NULL),
 (902, NULL, 502, 101, 400, 'szt.', 2.455, 2.65, 0, 8, 0, NULL, 'S-2026/01');
CREATE TABLE nz__Finanse (nzf_Id INT, nzf_Typ INT, nzf_TypObiektu INT, nzf_IdObiektu INT, nzf_IdAdresu INT, nzf_NumerPelny VARCHAR(50), nzf_Data DATETIME, nzf_TerminPlatnosci DATETIME,
    nzf_DataOstatniejSplaty DATETIME, nzf_Wartosc MONEY, nzf_WartoscWaluta MONEY, nzf_IdWaluty VARCHAR(3), nzf_Opis VARCHAR(255), nzf_Korekta BIT, nzf_PodtypPP INT);
INSERT INTO nz__Finanse VALUES
 (1, 39, 1, 11, 3, 'FS 15/2026', '2026-10-05', '2026-10-19', NULL, 98.4, 98.4, 'PLN', 'Należność za młotki', 0, 0),
 (2, 40, 2, 20, 5, 'RK 1/2026', '2026-11-02', '2026-11-10', NULL, 250, 250, 'PLN', 'Zaliczka dla pracownika', 0, 0);
CREATE TABLE kh_AdresyDostawy (adk_Id INT, adk_IdKhnt INT, adk_IdAdresuHist INT);
INSERT INTO kh_AdresyDostawy VALUES (1, 10, 1);
CREATE TABLE adr_Historia (adrh_Id INT, adrh_IdAdresu INT, adrh_Symbol VARCHAR(20), adrh_Nazwa VARCHAR(50), adrh_Ulica VARCHAR(60), adrh_NrDomu VARCHAR(10), adrh_NrLokalu VARCHAR(10),
    adrh_Kod VARCHAR(10), adrh_Miejscowosc VARCHAR(40), adrh_IdPanstwo INT, adrh_IdWojewodztwo INT, adrh_Telefon VARCHAR(30));
INSERT INTO adr_Historia VALUES (1, 2, 'BUDOWA', 'Budowa Zakopane', 'Krupówki', '10', '', '34-500', 'Zakopane', 1, 2, '18 200 00 00');
CREATE TABLE adr_Email (am_Id INT, am_IdAdres INT, am_Email VARCHAR(100));
INSERT INTO adr_Email VALUES (1, 2, 'zamowienia@kowalski.pl');
CREATE TABLE tel__Ewid (tel_Id INT, tel_IdAdresu INT, tel_Nazwa VARCHAR(50), tel_Numer VARCHAR(30));
INSERT INTO tel__Ewid VALUES (1, 2, 'Jan Kowalski – biuro', '12 300 00 01'), (2, 3, 'Anna Nowak', '601 000 002');
CREATE TABLE nr_Parametr (np_Typ INT, np_NrSymbolRej BIT, np_NrMiesiac BIT, np_NrRok BIT);
INSERT INTO nr_Parametr VALUES (2, 0, 1, 1), (16, 1, 0, 1), (10, 0, 0, 1);
GO
CREATE VIEW vwNrParametr AS SELECT np_Typ, np_NrSymbolRej, np_NrMiesiac, np_NrRok FROM nr_Parametr
GO
CREATE FUNCTION dbo.fnNazwaDokumentu (@typ INT) RETURNS VARCHAR(50) AS
BEGIN
    RETURN CASE @typ WHEN 1 THEN 'Faktura VAT zakupu' WHEN 2 THEN 'Faktura VAT sprzedaży' WHEN 10 THEN 'Przyjęcie zewnętrzne' WHEN 11 THEN 'Wydanie zewnętrzne'
        WHEN 15 THEN 'Zamówienie do dostawcy' WHEN 16 THEN 'Zamówienie od klienta' WHEN 21 THEN 'Paragon' ELSE 'Inny dokument' END
END
GO
CREATE PROCEDURE spSub_InfTwStany @TowId INT, @MagId INT, @Filtr VARCHAR(50), @Tryb INT AS
    SELECT dok_Id, dok_DataWyst, dok_NrPelny, dok_NrPelny, tw_Nazwa, ob_Ilosc, ob_Ilosc, ob_CenaNetto, ob_NumerSeryjny, ob_Opis, NULL
    FROM dok_Pozycja JOIN dok__Dokument ON dok_Id = ob_DokMagId JOIN tw__Towar ON tw_Id = ob_TowId
    WHERE ob_TowId = @TowId AND dok_MagId = @MagId
