/*
 * Supplies the query and row mapping for GRUPA_KONTRAHENTA. The query lists the Grupy rows with
 * TypPodmiotu 0 and ties each one to a single firm id. MapRow copies each result record by alias
 * into a new row of the given TableData.
 */
using Microsoft.Data.SqlClient;
using Shared.DataStructures;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace InsertNexoImportPlugin.Definitions.Kontrahent;

public class GrupaKontrahenta : ISqlTableDefinition
{
    /// <summary>
    /// Nazwa tabeli - wymagana przez ITableDefinition.
    /// </summary>
    public string Name { get { return "GRUPA_KONTRAHENTA"; } }


    /// <summary>
    /// Pobranie danych z bazy źródłowej - wymagana przez ISqlTableDefinition.
    /// </summary>
    public string SelectSql
    {
        get
        {
            // @FirmaID comes from the active subject with Typ 2 and Podtyp 11. When no subject
            // matches, it stays NULL, so ID_FIRMY is NULL on every row; when several match, it
            // holds just one of them. NAZWA keeps at most 50 characters of the group name, and
            // OPIS keeps up to 200 of the same name.
            return @"
                DECLARE @FirmaID INT;
                SELECT @FirmaID = Podmioty.Id
                FROM [ModelDanychContainer].[Podmioty] 
                WHERE [Podmioty].[Typ] = 2 -- Firma
			      AND [Podmioty].[Podtyp] = 11 -- Moja firma 
                  AND [Podmioty].[Aktywny] = 1

                SELECT 
                    CAST(Grupy.Id AS NUMERIC(18,0)) AS ID_GRUPY,
                    CAST(@FirmaID AS NUMERIC(18,0)) AS ID_FIRMY,
                    CAST(NULL AS NUMERIC(18,0)) AS ID_CENY,
                    CAST(0 AS DECIMAL(8,4)) AS NARZUT,
                    CAST(Grupy.Nazwa AS VARCHAR(50)) AS NAZWA,
                    CAST(Grupy.Nazwa AS VARCHAR(200)) AS OPIS,
                    CAST(NULL AS NUMERIC(18,0)) AS SEMAFOR,
                    CAST(0 AS TINYINT) AS FLAGA_STANU,
                    CAST(0 AS TINYINT) AS DOMYSLNA
                FROM [ModelDanychContainer].[Grupy]  
                WHERE [Grupy].[TypPodmiotu] = 0";
        }
    }


    /// <summary>
    /// Stworzenie wiersza do wstawienia do bazy danych.
    /// </summary>
    public TableData MapRow(SqlDataReader reader, TableData tableData)
    {
        // Getter types follow the casts: NUMERIC and DECIMAL columns use GetDecimal and TINYINT
        // columns use GetByte, including the always-NULL ID_CENY and SEMAFOR.
        tableData.CreateRow()
            .AddColumn("ID_GRUPY", ReaderHelper.GetDecimal(reader, "ID_GRUPY"))
            .AddColumn("ID_FIRMY", ReaderHelper.GetDecimal(reader, "ID_FIRMY"))
            .AddColumn("ID_CENY", ReaderHelper.GetDecimal(reader, "ID_CENY"))
            .AddColumn("NARZUT", ReaderHelper.GetDecimal(reader, "NARZUT"))
            .AddColumn("NAZWA", ReaderHelper.GetString(reader, "NAZWA"))
            .AddColumn("OPIS", ReaderHelper.GetString(reader, "OPIS"))
            .AddColumn("SEMAFOR", ReaderHelper.GetDecimal(reader, "SEMAFOR"))
            .AddColumn("FLAGA_STANU", ReaderHelper.GetByte(reader, "FLAGA_STANU"))
            .AddColumn("DOMYSLNA", ReaderHelper.GetByte(reader, "DOMYSLNA"))
            .Insert();

        return tableData;
    }
}
