/*
 * Builds the definition of the order-line table: its columns with their types, and the query that
 * reads those lines out of a staging SQLite store. A single static method fills a TableData with
 * its columns in a fixed order and passes the caller's position and required-table list into it.
 * It then attaches a SQLite export command whose output columns match the structure by name.
 * Nothing is kept between calls, so each call returns a new definition built from scratch.
 */
using Shared.DataStructures;
using Shared.DataStructures.ExportQuery;
using Shared.Enums;
using static Shared.DataStructures.ColumnType;

namespace SyvaNix.Definitions.TableDataDefinitions.Dokument.Zamowienie;

/// <summary>
/// Has no fields and no instance members, and CreateTableData is its only entry point, so no state
/// carries over from one definition to the next.
/// </summary>
public class PozycjaZamowienia
{
    /// <summary>
    /// Builds the result in three steps: the initializer fills StructureColumns, then position and
    /// requiredTables go to ApplyPositionAndRequiredTables, then the export command is attached.
    /// The column list is built from name and ColumnType pairs, kept in the order they are written.
    /// Identifier columns use Numeric, quantities and prices use Decimal, and text uses Char or
    /// Varchar with lengths such as 1, 3, 10, 100 and 500. NR_SERII has a null length.
    /// ID_DOSTAWY_REZ is the only column that passes 18 and 0 in the third and fourth arguments.
    /// Several columns pass a trailing string: "0", "1" for PRZELICZNIK, or "NEWID()" for the GUID
    /// column.
    /// </summary>
    public static TableData CreateTableData(int position, List<string> requiredTables)
    {
        // The table is registered under the DOKUMENT parent and the Dokument root rather than its
        // own key, which groups order lines with the document data they belong to.
        var tableData = new TableData(name: "POZYCJA_ZAMOWIENIA", parent: "DOKUMENT", root: "Dokument")
        {
            StructureColumns =
            {
                new KeyValuePair<string, ColumnType>("ID_POZYCJI_ZAMOWIENIA", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, false, true, true)),
                new KeyValuePair<string, ColumnType>("ID_ZAMOWIENIA", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, true, false, false)),
                new KeyValuePair<string, ColumnType>("ID_ARTYKULU", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("ID_WARIANTU", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("KOD_VAT", new ColumnType(ColumnDataType.Char, 
                    3, null, null, true)),
                new KeyValuePair<string, ColumnType>("ZAMOWIONO", new ColumnType(ColumnDataType.Decimal,
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("ZREALIZOWANO", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("DO_REALIZACJI", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("ZAREZERWOWANO", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("DO_REZERWACJI", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, true, false, false, "0")),
                new KeyValuePair<string, ColumnType>("CENA_NETTO", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("CENA_BRUTTO", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("CENA_NETTO_WAL", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("CENA_BRUTTO_WAL", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("PRZELICZNIK", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "1")),
                new KeyValuePair<string, ColumnType>("JEDNOSTKA", new ColumnType(ColumnDataType.Varchar, 
                    10, null, null, true)),
                new KeyValuePair<string, ColumnType>("NARZUT", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("DO_REZ_USER", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("DO_REZ_POP", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("STAN_ZREALIZOWANO", new ColumnType(ColumnDataType.Decimal, 
                    null, null, null, false, false, false, "0")),
                new KeyValuePair<string, ColumnType>("TYP", new ColumnType(ColumnDataType.TinyInt, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("OPIS", new ColumnType(ColumnDataType.Varchar, 
                    500, null, null, true)),
                new KeyValuePair<string, ColumnType>("TRYBREJESTRACJI", new ColumnType(ColumnDataType.TinyInt, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("ZNACZNIK_CENY", new ColumnType(ColumnDataType.Char, 
                    1, null, null, true)),
                new KeyValuePair<string, ColumnType>("ID_POZYCJI_OFERTY", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("NR_SERII", new ColumnType(ColumnDataType.Varchar, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("DATA_WAZNOSCI", new ColumnType(ColumnDataType.Integer, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("ID_ETYKIETY", new ColumnType(ColumnDataType.Numeric, 
                    null, null, null, true)),
                new KeyValuePair<string, ColumnType>("GUID_POZYCJA_ZAMOWIENIA", new ColumnType(ColumnDataType.UniqueIdentifier,  
                    null, null, null, true, false, false, "NEWID()")),
                new KeyValuePair<string, ColumnType>("ID_DOSTAWY_REZ", new ColumnType(ColumnDataType.Decimal, 
                    null, 18, 0, true)),
                new KeyValuePair<string, ColumnType>("POLE1", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE2", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE3", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE4", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE5", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE6", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE7", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE8", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE9", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true)),
                new KeyValuePair<string, ColumnType>("POLE10", new ColumnType(ColumnDataType.Varchar,
                    100, null, null, true))
            }
        };

        // Runs once StructureColumns is complete, so this call sees every column declared above.
        // It also runs before ExportQueryBatch is assigned. This method reads position and
        // requiredTables only here and passes both on unchanged, without keeping its own copy. Its
        // only other use of requiredTables is the reference handed over on this line, so whatever
        // the called method does with that list is done to the caller's own instance.
        tableData.ApplyPositionAndRequiredTables(position, requiredTables);
        
        // The export reads the staging SQLite tables and swaps the internal order and
        // article keys for their idExport values, aliased back to ID_ZAMOWIENIA and ID_ARTYKULU,
        // so the target database receives the export identifiers in the column names of the
        // structure. ID_POZYCJI_ZAMOWIENIA is not selected, so the source key of each line never
        // travels with the row. Both joins are inner joins: a line whose order or article finds no
        // match is silently left out of the export rather than exported with a null key. The
        // article is matched only within the same ID_MAGAZYNU as its order, so an article that
        // exists only in another warehouse drops the line too. Every other selected column keeps
        // its name and order from StructureColumns, so adding a column to the structure needs a
        // matching entry here.
        tableData.ExportQueryBatch = new ExportQueryBatch
        {
            SqlExport = new ExportQueryCommand(Shared.DataStructures.ExportQuery.ExportQuerySource.SQLite,
        @"SELECT 
	                   ZAMOWIENIE.idExport AS ID_ZAMOWIENIA,
                       ARTYKUL.idExport AS ID_ARTYKULU,
                       POZYCJA_ZAMOWIENIA.ID_WARIANTU, 
                       POZYCJA_ZAMOWIENIA.KOD_VAT, 
                       POZYCJA_ZAMOWIENIA.ZAMOWIONO, 
                       POZYCJA_ZAMOWIENIA.ZREALIZOWANO, 
                       POZYCJA_ZAMOWIENIA.DO_REALIZACJI, 
                       POZYCJA_ZAMOWIENIA.ZAREZERWOWANO, 
                       POZYCJA_ZAMOWIENIA.DO_REZERWACJI, 
                       POZYCJA_ZAMOWIENIA.CENA_NETTO, 
                       POZYCJA_ZAMOWIENIA.CENA_BRUTTO, 
                       POZYCJA_ZAMOWIENIA.CENA_NETTO_WAL, 
                       POZYCJA_ZAMOWIENIA.CENA_BRUTTO_WAL, 
                       POZYCJA_ZAMOWIENIA.PRZELICZNIK, 
                       POZYCJA_ZAMOWIENIA.JEDNOSTKA, 
                       POZYCJA_ZAMOWIENIA.NARZUT, 
                       POZYCJA_ZAMOWIENIA.DO_REZ_USER, 
                       POZYCJA_ZAMOWIENIA.DO_REZ_POP, 
                       POZYCJA_ZAMOWIENIA.STAN_ZREALIZOWANO, 
                       POZYCJA_ZAMOWIENIA.TYP, 
                       POZYCJA_ZAMOWIENIA.OPIS, 
                       POZYCJA_ZAMOWIENIA.TRYBREJESTRACJI, 
                       POZYCJA_ZAMOWIENIA.ZNACZNIK_CENY, 
                       POZYCJA_ZAMOWIENIA.ID_POZYCJI_OFERTY, 
                       POZYCJA_ZAMOWIENIA.NR_SERII, 
                       POZYCJA_ZAMOWIENIA.DATA_WAZNOSCI, 
                       POZYCJA_ZAMOWIENIA.ID_ETYKIETY, 
                       POZYCJA_ZAMOWIENIA.GUID_POZYCJA_ZAMOWIENIA, 
                       POZYCJA_ZAMOWIENIA.ID_DOSTAWY_REZ, 
                       POZYCJA_ZAMOWIENIA.POLE1, 
                       POZYCJA_ZAMOWIENIA.POLE2, 
                       POZYCJA_ZAMOWIENIA.POLE3, 
                       POZYCJA_ZAMOWIENIA.POLE4, 
                       POZYCJA_ZAMOWIENIA.POLE5, 
                       POZYCJA_ZAMOWIENIA.POLE6, 
                       POZYCJA_ZAMOWIENIA.POLE7, 
                       POZYCJA_ZAMOWIENIA.POLE8, 
                       POZYCJA_ZAMOWIENIA.POLE9, 
                       POZYCJA_ZAMOWIENIA.POLE10
                FROM POZYCJA_ZAMOWIENIA
                JOIN ZAMOWIENIE ON POZYCJA_ZAMOWIENIA.ID_ZAMOWIENIA = ZAMOWIENIE.ID_ZAMOWIENIA
                JOIN ARTYKUL ON POZYCJA_ZAMOWIENIA.ID_ARTYKULU = ARTYKUL.POLE10 AND ZAMOWIENIE.ID_MAGAZYNU = ARTYKUL.ID_MAGAZYNU")
        };
        
        // Returns the instance built in this call, with its structure, the position and required
        // tables it was given, and the export batch all set. Because every call runs the
        // initializer again, two calls give two separate TableData objects with their own column
        // lists. The caller therefore gets a complete definition and needs no further setup before
        // using its structure or export query.
        return tableData;
    }
}
