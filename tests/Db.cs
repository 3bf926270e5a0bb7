/*
 * Builds the test schema once per process and hands out list dialogs over it. Ready runs its
 * statements in order through Run, which opens and at once closes a result set for each one, and
 * only then sets _bReady, so later calls return straight away. Dialog and ProcDialog call Ready
 * first, so a test can ask for a dialog without preparing the database itself.
 */
using System.Windows.Forms;
using DG.Common.Utils.Format;
using DG.DB;
using DG.DB.Utils.ControlBL;

namespace DG.Controls.Tests
{
    /// <summary>
    /// The tables and the procedure that the tests read, made once in the throwaway MariaDB.
    /// items holds 2000 rows; every tenth has a NULL code; tags marks every fifth item.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Static, so the schema is shared by every test in the process; it is set only after the
        /// last statement succeeds, so a statement that throws leaves it false and the next call
        /// starts again from the DROP.
        /// </summary>
        private static bool _bReady = false;

        /// <summary>
        /// In list_items a NULL pwhere makes CONCAT return NULL, so IFNULL drops the WHERE clause
        /// entirely, and a NULL psort orders by the first column.
        /// </summary>
        public static void Ready()
        {
            if (_bReady) return;
            // Order matters: fruits is created LIKE items, so items must exist first. For example
            // seq 4 gives 'Item 0004', code CHAR(65 + 4), amount 5.00 and active true, while seq
            // 10 gets a NULL code and seq 3 is inactive because 3 % 3 is 0.
            foreach (string strSQL in new[]
            {
                "DROP TABLE IF EXISTS items, fruits, tags",
                "CREATE TABLE items (id INT PRIMARY KEY, name VARCHAR(40), code VARCHAR(10) NULL, created DATETIME, amount DECIMAL(12,2), active BOOLEAN)",
                "INSERT INTO items SELECT seq, CONCAT('Item ', LPAD(seq, 4, '0')), CASE WHEN seq % 10 = 0 THEN NULL ELSE CHAR(65 + seq % 7) END, "
                    + "'2020-01-01' + INTERVAL seq DAY, seq * 1.25, seq % 3 <> 0 FROM seq_1_to_2000",
                "CREATE TABLE fruits LIKE items",
                "INSERT INTO fruits VALUES (1, 'pear', 'B', '2024-01-03', 1234.5, 1), (2, 'apple', NULL, '2024-01-01', 3, 0), (3, 'fig', 'A', '2024-01-02', 20, 1)",
                "CREATE TABLE tags (item_id INT, tag VARCHAR(10))",
                "INSERT INTO tags SELECT seq, 'five' FROM seq_1_to_2000 WHERE seq % 5 = 0",
                "DROP PROCEDURE IF EXISTS list_items",
                "CREATE PROCEDURE list_items(p0 INT, psort VARCHAR(400), pwhere VARCHAR(400)) BEGIN "
                    + "SET @q = CONCAT('SELECT id, name, code, created, amount FROM fruits', IFNULL(CONCAT(' WHERE ', pwhere), ''), ' ORDER BY ', IFNULL(psort, '1')); "
                    + "PREPARE s FROM @q; EXECUTE s; DEALLOCATE PREPARE s; END",
            })
            {
                Run(strSQL);
            }
            _bReady = true;
        }

        public static void Run(string strSQL)
        {
            Results rs;
            // The result set is closed at once because none of these statements returns rows that
            // the tests read.
            Connection.GetResults(strSQL, out rs);
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// A dialog over items (or fruits): the ID, then Name, Code, Created and an Amount in money.
        /// </summary>
        public static CoListDialog Dialog(string strTable = "items")
        {
            Ready();
            // The id column gets no ColumnSettings entry, and amount is aliased to Amount, which
            // is the name the currency-formatted setting uses.
            var dialog = new CoListDialog { DialogType = "Items", SQLSelect = "SELECT id, name, code, created, amount AS Amount", SQLFrom = "FROM " + strTable };
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Name" });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Code", Width = 60 });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Created" });
            dialog.ColumnSettings.Add(new ColumnInfo { ColumnName = "Amount", Alignment = HorizontalAlignment.Right, FormatHint = DataFormatHint.Currency });
            return dialog;
        }

        public static CoListDialog ProcDialog()
        {
            // Keeps the column settings from Dialog but replaces the query with the list_items
            // procedure, which selects from fruits; SQLFrom is emptied because the procedure
            // builds its own FROM.
            CoListDialog dialog = Dialog();
            dialog.IsProcType = true;
            dialog.SQLSelect = "list_items";
            dialog.SQLFrom = "";
            return dialog;
        }
    }
}
