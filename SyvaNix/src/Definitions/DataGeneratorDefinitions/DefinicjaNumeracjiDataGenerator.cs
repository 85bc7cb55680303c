/*
 * Pushes numbering formats from SQLite into SQL Server DEFINICJA_NUMERACJI and keeps the matching
 * current-year counters in NUMERACJA in step. The SQLite rows are joined to FIRMA so that ID_FIRMY
 * carries the company's idExport. For each row with a type and a document, the code first counts
 * SQL Server definitions that have a different FORMAT. Only when such definitions exist does it
 * update the format, set or create the counter using ID_ZASOBU as LAST_ID, and mark the SQLite
 * definition's idExport. All SQL Server changes run in one transaction committed at the end; the
 * SQLite marks are written immediately.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Shared.Connections.MsSql;
using SyvaNix.Services.Export;
using SyvaNix.Services.Export.DataGenerator;

namespace SyvaNix.Definitions.DataGeneratorDefinitions;

public class DefinicjaNumeracjiDataGenerator : IDataGenerator
{
    public void Execute(ExportContext context)
    {
        using SqlConnection msSqlConnection = MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig);

        var definicjaNumeracjiRows = GetDefinicjaNumeracjiListFromSqlite(context);
        if (definicjaNumeracjiRows.Count > 0)
        {
            UpdateMssqlDefinicjaNumeracji(context, msSqlConnection, definicjaNumeracjiRows);
        }
    }

    /// <summary>
    /// The inner JOIN drops definitions whose company has no FIRMA row. The alias turns the
    /// company's idExport into the ID_FIRMY sent to SQL Server.
    /// </summary>
    private List<Dictionary<string, object>> GetDefinicjaNumeracjiListFromSqlite(ExportContext context)
    {
        const string sqliteQuery = @"SELECT FIRMA.idExport AS ID_FIRMY,
                                DEFINICJA_NUMERACJI.DOKUMENT,
                                DEFINICJA_NUMERACJI.ID_TYPU,
                                DEFINICJA_NUMERACJI.ID_ZASOBU,
                                DEFINICJA_NUMERACJI.FORMAT,
                                DEFINICJA_NUMERACJI.OKRESNUMERACJI,
                                DEFINICJA_NUMERACJI.PARAMETR1,
                                DEFINICJA_NUMERACJI.PARAMETR2
                         FROM DEFINICJA_NUMERACJI
                         JOIN FIRMA ON FIRMA.ID_FIRMY = DEFINICJA_NUMERACJI.ID_FIRMY;";

        return QueryExecutor.ExecuteSqliteQuery(context, sqliteQuery).Value;
    }

  
    /// <summary>
    /// Rows are matched by type, document and company. A definition that does not exist in SQL
    /// Server, or already has the same format, gives a count of 0 and is neither inserted nor
    /// touched.
    /// </summary>
    private void UpdateMssqlDefinicjaNumeracji(ExportContext context,SqlConnection msSqlConnection,List<Dictionary<string, object>> rows)
    {
         using var transaction = msSqlConnection.BeginTransaction();
         // Counts only rows whose FORMAT differs, so a definition whose format already matches
         // triggers no update and no counter change.
         const string checkQuery = @"
                SELECT COUNT(1)
                FROM DEFINICJA_NUMERACJI
                WHERE ID_TYPU = @ID_TYPU
                  AND DOKUMENT = @DOKUMENT
                  AND FORMAT <> @FORMAT
                  AND ID_FIRMY = @ID_FIRMY;";

        const string updateQuery = @"UPDATE DEFINICJA_NUMERACJI
                  SET FORMAT = @FORMAT
                  WHERE ID_TYPU = @ID_TYPU
                    AND DOKUMENT = @DOKUMENT
                    AND FORMAT <> @FORMAT
                    AND ID_FIRMY = @ID_FIRMY;";

        using var checkCmd = msSqlConnection.CreateCommand();
        using var updateCmd = msSqlConnection.CreateCommand();

        checkCmd.Transaction = transaction;
        checkCmd.CommandType = CommandType.Text;
        checkCmd.CommandText = checkQuery;

        updateCmd.Transaction = transaction;
        updateCmd.CommandType = CommandType.Text;
        updateCmd.CommandText = updateQuery;

        foreach (var row in rows)
        {
            var ewId_typuVal = MapDbNull(row, "ID_TYPU");
            // The variable okres holds the DOKUMENT value, not a period.
            var okres = MapDbNull(row, "DOKUMENT");
            var ewFORMATVal = MapDbNull(row, "FORMAT");
            var ewIdZasobu = MapDbNull(row, "ID_ZASOBU");
            var ewId_firmyVal = MapDbNull(row, "ID_FIRMY");

            // Only ID_TYPU and DOKUMENT are required. FORMAT, ID_ZASOBU and ID_FIRMY may be
            // DBNull, and Convert.ToString turns DBNull into an empty string.
            if (ewId_typuVal!= DBNull.Value && okres != DBNull.Value)
            {
                string id_typu = Convert.ToString(ewId_typuVal);
                string DOKUMENT = Convert.ToString(okres);
                string format = Convert.ToString(ewFORMATVal);
                string id_zasobu = Convert.ToString(ewIdZasobu);
                string id_firmy = Convert.ToString(ewId_firmyVal);

                checkCmd.Parameters.Clear();
                // The check passes every value as a string, so SQL Server converts them when
                // comparing with the typed columns.
                checkCmd.Parameters.AddWithValue("@ID_TYPU", id_typu);
                checkCmd.Parameters.AddWithValue("@DOKUMENT", DOKUMENT);
                checkCmd.Parameters.AddWithValue("@FORMAT", format);
                checkCmd.Parameters.AddWithValue("@ID_FIRMY", id_firmy);

                int checkResult = 0;
                try
                {
                    var checkObj = checkCmd.ExecuteScalar();
                    if (checkObj != null && checkObj != DBNull.Value)
                    {
                        checkResult = Convert.ToInt32(checkObj);
                    }
                }
                catch (SqlException)
                {
                    // A failing check skips this row only; earlier updates stay in the
                    // transaction.
                    continue;
                }
                // A non-zero count means at least one SQL Server definition has a different format
                // and will be changed.
                if (checkResult != 0)
                {
                    updateCmd.Parameters.Clear();
                    // These conversions sit outside the try, so an ID_TYPU that is not a decimal,
                    // or a DOKUMENT outside 0 to 255, throws out of the method and the transaction
                    // is never committed.
                    updateCmd.Parameters.AddWithValue("@ID_TYPU", Convert.ToDecimal(id_typu)); 
                    updateCmd.Parameters.AddWithValue("@DOKUMENT", Convert.ToByte(DOKUMENT)); 
                    updateCmd.Parameters.AddWithValue("@FORMAT", Convert.ToString(format));
                    updateCmd.Parameters.AddWithValue("@ID_FIRMY", Convert.ToString(id_firmy));

                    try
                    {
                        // The order inside the try is: update, then counter, then SQLite mark. If
                        // the counter statement throws a SqlException, the SQLite mark is skipped
                        // while the format update stays in the transaction.
                        updateCmd.ExecuteNonQuery();
                        
                        InsertUpdateMssqlLastIDNumeracja(msSqlConnection, transaction, id_firmy, id_zasobu, DOKUMENT, id_typu);
                        // This SQLite write is not part of the SQL Server transaction, so it stays
                        // even if a later failure stops the commit.
                        UpdateSqliteIdExport(context, Convert.ToDecimal(id_typu),Convert.ToByte(DOKUMENT));
                    }
                    catch (SqlException)
                    {
                    }
                }
            }
        }

        // Commits all format updates and counter changes made in the loop together.
        transaction.Commit();
    }

    /// <summary>
    /// Sets idExport to the type id on every SQLite definition with that type and document,
    /// whatever the company. For example, type 5 and document 1 yields SET idExport = 5 WHERE
    /// ID_TYPU = '5' AND DOKUMENT = '1'. A type id of 0 writes nothing.
    /// </summary>
    private void UpdateSqliteIdExport(ExportContext context,decimal ID_TYPU, byte DOKUMENT)
    {
        var strQuery = string.Empty;
        if (ID_TYPU != 0)
        {
            strQuery = $"UPDATE DEFINICJA_NUMERACJI SET idExport = {ID_TYPU} WHERE ID_TYPU = '{ID_TYPU}' AND DOKUMENT = '{DOKUMENT}';";
            QueryExecutor.ExecuteSqliteQuery(context, strQuery);
        }
    }

    /// <summary>
    /// Sets LAST_ID on the current-year counters for this company, document and type, where the
    /// device id is 0. If no such counter exists, it creates one. Documents 1 and 2, other than
    /// types 12 and 13, get one counter per MAGAZYN row of the company, and none if the company has
    /// no MAGAZYN rows. Every other case gets a single counter with ID_MAGAZYNU 0. For example,
    /// document 1, type 7 and a company with warehouses 1 and 2 inserts two counters.
    /// </summary>
    private void InsertUpdateMssqlLastIDNumeracja(SqlConnection msSqlConnection, SqlTransaction transaction, string id_firmy , string last_id, string dokument, string id_typu)
    {
        // The UPDATE left-joins MAGAZYN, so every counter found by the EXISTS test is changed,
        // including those with ID_MAGAZYNU 0.
        var query = @"
                                IF EXISTS
	                                (SELECT 1 
	                                 FROM NUMERACJA 
	                                 WHERE ID_FIRMY = @ID_FIRMY 
	                                   AND DOKUMENT = @DOKUMENT
	                                   AND TYP_DOKUMENTU = @TYP_DOKUMENTU
	                                   AND OKRES = YEAR(GETDATE())  
	                                   AND ID_URZADZENIA = 0)
                                BEGIN
                                 UPDATE NUMERACJA 
                                 SET LAST_ID = @LAST_ID 
                                 FROM NUMERACJA
                                 LEFT JOIN MAGAZYN ON NUMERACJA.ID_MAGAZYNU = MAGAZYN.ID_MAGAZYNU AND NUMERACJA.ID_FIRMY = MAGAZYN.ID_FIRMY
                                 WHERE NUMERACJA.ID_FIRMY = @ID_FIRMY 
                                   AND NUMERACJA.DOKUMENT = @DOKUMENT 
                                   AND NUMERACJA.TYP_DOKUMENTU = @TYP_DOKUMENTU 
                                   AND NUMERACJA.OKRES = YEAR(GETDATE()) 
                                   AND NUMERACJA.ID_URZADZENIA = 0 
                                END
                                ELSE
                                BEGIN
                                    IF @DOKUMENT IN (1,2) AND @TYP_DOKUMENTU NOT IN (12, 13) -- ZO, ZD
                                    BEGIN
		                                INSERT INTO NUMERACJA 
			                                (ID_FIRMY,
			                                DOKUMENT,
			                                TYP_DOKUMENTU,
			                                ID_MAGAZYNU,
			                                OKRES,
			                                ID_URZADZENIA,
			                                LAST_ID)  
		                                SELECT MAGAZYN.ID_FIRMY
			                                ,@DOKUMENT
			                                ,@TYP_DOKUMENTU
			                                ,CASE
			                                WHEN @DOKUMENT IN (1,2) THEN MAGAZYN.ID_MAGAZYNU
			                                ELSE 0 END
			                                ,YEAR(GETDATE())
			                                ,0
			                                ,@LAST_ID
		                                FROM MAGAZYN
		                                WHERE ID_FIRMY = @ID_FIRMY
	                                END
	                                ELSE
	                                BEGIN		
		                               INSERT INTO NUMERACJA 
			                           (
                                            ID_FIRMY,
			                                DOKUMENT,
			                                TYP_DOKUMENTU,
			                                ID_MAGAZYNU,
			                                OKRES,
			                                ID_URZADZENIA,
			                                LAST_ID
                                       )  
                                       VALUES
                                       (
                                             @ID_FIRMY
			                                ,@DOKUMENT
			                                ,@TYP_DOKUMENTU
			                                ,0
			                                ,YEAR(GETDATE())
			                                ,0
			                                ,@LAST_ID
                                       )
	                                END
                                END";
        // The command joins the caller's transaction, so the counter change commits or rolls back
        // together with the format update. The year comes from the SQL Server clock through
        // GETDATE.
        var msSqlCmd = msSqlConnection.CreateCommand();
        msSqlCmd.Transaction = transaction;
        msSqlCmd.CommandType = CommandType.Text;
        msSqlCmd.CommandText = query;
        msSqlCmd.Parameters.AddWithValue("@ID_FIRMY", id_firmy);
        msSqlCmd.Parameters.AddWithValue("@DOKUMENT", dokument);
        msSqlCmd.Parameters.AddWithValue("@TYP_DOKUMENTU", id_typu);
        // LAST_ID receives the ID_ZASOBU text from SQLite; an empty string stands for a missing
        // value.
        msSqlCmd.Parameters.AddWithValue("@LAST_ID", last_id);
        msSqlCmd.ExecuteNonQuery();

    }
    
    /// <summary>
    /// Returns DBNull for a missing key, a null value or a whitespace-only string; other values
    /// pass through unchanged.
    /// </summary>
    private object MapDbNull(Dictionary<string, object> row, string key)
    {
        return row.ContainsKey(key) && row[key] != null
            ? (row[key] as string is string s && string.IsNullOrWhiteSpace(s) ? (object)DBNull.Value : row[key])
            : DBNull.Value;
    }

}
