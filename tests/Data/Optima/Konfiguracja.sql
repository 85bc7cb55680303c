-- Optima's configuration database: the company databases and the currencies.
CREATE SCHEMA CDN
GO
CREATE TABLE CDN.Bazy (Baz_BazID INT NOT NULL, Baz_Nazwa NVARCHAR(40), Baz_NazwaBazy NVARCHAR(128))
INSERT INTO CDN.Bazy VALUES (3, N'Firma demonstracyjna', N'CDN_Demo'), (7, N'Piekarnia Łukasz Wójcik', N'CDN_Piekarnia')
CREATE TABLE CDN.WalNazwy (WNa_WNaID INT NOT NULL, WNa_Symbol VARCHAR(3), WNa_Nazwa NVARCHAR(40))
INSERT INTO CDN.WalNazwy VALUES (1, 'PLN', N'złoty polski'), (2, 'EUR', N'euro')
