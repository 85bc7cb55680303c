-- An Optima company database (a bakery): the CDN tables and columns the Optima plug-in reads, 2-3 rows each.
CREATE SCHEMA CDN
GO
CREATE TABLE CDN.DefAtrybuty (DeA_DeAId INT NOT NULL, DeA_Kod VARCHAR(40), DeA_Nazwa NVARCHAR(100), DeA_Format TINYINT, DeA_CzyPrzenosicNaDostawy TINYINT, DeA_CzyObowiazkowyDostawy TINYINT, DeA_Nieaktywny TINYINT)
INSERT INTO CDN.DefAtrybuty VALUES (1, 'DW', N'Data ważności', 4, 1, 1, 0), (2, 'NS', N'Numer serii', 1, 1, 0, 0), (3, 'KOLOR', N'Kolor skórki', 1, 0, 0, 0)

CREATE TABLE CDN.Pieczatki (PC_PCID INT NOT NULL, PC_Nazwa1 NVARCHAR(50), PC_Nazwa2 NVARCHAR(50), PC_Nazwa3 NVARCHAR(50), PC_NIP VARCHAR(20), PC_Regon VARCHAR(20),
    PC_DataOd DATETIME, PC_DataDo DATETIME, PC_Kraj NVARCHAR(40), PC_Wojewodztwo NVARCHAR(40), PC_Powiat NVARCHAR(40), PC_Gmina NVARCHAR(40), PC_Miasto NVARCHAR(40),
    PC_KodPocztowy VARCHAR(10), PC_Poczta NVARCHAR(40), PC_Ulica NVARCHAR(40), PC_NrDomu VARCHAR(10), PC_NrLokalu VARCHAR(10), PC_Telefon VARCHAR(20), PC_Email VARCHAR(50))
INSERT INTO CDN.Pieczatki VALUES
    (1, N'Piekarnia "Kłos"', N'Łukasz Wójcik', N'', '521-301-72-18', '140512345', '2015-01-01', '2019-12-31', N'Polska', N'mazowieckie', N'warszawski', N'Warszawa', N'Warszawa', '02-511', N'Warszawa', N'Odyńca', '12', NULL, '22 844 10 10', 'biuro@klos.pl'),
    (2, N'Piekarnia "Kłos"', N'Łukasz Wójcik', N'sp.j.', '521-301-72-18', '140512345', '2020-01-01', '2999-12-31', N'', N'mazowieckie', N'piaseczyński', N'Piaseczno', N'Piaseczno', '05-500', N'Piaseczno', N'Puławska', '41', '3', '22 756 20 20', 'biuro@klos.pl')

CREATE TABLE CDN.Firma (Fir_FirID INT NOT NULL, Fir_Numer INT, Fir_Opis NVARCHAR(255), Fir_Wartosc NVARCHAR(255))
INSERT INTO CDN.Firma VALUES (1, 1352, N'Metoda rozliczania kosztu Wlasnego', '2'), (2, 2129, N'Generowanie kodów EAN', '2'), (3, 2130, N'Generowanie kodów EAN - Od', '590123'),
    (4, 2200, N'Indywidualny rachunek podatkowy firmy - numer rachunku', 'PL 61 1010 1010 0071 2222 2100 0000')

CREATE TABLE CDN.Grupy (Gru_GruID INT NOT NULL, Gru_Typ INT, Gru_Nazwa NVARCHAR(40))
INSERT INTO CDN.Grupy VALUES (1, 32, N'szt.'), (2, 32, N'kg'), (3, 1, N'Hurtownie')

CREATE TABLE CDN.DokDefinicje (DDf_DDfID INT NOT NULL, DDf_Symbol VARCHAR(10), DDf_Klasa INT, DDf_Numeracja VARCHAR(255))
INSERT INTO CDN.DokDefinicje VALUES (1, 'FS', 302, '@symbol/@numer/@miesiac/@rok'), (2, 'KOR', 302, '@symbol/@numer/@rok'), (3, 'PZ', 307, '@symbol/@numer/@magazyn')

CREATE TABLE CDN.FormyPlatnosci (FPl_FPlId INT NOT NULL, FPl_Nazwa NVARCHAR(20), FPl_Termin SMALLINT, FPl_TerminalPlatniczy TINYINT, FPl_NieAktywny TINYINT)
INSERT INTO CDN.FormyPlatnosci VALUES (1, N'gotówka', 0, 0, 0), (2, N'przelew', 14, 0, 0), (3, N'karta', 0, 1, 1)

CREATE TABLE CDN.BnkNazwy (BNa_BNaID INT NOT NULL, BNa_Akronim NVARCHAR(20), BNa_Nazwa NVARCHAR(100), BNa_NumerKierunkowy VARCHAR(10), BNa_Miasto NVARCHAR(40), BNa_Ulica NVARCHAR(40),
    BNa_NrDomu VARCHAR(10), BNa_NrLokalu VARCHAR(10), BNa_KodPocztowy VARCHAR(10), BNa_Telefon VARCHAR(20), BNa_URL VARCHAR(50), BNa_SWIFT VARCHAR(11))
INSERT INTO CDN.BnkNazwy VALUES (1, N'PKO BP', N'PKO Bank Polski', '10201026', N'Warszawa', N'Puławska', '15', NULL, '02-515', '800 302 302', 'www.pkobp.pl', 'BPKOPLPW'),
    (2, N'ING', N'ING Bank Śląski', '10501214', N'Katowice', N'Sokolska', '34', '2', '40-086', '32 357 00 69', 'www.ing.pl', NULL)

CREATE TABLE CDN.BnkRachunki (BRa_BRaID INT NOT NULL, BRa_Typ TINYINT, BRa_Akronim NVARCHAR(20), BRa_Nazwa NVARCHAR(50), BRa_RachunekNr VARCHAR(50), BRa_BNaID INT, BRa_Waluta VARCHAR(3), BRa_Nieaktywny TINYINT, BRa_SplitPay TINYINT)
INSERT INTO CDN.BnkRachunki VALUES (1, 1, N'KASA', N'Kasa główna', '', NULL, '', 0, 0), (2, 2, N'PKO', N'Rachunek firmowy', 'PL 27 1020 1026 0000 0402 0045 6789', 1, '', 0, 1), (3, 1, N'SKLEP', N'Kasa sklepu', '', NULL, 'PLN', 0, 0)

CREATE TABLE CDN.PracIdx (PRI_PraId INT NOT NULL, PRI_Kod NVARCHAR(20), PRI_Nazwisko NVARCHAR(40), PRI_Imie1 NVARCHAR(30), PRI_Archiwalny TINYINT)
INSERT INTO CDN.PracIdx VALUES (1, N'P001', N'Wójcik', N'Łukasz', 0), (2, N'P002', N'Zając', N'Małgorzata', 1)

CREATE TABLE CDN.PracEtaty (PRE_PreId INT NOT NULL, PRE_PraId INT, PRE_DataOd DATETIME, PRE_Nazwisko NVARCHAR(40), PRE_NazwiskoRodowe NVARCHAR(40), PRE_Imie1 NVARCHAR(30), PRE_Imie2 NVARCHAR(30),
    PRE_ImieOjca NVARCHAR(30), PRE_ImieMatki NVARCHAR(30), PRE_MiejsceUr NVARCHAR(40), PRE_DataUr DATETIME, PRE_Plec VARCHAR(1), PRE_Pesel VARCHAR(11), PRE_NIP VARCHAR(13),
    PRE_RachunekNr VARCHAR(50), PRE_BnaID INT, PRE_Kraj NVARCHAR(40), PRE_Wojewodztwo NVARCHAR(40), PRE_Powiat NVARCHAR(40), PRE_Gmina NVARCHAR(40), PRE_Miasto NVARCHAR(40),
    PRE_KodPocztowy VARCHAR(10), PRE_Poczta NVARCHAR(40), PRE_Ulica NVARCHAR(40), PRE_NrDomu VARCHAR(10), PRE_NrLokalu VARCHAR(10), PRE_Email VARCHAR(50))
INSERT INTO CDN.PracEtaty VALUES
    (1, 1, '2015-01-01', N'Wójcik', N'Wójcik', N'Łukasz', NULL, N'Jan', N'Ewa', N'Łódź', '1980-05-14', 'M', '80051412345', '5213017218', '', NULL, N'Polska', N'łódzkie', N'Łódź', N'Łódź', N'Łódź', '90-001', N'Łódź', N'Piotrkowska', '1', NULL, NULL),
    (2, 1, '2021-03-01', N'Wójcik', N'Wójcik', N'Łukasz', NULL, N'Jan', N'Ewa', N'Łódź', '1980-05-14', 'M', '80051412345', '5213017218', 'PL 83 1050 1214 1000 0090 3012 3456', 2, N'', N'mazowieckie', N'piaseczyński', N'Piaseczno', N'Piaseczno', '05-500', N'Piaseczno', N'Kościuszki', '7', '2', 'lukasz@klos.pl'),
    (3, 2, '2018-09-01', N'Zając', N'Nowak', N'Małgorzata', N'Anna', N'Piotr', N'Zofia', N'Radom', '1975-11-02', 'K', '75110254321', NULL, NULL, NULL, N'Polska', N'mazowieckie', N'Radom', N'Radom', N'Radom', '26-600', N'Radom', N'Żeromskiego', '55', NULL, NULL)

CREATE TABLE CDN.Urzedy (Urz_UrzID INT NOT NULL, Urz_Kod VARCHAR(10), Urz_Typ TINYINT, Urz_Nazwa NVARCHAR(60), Urz_KodPocztowy VARCHAR(10), Urz_Miasto NVARCHAR(40), Urz_Ulica NVARCHAR(40),
    Urz_NrDomu VARCHAR(10), Urz_NrLokalu VARCHAR(10), Urz_Telefon VARCHAR(20), Urz_Email VARCHAR(50), Urz_RachunekNr VARCHAR(50), Urz_BnaID INT)
INSERT INTO CDN.Urzedy VALUES (1, '1435', 1, N'Urząd Skarbowy w Piasecznie', '05-500', N'Piaseczno', N'Czajewicza', '2', '4', '22 737 60 00', 'us.piaseczno@mf.gov.pl', 'PL 49 1010 1010 0165 9922 2300 0000', 1),
    (2, 'ZUS', 2, N'Zakład Ubezpieczeń Społecznych', '01-748', N'Warszawa', N'Szamocka', '3', NULL, '22 560 16 00', NULL, '', NULL)

CREATE TABLE CDN.Kontrahenci (Knt_KntId INT NOT NULL, Knt_Kod NVARCHAR(20), Knt_Grupa NVARCHAR(20), Knt_Nazwa1 NVARCHAR(50), Knt_Nazwa2 NVARCHAR(50), Knt_Nazwa3 NVARCHAR(50),
    Knt_KrajISO VARCHAR(2), Knt_KodPocztowy VARCHAR(10), Knt_Miasto NVARCHAR(40), Knt_Ulica NVARCHAR(40), Knt_NrDomu VARCHAR(10), Knt_NrLokalu VARCHAR(10), Knt_Wojewodztwo NVARCHAR(40),
    Knt_Powiat NVARCHAR(40), Knt_Nip VARCHAR(13), Knt_Regon VARCHAR(20), Knt_Pesel VARCHAR(11), Knt_Telefon1 VARCHAR(20), Knt_Email VARCHAR(50), Knt_URL VARCHAR(50),
    Knt_RachunekNr VARCHAR(50), Knt_BnaID INT, Knt_Rodzaj_Odbiorca TINYINT, Knt_Rodzaj_Dostawca TINYINT, Knt_Finalny TINYINT, Knt_LimitKredytu DECIMAL(15,2), Knt_Rabat DECIMAL(5,2),
    Knt_Opis NVARCHAR(1024), Knt_Waluta VARCHAR(3), Knt_FplID INT, Knt_Nieaktywny TINYINT)
INSERT INTO CDN.Kontrahenci VALUES
    (1, N'GROSZEK', N'Sklepy', N'Sklep "Groszek"', N'Anna Kowalczyk', N'', 'PL', '05-500', N'Piaseczno', N'Sienkiewicza', '5', '1', N'mazowieckie', N'piaseczyński', '123-456-32-18', '015123456', NULL,
        '600 100 200', ' anna@groszek.pl ', NULL, 'PL 27 1140 2004 0000 3002 0123 4567', 2, 1, 0, 0, 5000.00, 3.50, N'Dostawa do 6:00', '', 2, 0),
    (2, N'ŻAK', N'Sklepy', N'Delikatesy Żak', N'', N'', '', '05-501', N'Józefosław', N'Ogrodowa', '12', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 1, 0, 1, NULL, NULL, NULL, NULL, NULL, 1),
    (3, N'MŁYN', N'Dostawcy', N'Młyn Zbożowy Łęczyca', N'', N'', 'DE', '99-100', N'Łęczyca', N'Młyńska', '8', NULL, N'łódzkie', N'łęczycki', 'DE811234567', NULL, NULL, '24 721 00 00', 'biuro@mlyn.pl', 'www.mlyn.pl', '', NULL, 0, 1, 0, 0, 0, NULL, 'EUR', 2, 0)

CREATE TABLE CDN.KntOsoby (KnO_KnOId INT NOT NULL, KnO_KntId INT, KnO_Nazwisko NVARCHAR(50), KnO_Telefon VARCHAR(20), KnO_Email VARCHAR(50))
INSERT INTO CDN.KntOsoby VALUES (1, 1, N'Anna Kowalczyk', '600 100 200', 'anna@groszek.pl'), (2, 2, N'Paweł Żak', NULL, NULL), (3, 3, N'Józef Młynarczyk', NULL, 'jozef@mlyn.pl')

CREATE TABLE CDN.Magazyny (Mag_MagId INT NOT NULL, Mag_Symbol VARCHAR(20), Mag_Nazwa NVARCHAR(50), Mag_Opis NVARCHAR(255), Mag_Nieaktywny TINYINT)
INSERT INTO CDN.Magazyny VALUES (1, 'MAGAZYN', N'Magazyn główny', N'Zaplecze piekarni', 0), (2, 'MĄKA', N'Skład mąki', NULL, 1)

CREATE TABLE CDN.TwrGrupy (TwG_TwGID INT NOT NULL, TwG_GIDTyp SMALLINT, TwG_GIDNumer INT, TwG_GrONumer INT, TwG_Kod NVARCHAR(20), TwG_Nazwa NVARCHAR(50))
INSERT INTO CDN.TwrGrupy VALUES (1, -16, 10, 10, N'GRUPA', N'Grupa główna'), (2, -16, 11, 10, N'PIECZYWO', N'Pieczywo żytnie'), (3, -16, 12, 10, N'SUROWCE', N'')

CREATE TABLE CDN.DefCeny (DfC_DfCID INT NOT NULL, DfC_Nazwa NVARCHAR(20))
INSERT INTO CDN.DefCeny VALUES (1, N'zakupu'), (2, N'hurtowa'), (3, N'detaliczna')

CREATE TABLE CDN.Towary (Twr_TwrId INT NOT NULL, Twr_Kod NVARCHAR(50), Twr_Nazwa NVARCHAR(255), Twr_Typ TINYINT, Twr_Produkt TINYINT, Twr_JM NVARCHAR(10), Twr_TwGGIDNumer INT, Twr_TwCNumer INT,
    Twr_Flaga TINYINT, Twr_Stawka DECIMAL(5,2), Twr_FlagaZak TINYINT, Twr_StawkaZak DECIMAL(5,2), Twr_SWW VARCHAR(20), Twr_EAN VARCHAR(20), Twr_NumerKat NVARCHAR(40),
    Twr_IloscMin DECIMAL(15,4), Twr_IloscMax DECIMAL(15,4), Twr_Opis NVARCHAR(1024), Twr_KrajPochodzenia VARCHAR(2), Twr_NieAktywny TINYINT)
INSERT INTO CDN.Towary VALUES
    (1, N'CHLEB-ŻYT', N'Chleb żytni na zakwasie 500 g', 1, 1, N'szt.', 11, 3, 2, 5.00, 2, 5.00, '10.71.11.0', '5901234123457', N'ŻYT-500', 10, 200, N'Wypiekany nocą', 'PL', 0),
    (2, N'MĄKA-750', N'Mąka pszenna typ 750', 1, 0, N'kg', 12, 2, 2, 5.00, 2, 5.00, '10.61.21.0', '', NULL, 100, 2000, NULL, 'PL', 0),
    (3, N'DOWÓZ', N'Dowóz pieczywa', 0, 0, N'szt.', 12, 2, 2, 23.00, 1, 0.00, NULL, '', '', 0, 0, NULL, NULL, 1)

CREATE TABLE CDN.TwrCeny (TwC_TwCID INT NOT NULL, TwC_TwrID INT, TwC_TwCNumer INT, TwC_Typ TINYINT, TwC_Wartosc DECIMAL(15,4), TwC_Waluta VARCHAR(3))
INSERT INTO CDN.TwrCeny VALUES (1, 1, 2, 1, 4.2000, ''), (2, 1, 3, 2, 6.3000, 'PLN'), (3, 2, 2, 1, 0, '')

CREATE TABLE CDN.TwrJm (TwJ_TwJID INT NOT NULL, TwJ_TwrID INT, TwJ_JmZ NVARCHAR(10), TwJ_PrzeliczL DECIMAL(15,4), TwJ_PrzeliczM DECIMAL(15,4))
INSERT INTO CDN.TwrJm VALUES (1, 2, N'worek', 25, 1), (2, 1, N'kosz', 12, 1)

CREATE TABLE CDN.TwrKody (TwK_TwKID INT NOT NULL, TwK_TwrID INT, TwK_Kod VARCHAR(40))
INSERT INTO CDN.TwrKody VALUES (1, 1, '5901234123457'), (2, 2, '2000000000015')

CREATE TABLE CDN.DaneBinarne (DAB_DABID INT NOT NULL, DAB_Rozszerzenie VARCHAR(10), DAB_Wartosc VARBINARY(MAX))
INSERT INTO CDN.DaneBinarne VALUES (1, '.JPG', 0xFFD8FFE000104A464946), (2, 'pdf', 0x255044462D312E34)

CREATE TABLE CDN.DaneObiekty (DAO_DAOID INT NOT NULL, DAO_DABID INT, DAO_ObiTyp INT, DAO_ObiID INT)
INSERT INTO CDN.DaneObiekty VALUES (1, 1, 16, 1), (2, 2, 16, 1)

CREATE TABLE CDN.Rabaty (Rab_RabId INT NOT NULL, Rab_Typ TINYINT, Rab_PodmiotId INT, Rab_PodmiotGrupa NVARCHAR(20), Rab_TowarId INT, Rab_Cena DECIMAL(15,4), Rab_Rabat DECIMAL(7,4), Rab_Waluta VARCHAR(3))
INSERT INTO CDN.Rabaty VALUES (1, 3, 1, NULL, 1, 4.0000, 0, ''), (2, 5, NULL, N'Sklepy', 1, 0, 5.0000, ''), (3, 3, 3, NULL, 2, 0, 2.5000, 'EUR')

CREATE TABLE CDN.TraNag (TrN_TrNID INT NOT NULL, TrN_DDfId INT, TrN_TypDokumentu INT, TrN_NumerNr INT, TrN_NumerPelny NVARCHAR(30), TrN_DataDok DATETIME, TrN_DataOpe DATETIME, TrN_Termin DATETIME,
    TrN_DataKur DATETIME, TrN_PodmiotTyp TINYINT, TrN_PodID INT, TrN_MagZrdId INT, TrN_Anulowany TINYINT, TrN_Stan TINYINT, TrN_TypNB TINYINT, TrN_FPlId INT, TrN_Waluta VARCHAR(3),
    TrN_KursL DECIMAL(15,4), TrN_KursM DECIMAL(15,4), TrN_RazemNetto DECIMAL(15,2), TrN_RazemBrutto DECIMAL(15,2), TrN_RazemNettoWal DECIMAL(15,2), TrN_RazemBruttoWal DECIMAL(15,2), TrN_Opis NVARCHAR(1024))
INSERT INTO CDN.TraNag VALUES
    (1, 3, 307, 4, N'PZ/4/2024/MAGAZYN', '2024-05-06', '2024-05-06', '2024-05-20', NULL, 1, 3, 1, 0, 3, 1, 2, '', 1, 1, 1142.86, 1200.00, 1142.86, 1200.00, NULL),
    (2, NULL, 308, 5, N'RO/5/2024', '2024-05-10', '2030-05-20', '2024-05-24', NULL, 1, 1, 1, 0, 1, 2, 1, '', 1, 1, 200.00, 210.00, 200.00, 210.00, N'Dostawa przed 6:00'),
    (3, NULL, 309, 2, N'ZD/2/2024', '2024-06-03', '2024-06-10', '2024-06-17', '2024-06-02', 1, 3, 2, 0, 0, 1, 2, 'EUR', 4.3000, 1, 1075.00, 1128.75, 250.00, 262.50, NULL)

CREATE TABLE CDN.TraElem (TrE_TrEID INT NOT NULL, TrE_TrNId INT, TrE_TwrId INT, TrE_TwrNazwa NVARCHAR(255), TrE_Flaga TINYINT, TrE_Stawka DECIMAL(5,2), TrE_Ilosc DECIMAL(15,4), TrE_Rabat DECIMAL(5,2),
    TrE_WartoscNetto DECIMAL(15,2), TrE_WartoscBrutto DECIMAL(15,2), TrE_WartoscNettoWal DECIMAL(15,2), TrE_WartoscBruttoWal DECIMAL(15,2))
INSERT INTO CDN.TraElem VALUES (1, 1, 2, N'Mąka pszenna typ 750', 2, 5.00, 500, 0, 1142.86, 1200.00, 1142.86, 1200.00),
    (2, 2, 1, N'Chleb żytni na zakwasie 500 g', 2, 5.00, 50, 4.76, 200.00, 210.00, 200.00, 210.00),
    (3, 3, 2, N'Mąka pszenna typ 750', 2, 5.00, 250, 0, 1075.00, 1128.75, 250.00, 262.50)

CREATE TABLE CDN.TwrZasoby (TwZ_TwZId INT NOT NULL, TwZ_TwrId INT, TwZ_MagId INT, TwZ_TrNId INT, TwZ_TrEId INT, TwZ_Ilosc DECIMAL(15,4), TwZ_Wartosc DECIMAL(15,2))
INSERT INTO CDN.TwrZasoby VALUES (1, 2, 1, 1, 1, 480, 1097.15), (2, 1, 1, NULL, NULL, 20, 60.00), (3, 1, 1, NULL, NULL, 0, 0)

CREATE TABLE CDN.DokAtrybuty (DAt_DAtID INT NOT NULL, DAt_TrEID INT, DAt_DeAID INT, DAt_WartoscTxt NVARCHAR(255))
INSERT INTO CDN.DokAtrybuty VALUES (1, 1, 2, N'PARTIA 05/24'), (2, 1, 1, '2024-11-30'), (3, 2, 3, N'złota')

CREATE TABLE CDN.BnkZdarzenia (BZd_BZdID INT NOT NULL, BZd_PodmiotTyp TINYINT, BZd_PodmiotID INT, BZd_Kierunek SMALLINT, BZd_Rozliczono TINYINT, BZd_Kwota DECIMAL(15,2), BZd_KwotaRoz DECIMAL(15,2),
    BZd_KwotaSys DECIMAL(15,2), BZd_KwotaRozSys DECIMAL(15,2), BZd_Waluta VARCHAR(3), BZd_NumerPelny NVARCHAR(30), BZd_DataDok DATETIME, BZd_Termin DATETIME, BZd_Opis NVARCHAR(255), BZd_BRaID INT, BZd_FPlId INT)
INSERT INTO CDN.BnkZdarzenia VALUES
    (1, 1, 1, 1, 1, 1230.00, 230.00, 1230.00, 230.00, '', N'FS/12/04/2024', '2024-04-15', '2024-04-29', N'Za pieczywo', 2, 2),
    (2, 3, 2, -1, 0, 3500.00, 0, 3500.00, 0, '', N'', '2024-04-30', '2024-04-30', N'', 2, 2),
    (3, 5, 1, -1, 0, 812.00, 0, 812.00, 0, 'PLN', N'VAT-7/04/2024', '2024-05-01', '2024-05-25', N'VAT za kwiecień', NULL, 1)
