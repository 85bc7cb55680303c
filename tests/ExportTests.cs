using CsvImportPlugin;
using Shared.Enums;
using SyvaNix.Definitions;
using SyvaNix.Services;
using SyvaNix.Services.Wizard;
using SyvaNix.Tests.Support;
using Xunit;

namespace SyvaNix.Tests;

/// <summary>
/// The export step and its finalisation as the wizard runs them, on tables imported from CSV and
/// verified, into a target database in the stand-in SQL Server.
/// </summary>
public class ExportTests
{
    /// <summary>
    /// A target that already holds company 1: a row of it in each exported table and its setting
    /// 502; for the next company (2) what AP_InicjacjaSystemu would create — a default cash desk that
    /// FIRMA's post-export deletes, its setting 502 and its default classification; empty, the other
    /// tables the post-export queries touch.
    /// </summary>
    private static TargetDatabase Target(StagingContext staging, params (string Column, string Type)[] magazyn)
    {
        var target = new TargetDatabase();
        foreach (var name in new[] { "FIRMA", "KASY_FIRMY", "KONTRAHENT" })
            target.CreateTable(staging.Table(name));
        target.CreateTable(staging.Table("MAGAZYN"), magazyn);
        string[] others =
        [
            "PRACOWNIK (ID_FIRMY NUMERIC(18,0))", "CENA (ID_FIRMY NUMERIC(18,0))", "JEDNOSTKA (ID_FIRMY NUMERIC(18,0))",
            "NUMERACJA (ID_FIRMY NUMERIC(18,0))", "ARTYKUL_CENA_IE (ID_FIRMY NUMERIC(18,0))", "KATEGORIA_ARTYKULU (ID_MAGAZYNU NUMERIC(18,0))",
            "KATEGORIA_ARTYKULU_TREE (ID_KATEGORII_TREE NUMERIC(18,0), ID_FIRMY NUMERIC(18,0))", "INTERMAGAZYNGRUPA (ID_MAGAZYNU NUMERIC(18,0))",
            "INTER_UZYTKOWNIK_KAT_TREE (ID_KATEGORII_TREE NUMERIC(18,0))", "ARTYKUL_OPIS (ID_ARTYKULU NUMERIC(18,0))",
            "ARTYKUL (ID_ARTYKULU NUMERIC(18,0), ID_MAGAZYNU NUMERIC(18,0), POLE9 NVARCHAR(100), POLE10 NVARCHAR(100))",
            "CENA_ARTYKULU (ID_ARTYKULU NUMERIC(18,0))", "KOD_KRESKOWY (ID_ARTYKULU NUMERIC(18,0), ID_MAGAZYNU NUMERIC(18,0))",
            "ZAMOWIENIE (ID_FIRMY NUMERIC(18,0), POLE10 NVARCHAR(100))",
            "interuzytkownikpozycja (ID_POZYCJI INT, ID_FIRMY NUMERIC(18,0), WARTOSC NVARCHAR(50))",
            "KLASYFIKACJA_KONTRAHENTA (ID_KLASYFIKACJI NUMERIC(18,0), ID_FIRMY NUMERIC(18,0), DOMYSLNA TINYINT)",
            "GRUPA_KONTRAHENTA (ID_GRUPY NUMERIC(18,0), ID_FIRMY NUMERIC(18,0), DOMYSLNA TINYINT)"
        ];
        target.Execute([.. others.Select(t => "CREATE TABLE " + t)]);
        target.Execute(
            "INSERT INTO FIRMA (ID_FIRMY, NAZWA, NIP, GUID_RODO_FIRMA, RODO_DATA, RODO_ZANONIMIZOWANY) VALUES (1, 'Firma wcześniejsza', '111-111-11-11', '6F9619FF-8B86-D011-B42D-00C04FC964FF', 0, 0)",
            "INSERT INTO KASY_FIRMY (ID_KASY, ID_FIRMY, SYMBOL, NAZWA) VALUES (1, 1, 'KW', 'Kasa wcześniejsza'), (5, 2, 'KD', 'Kasa domyślna')",
            "INSERT INTO MAGAZYN (ID_FIRMY, NAZWA, SYMBOL) VALUES (1, 'Magazyn stary', 'MW')",
            "INSERT INTO KONTRAHENT (ID_KONTRAHENTA, ID_FIRMY, NAZWA, POLE10, UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM, NR_AKCYZOWY, AKCYZA_ZWOLNIONY, GUID_RODO_KONTRAHENT, RODO_ZANONIMIZOWANY)"
                + " VALUES (1, 1, 'Kontrahent wcześniejszy', 'x', 0, '', 0, '6F9619FF-8B86-D011-B42D-00C04FC964FE', 0)",
            "INSERT INTO interuzytkownikpozycja (ID_POZYCJI, ID_FIRMY, WARTOSC) VALUES (502, 1, '1'), (502, 2, NULL)",
            "INSERT INTO KLASYFIKACJA_KONTRAHENTA (ID_KLASYFIKACJI, ID_FIRMY, DOMYSLNA) VALUES (3, 1, 1), (7, 2, 1)");
        staging.UseTarget(target);
        return target;
    }

    [Fact]
    public async Task ExportedRowsLandShiftedAndTheirOutcomeIsSavedThenTheRunIsRecorded()
    {
        using var staging = new StagingContext();
        using var target = Target(staging);
        var plugin = new PluginMain();
        staging.SelectPlugin(plugin, StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA", "KASY_FIRMY", "MAGAZYN", "KONTRAHENT");

        await staging.Export();

        // Ids shifted past those of company 1; the later tables point at FIRMA's idExport; FIRMA's
        // post-export removed the new company's default cash desk, KONTRAHENT's set its classification.
        Assert.Equal(["1;111-111-11-11", "2;526-025-02-74"], target.Rows("SELECT ID_FIRMY, NIP FROM FIRMA ORDER BY ID_FIRMY"));
        Assert.Equal(["1;1;Kasa wcześniejsza", "2;2;Kasa główna", "3;2;Kasa pomocnicza"], target.Rows("SELECT ID_KASY, ID_FIRMY, NAZWA FROM KASY_FIRMY ORDER BY ID_KASY"));
        Assert.Equal(["1;1;Magazyn stary", "2;2;Magazyn główny", "3;2;Magazyn zewnętrzny"], target.Rows("SELECT ID_MAGAZYNU, ID_FIRMY, NAZWA FROM MAGAZYN ORDER BY ID_MAGAZYNU"));
        Assert.Equal(["1;1;", "11;2;7", "12;2;7"], target.Rows("SELECT ID_KONTRAHENTA, ID_FIRMY, ID_KLASYFIKACJI FROM KONTRAHENT ORDER BY ID_KONTRAHENTA"));
        // The second contractor names the first as its payer; the first, naming none, pays for itself.
        Assert.Equal(["1;", "11;11", "12;11"], target.Rows("SELECT ID_KONTRAHENTA, ID_PLATNIKA FROM KONTRAHENT ORDER BY ID_KONTRAHENTA"));
        Assert.Contains(target.Server.ProcedureCalls, c => c.StartsWith("AP_InicjacjaSystemu"));

        // Written back to the staging file: idExport and the row statuses, the Warning row as such.
        var kontrahent = staging.Table("KONTRAHENT");
        var rows = new TableDataService(staging.Context).LoadTableRows(kontrahent).Value;
        Assert.Equal<object>([11L, 12L], rows.Select(r => kontrahent.Value(r, "idExport")));
        Assert.Equal([RowStatus.Exported, RowStatus.ExportedWithWarning], rows.Select(r => r.RowStatus));
        var saved = TableDataRegistry.RegisterDefinitions();
        Assert.True(staging.Context.SqliteService.LoadTableStatuses(saved).IsSuccess);
        Assert.Equal(["FIRMA Exported 1", "KASY_FIRMY Exported 2", "MAGAZYN Exported 2", "KONTRAHENT Exported 2"],
            saved.Where(t => t.Name is "FIRMA" or "KASY_FIRMY" or "MAGAZYN" or "KONTRAHENT").Select(t => $"{t.Name} {t.TableStatus} {t.ExportedRows}"));

        // Finalisation: the CSV plug-in has no cleanup queries; the run is recorded for the company's NIP.
        var service = new WizardExportService(staging.Context);
        Assert.True(service.PostExportCleanup().IsSuccess);
        Assert.True(service.SaveExportInfo().IsSuccess);
        Assert.Equal(["2;526-025-02-74;" + plugin.Name], target.Rows("SELECT ID_FIRMY, NIP, APLIKACJA_ZRODLOWA FROM INTEGRATOR_ZRODLO"));
    }

    [Fact]
    public async Task RowTheTargetRejectsEndsExportedErrorWithItsMessageAndTheOthersAreExported()
    {
        using var staging = new StagingContext();
        // A target whose NAZWA is narrower than the definition: "Magazyn zewnętrzny" does not fit.
        using var target = Target(staging, ("NAZWA", "NVARCHAR(15)"));
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA", "MAGAZYN");

        await staging.Export();

        var magazyn = staging.Table("MAGAZYN");
        var rows = new TableDataService(staging.Context).LoadTableRows(magazyn).Value;
        Assert.Equal([RowStatus.Exported, RowStatus.ExportedError], rows.Select(r => r.RowStatus));
        Assert.Equal<object?>([2L, null], rows.Select(r => magazyn.Value(r, "idExport")));
        Assert.Contains("truncated", rows[1].ExportError);
        Assert.Equal(["1;Magazyn stary", "2;Magazyn główny"], target.Rows("SELECT ID_MAGAZYNU, NAZWA FROM MAGAZYN ORDER BY ID_MAGAZYNU"));
        Assert.Equal(TableStatus.ExportedWithErrors, staging.Context.SqliteService.LoadAllTableStatuses().Value["MAGAZYN"]);
        Assert.Equal(1, magazyn.ExportedRows);
    }

    [Fact]
    public async Task RejectedRowCorrectedInThePreviewIsExportedOnTheNextRun()
    {
        using var staging = new StagingContext();
        using var target = Target(staging, ("NAZWA", "NVARCHAR(15)"));
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA", "MAGAZYN");
        await staging.Export();
        var magazyn = staging.Table("MAGAZYN");
        var service = new TableDataService(staging.Context);

        // The preview saves the corrected name by idLocal; the wizard asks for the export to be run again.
        var rejected = service.LoadTableRows(magazyn).Value[1];
        Assert.True(staging.Context.SqliteService.UpdateRows(magazyn, [new Dictionary<string, object> { ["idLocal"] = rejected[0], ["NAZWA"] = "Magazyn zewn." }]).IsSuccess);
        await staging.Export();

        var rows = service.LoadTableRows(magazyn).Value;
        Assert.Equal([RowStatus.Exported, RowStatus.Exported], rows.Select(r => r.RowStatus));
        Assert.Equal("", rows[1].ExportError);
        Assert.Equal(["1;Magazyn stary", "2;Magazyn główny", "3;Magazyn zewn."], target.Rows("SELECT ID_MAGAZYNU, NAZWA FROM MAGAZYN ORDER BY ID_MAGAZYNU"));
        Assert.Equal(TableStatus.Exported, staging.Context.SqliteService.LoadAllTableStatuses().Value["MAGAZYN"]);
    }

    [Fact]
    public async Task RetryAfterARejectedOrderLineSendsOnlyThatLine()
    {
        using var staging = new StagingContext();
        using var target = new TargetDatabase();
        // A target whose OPIS is narrower than the definition: "Gwoździe ocynkowane" does not fit.
        target.CreateTable(staging.Table("POZYCJA_ZAMOWIENIA"), ("OPIS", "NVARCHAR(10)"));
        target.CreateTable(staging.Table("ZAMOWIENIE"), ("ID_ZAMOWIENIA", "INT"));
        staging.UseTarget(target);
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(("POZYCJA_ZAMOWIENIA", "POZYCJA_ZAMOWIENIA.csv")));
        // The order and its two articles (POLE10 = source id), exported earlier as 7, 21 and 22; a second order
        // rejected then (ExportedError) and retried, of the company, customer and warehouse exported as 1.
        var exported = (int)RowStatus.Exported;
        Assert.True(staging.Context.SqliteService.ExecuteQuery(
            "INSERT INTO ZAMOWIENIE (idExport, ID_ZAMOWIENIA, ID_FIRMY, ID_KONTRAHENTA, ID_MAGAZYNU, NUMER, RowStatus)"
            + $" VALUES (7, '1', '1', '1', '1', 'Z1', {exported}), (NULL, '2', '1', '1', '1', 'Z2', {(int)RowStatus.ExportedError});"
            + $"INSERT INTO FIRMA (idExport, ID_FIRMY, GUID_RODO_FIRMA, RODO_DATA, RODO_ZANONIMIZOWANY, RowStatus) VALUES (1, 1, '', 0, 0, {exported});"
            + "INSERT INTO KONTRAHENT (idExport, ID_KONTRAHENTA, UTWORZONY_W_SYSTEMIE_ZEWNETRZNYM, NR_AKCYZOWY, AKCYZA_ZWOLNIONY, GUID_RODO_KONTRAHENT,"
            + $" RODO_ZANONIMIZOWANY, RowStatus) VALUES (1, 1, 0, '', 0, '', 0, {exported}); INSERT INTO MAGAZYN (idExport, ID_MAGAZYNU, RowStatus) VALUES (1, 1, {exported});"
            + "INSERT INTO ARTYKUL (idExport, ID_MAGAZYNU, POLE10, DATA_ZM_CZ, AKTYWNY_DLA_SYS_ZEW, INDEKS_PRODUCENTA, PODLEGA_PP, RowStatus)"
            + $" VALUES (21, 1, '1', 0, 1, '', 0, {exported}), (22, 1, '2', 0, 1, '', 0, {exported});").IsSuccess);
        staging.Table("ZAMOWIENIE").TableStatus = TableStatus.ExportedWithErrors;
        staging.ImportAndVerify("POZYCJA_ZAMOWIENIA");
        await staging.Export();
        var lines = staging.Table("POZYCJA_ZAMOWIENIA");
        var service = new TableDataService(staging.Context);

        // The rejected line corrected in the preview; the export step run again.
        var rejected = service.LoadTableRows(lines).Value[1];
        Assert.Equal(RowStatus.ExportedError, rejected.RowStatus);
        Assert.True(staging.Context.SqliteService.UpdateRows(lines, [new Dictionary<string, object> { ["idLocal"] = rejected[0], ["OPIS"] = "Gwoździe" }]).IsSuccess);
        await staging.Export();

        Assert.Equal(["Z2"], target.Rows("SELECT NUMER FROM ZAMOWIENIE"));
        Assert.Equal(["1;7;21;Śruby", "2;7;22;Gwoździe"], target.Rows("SELECT ID_POZYCJI_ZAMOWIENIA, ID_ZAMOWIENIA, ID_ARTYKULU, OPIS FROM POZYCJA_ZAMOWIENIA ORDER BY ID_POZYCJI_ZAMOWIENIA"));
        Assert.Equal(TableStatus.Exported, staging.Context.SqliteService.LoadAllTableStatuses().Value["POZYCJA_ZAMOWIENIA"]);
    }

    [Fact]
    public async Task NewCompanysDefaultWarehouseIsOneOfItsOwn()
    {
        using var staging = new StagingContext();
        using var target = Target(staging);
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA", "MAGAZYN");

        await staging.Export();

        // Setting 502 of company 2 names its first warehouse (2), not company 1's; company 1's is kept.
        Assert.Equal(["1;1", "2;2"], target.Rows("SELECT ID_FIRMY, WARTOSC FROM interuzytkownikpozycja WHERE ID_POZYCJI = 502 ORDER BY ID_FIRMY"));
    }

    [Fact]
    public async Task CompanyAccountPointsAtItsBankAsTheTargetNumbersIt()
    {
        using var staging = new StagingContext();
        using var target = Target(staging);
        target.CreateTable(staging.Table("BANKI"));
        target.CreateTable(staging.Table("RACHUNEK_FIRMY"));
        target.Execute("INSERT INTO BANKI (ID_BANKU, SYMBOL, NUMER_BANKU) VALUES (40, 'PKO', '10201026')");
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA");
        var valid = (int)RowStatus.Valid;
        Assert.True(staging.Context.SqliteService.ExecuteQuery(
            $"INSERT INTO BANKI (ID_BANKU, SYMBOL, NUMER_BANKU, RowStatus) VALUES (1, 'ING', '10501445', {valid});"
            + "INSERT INTO RACHUNEK_FIRMY (ID_RACHUNKU, ID_FIRMY, ID_BANKU, NUMER_RACHUNKU, GUID_RODO_RACHUNEK_FIRMY, RODO_DATA, RODO_ZANONIMIZOWANY, RowStatus)"
            + $" VALUES (1, 1, 1, '10501445000000001234567890', '6F9619FF-8B86-D011-B42D-00C04FC964FD', 0, 0, {valid});").IsSuccess);
        staging.Table("BANKI").TableStatus = staging.Table("RACHUNEK_FIRMY").TableStatus = TableStatus.Verified;

        await staging.Export();

        // The bank is added past the target's 40; the account names it by that id.
        Assert.Equal(["40;10201026", "41;10501445"], target.Rows("SELECT ID_BANKU, NUMER_BANKU FROM BANKI ORDER BY ID_BANKU"));
        Assert.Equal(["2;41"], target.Rows("SELECT ID_FIRMY, ID_BANKU FROM RACHUNEK_FIRMY"));
    }

    [Fact]
    public async Task ArticlesImportedFromInsertGtGoOutWithTheirUnitsBarCodesPricesDescriptionsAndStockTaking()
    {
        using var staging = new StagingContext();
        using var target = Target(staging);
        string[] hanging = ["ARTYKUL_OPIS", "CENA_ARTYKULU", "JEDNOSTKA", "KOD_KRESKOWY"];
        string[] articles = ["CENA", "KATEGORIA_ARTYKULU", "KATEGORIA_ARTYKULU_TREE", "ARTYKUL", .. hanging];
        foreach (var name in articles)
        {
            target.Execute("DROP TABLE " + name);
            target.CreateTable(staging.Table(name), ("ID_ARTYKULU", "NUMERIC(18,0)"));
        }
        // Prices of company 1: the new ones are numbered past 12, the highest, though not as text.
        target.Execute("INSERT INTO CENA (ID_CENY, ID_FIRMY, NAZWA) VALUES ('9', 1, 'Detaliczna'), ('12', 1, 'Hurtowa')");
        // The target ERP's stock-taking procedure as a plain one: a new document, its id handed back through the first parameter.
        target.CreateTable(staging.Table("REM_ARTYKUL"), ("ID_POZYCJI", "NUMERIC(18,0)"), ("ID_ARTYKULU", "NUMERIC(18,0)"), ("ID_KATEGORII", "NUMERIC(18,0)"),
            ("ID_DOK_MAG_OLD", "NUMERIC(18,0)"), ("ID_POZ_DOK_MAG", "NUMERIC(18,0)"));
        target.Execute("CREATE TABLE DOKUMENT_MAGAZYNOWY (ID_DOK_MAGAZYNOWEGO NUMERIC(18,0) IDENTITY(1,1), ID_FIRMY NUMERIC(18,0), ID_MAGAZYNU NUMERIC(18,0))",
            "CREATE PROCEDURE AP_WprowadzArtykulyDoRemanentu @ID NUMERIC(18,0) OUTPUT, @TYP VARCHAR(3), @ID_FIRMY NUMERIC(18,0), @ID_MAGAZYNU NUMERIC(18,0),"
                + " @DATA INT, @ID_UZYTKOWNIKA NUMERIC(18,0), @P1 INT, @P2 INT, @P3 INT AS"
                + " INSERT INTO DOKUMENT_MAGAZYNOWY (ID_FIRMY, ID_MAGAZYNU) VALUES (@ID_FIRMY, @ID_MAGAZYNU); SET @ID = SCOPE_IDENTITY();");
        staging.SelectPlugin(new InsertGTImportPlugin.PluginMain(), target.Seed("GT", "InsertGT.sql"));
        staging.ImportAndVerify(["FIRMA", "MAGAZYN", .. articles, "REM_ARTYKUL"]);

        await staging.Export();

        Assert.Equal(["13;4", "14;4"], target.Rows("SELECT ID_CENY, ID_FIRMY FROM CENA WHERE ID_FIRMY <> 1"));
        // ARTYKUL's post-export commands ran (its table variable among them); each article of both warehouses got its id.
        Assert.All(articles, name => Assert.Equal(TableStatus.Exported, staging.Context.SqliteService.LoadAllTableStatuses().Value[name]));
        Assert.Equal<object>([1L, 2L, 3L, 4L, 5L, 6L], staging.Staged("ARTYKUL").Select(a => a["idExport"]!));
        Assert.Equal(["1;100", "2;101", "3;102", "4;100", "5;101", "6;102"], target.Rows("SELECT ID_ARTYKULU, POLE10 FROM ARTYKUL ORDER BY ID_ARTYKULU"));
        // Every unit, bar code, price and description points at an exported article (POLE10: its source id).
        Assert.Equal(["ARTYKUL_OPIS;6", "CENA_ARTYKULU;8", "JEDNOSTKA;6", "KOD_KRESKOWY;8"],
            target.Rows(string.Join(" UNION ALL ", hanging.Select(t => $"SELECT '{t}', COUNT(*) FROM {t} JOIN ARTYKUL A ON A.ID_ARTYKULU = {t}.ID_ARTYKULU"))));
        Assert.Equal(["101;Ćwiartka", "101;Ćwiartka", "100;Opak.", "100;Opak.", "101;Paleta", "101;Paleta"],
            target.Rows("SELECT A.POLE10, J.NAZWA FROM JEDNOSTKA J JOIN ARTYKUL A ON A.ID_ARTYKULU = J.ID_ARTYKULU ORDER BY J.NAZWA, A.ID_ARTYKULU"));
        // Article 100's numeric catalogue index is given by the host ERP, per warehouse of the new company.
        Assert.Equal(["JL_NadajIndeksKatalogowy 4, 2, 1, 'NAR######', 'NAR######', '', ''", "JL_NadajIndeksKatalogowy 4, 3, 2, 'NAR######', 'NAR######', '', ''"],
            target.Server.ProcedureCalls.Where(c => c.StartsWith("JL_NadajIndeksKatalogowy")));
        // The stock-taking item lands on the document the procedure opened, for the exported article and warehouse.
        Assert.Equal(["1;4;2;2;101"], target.Rows("SELECT D.ID_DOK_MAGAZYNOWEGO, D.ID_FIRMY, R.ID_MAGAZYNU, R.ID_ARTYKULU, A.POLE10 FROM REM_ARTYKUL R"
            + " JOIN DOKUMENT_MAGAZYNOWY D ON D.ID_DOK_MAGAZYNOWEGO = R.ID_DOK_MAGAZYNOWEGO AND D.ID_MAGAZYNU = R.ID_MAGAZYNU JOIN ARTYKUL A ON A.ID_ARTYKULU = R.ID_ARTYKULU AND A.ID_MAGAZYNU = R.ID_MAGAZYNU"));
    }

    [Fact]
    public async Task InsertGtCleanupClearsTheHelperFieldsOfTheExportedCompanyOnly()
    {
        using var staging = new StagingContext();
        using var target = Target(staging);
        staging.SelectPlugin(new PluginMain(), StagingContext.CsvSource(StagingContext.CsvTables));
        staging.ImportAndVerify("FIRMA", "MAGAZYN");
        await staging.Export();
        // An article in each company's warehouse, as the ARTYKUL export leaves them; the source database
        // the InsertGT plug-in reads the company from (source ID 1 = the staged FIRMA.ID_FIRMY).
        target.Execute("INSERT INTO ARTYKUL (ID_ARTYKULU, ID_MAGAZYNU, POLE9, POLE10) VALUES (1, 1, 'a', 'b'), (2, 2, 'c', 'd')");
        target.ExecuteOn("master", "CREATE DATABASE ZRODLO");
        target.ExecuteOn("ZRODLO", "CREATE TABLE pd__Podmiot (pd_Id INT)", "INSERT INTO pd__Podmiot (pd_Id) VALUES (1)");
        staging.SelectPlugin(new InsertGTImportPlugin.PluginMain(), target.Config("ZRODLO"));

        Assert.True(new WizardExportService(staging.Context).PostExportCleanup().IsSuccess);

        Assert.Equal(["1;a;b", "2;;"], target.Rows("SELECT ID_ARTYKULU, POLE9, POLE10 FROM ARTYKUL ORDER BY ID_ARTYKULU"));
        Assert.Equal(["1;x"], target.Rows("SELECT ID_KONTRAHENTA, POLE10 FROM KONTRAHENT"));
    }
}
