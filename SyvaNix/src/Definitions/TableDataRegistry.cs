/*
 * Collects every table definition into one ordered list. Each entry comes from its definition's
 * CreateTableData, given a position and the names of the tables it needs, and the positions 1 to
 * 37 follow list order. Prerequisite names are plain strings, so nothing here checks that they
 * match a registered table or that they appear earlier in the list. The first entry, Firma, gets
 * null instead of a list.
 */
using System.Collections.Generic;
using Shared.DataStructures;
using SyvaNix.Definitions.TableDataDefinitions.Dokument.Zamowienie;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Bank;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Cennik;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma.Pracownik;
using SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Urzedy;
using SyvaNix.Definitions.TableDataDefinitions.Magazyn;
using SyvaNix.Definitions.TableDataDefinitions.Magazyn.Artykul;
using SyvaNix.Definitions.TableDataDefinitions.Magazyn.Kategoria;
using SyvaNix.Definitions.TableDataDefinitions.Rozrachunek;
using SyvaNix.Definitions.TableDataDefinitions.Stan;
using FormaPlatnosci = SyvaNix.Definitions.TableDataDefinitions.Kontrahent.Firma.FormaPlatnosci;
using Magazyn = SyvaNix.Definitions.TableDataDefinitions.Magazyn.Magazyn;

namespace SyvaNix.Definitions;

public static class TableDataRegistry
{
    /// <summary>
    /// Builds fresh definitions on every call, so edits to the returned objects do not carry over
    /// to the next call. Some entries depend on several tables, such as Artykul at 26 with five
    /// names and Rozrachunek at 34 with five. A new entry should keep its position in step with its
    /// place in the list, as the existing entries do.
    /// </summary>
    public static List<TableData> RegisterDefinitions()
    {
        // Fully qualified names such as TableDataDefinitions.Magazyn.Cena.Cena and
        // TableDataDefinitions.Kontrahent.Kontrahent are needed where a class shares its name with
        // its namespace. The Magazyn and FormaPlatnosci aliases above settle the same clash for
        // those two names.
        return
        [
            Firma.CreateTableData(1, null),
            InterFirmaPozycja.CreateTableData(2, ["FIRMA"]),
            AdresyFirmy.CreateTableData(3, ["FIRMA"]),
            FormaPlatnosci.CreateTableData(4, ["FIRMA"]),
            Banki.CreateTableData(5, ["FIRMA"]),
            KasyFirmy.CreateTableData(6, ["FIRMA"]),
            RachunekFirmy.CreateTableData(7, ["FIRMA"]),
            Magazyn.CreateTableData(8, ["FIRMA"]),
            TableDataDefinitions.Magazyn.Cena.Cena.CreateTableData(9, ["FIRMA"]),
            DefinicjaNumeracji.CreateTableData(10, ["FIRMA"]),
            Urzedy.CreateTableData(11, ["FIRMA"]),
            RachunekUrzedu.CreateTableData(12, ["URZEDY"]),
            Pracownik.CreateTableData(13, ["FIRMA"]),
            RachunekPracownika.CreateTableData(14, ["PRACOWNIK"]),
            AdresyPracownika.CreateTableData(15, ["PRACOWNIK"]),
            KlasyfikacjaKontrahenta.CreateTableData(16, ["FIRMA"]),
            GrupaKontrahenta.CreateTableData(17, ["CENA"]),
            TableDataDefinitions.Kontrahent.Kontrahent.CreateTableData(18, ["KLASYFIKACJA_KONTRAHENTA"]),
            AdresyKontrahenta.CreateTableData(19, ["KONTRAHENT"]),
            MiejsceDostawy.CreateTableData(20, ["KONTRAHENT"]),
            Kontakt.CreateTableData(21, ["KONTRAHENT"]),
            RachunekKontrahenta.CreateTableData(22, ["KONTRAHENT"]),
            KategoriaArtykulu.CreateTableData(23, ["MAGAZYN"]),
            KategoriaArtykuluTree.CreateTableData(24, ["MAGAZYN"]),
            TableDataDefinitions.Magazyn.CenaKategorii.CenaKategoriiTableData.CreateTableData(25, ["CENA"]),
            TableDataDefinitions.Magazyn.Artykul.Artykul.CreateTableData(26,
                ["KATEGORIA_ARTYKULU", "KATEGORIA_ARTYKULU_TREE", "CENA", "JEDNOSTKA", "CENA_ARTYKULU"]),
            ArtykulBlob.CreateTableData(27, ["ARTYKUL"]),
            ArtykulOpis.CreateTableData(28, ["ARTYKUL"]),
            TableDataDefinitions.Magazyn.Artykul.CenaArtykulu.CreateTableData(29, ["ARTYKUL"]),
            TableDataDefinitions.Magazyn.Artykul.Jednostka.CreateTableData(30, ["ARTYKUL"]),
            KodKreskowy.CreateTableData(31, ["JEDNOSTKA"]),
            CennikIndywidualny.CreateTableData(32, ["ARTYKUL", "GRUPA_KONTRAHENTA"]),
            CennikKontrahenta.CreateTableData(33, ["KONTRAHENT", "ARTYKUL"]),
            Rozrachunek.CreateTableData(34,
                ["RACHUNEK_URZEDU", "RACHUNEK_PRACOWNIKA", "ADRESY_PRACOWNIKA", "RACHUNEK_KONTRAHENTA",
                    "RACHUNEK_FIRMY"]),
            RemArtykul.CreateTableData(35, ["JEDNOSTKA"]),
            TableDataDefinitions.Dokument.Zamowienie.Zamowienie.CreateTableData(36,
                ["RACHUNEK_KONTRAHENTA", "POZYCJA_ZAMOWIENIA"]),
            PozycjaZamowienia.CreateTableData(37, ["JEDNOSTKA", "ZAMOWIENIE"])
        ];
    }
}
