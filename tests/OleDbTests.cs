/*
 * Checks ClassOLEDB against workbooks built here with ClosedXML. MakeInput writes one shared input
 * file, once, into a temp folder made for this run. Each test opens it through Read, runs queries
 * with Q, and asserts on the rows, the validation messages or the IsError flag. The constructor
 * makes a new empty drawing active, which the layer and linetype checks compare against, and hooks
 * CloseMessages on Application.Idle so error message boxes close themselves; Dispose unhooks it.
 * The queries follow the SQL shapes the plug-in sends, so results follow Jet rules such as text
 * compared without case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Caldaria.Toolcaz.UTILS;
using ClosedXML.Excel;
using Xunit;

namespace Toolcaz.Tests
{
    /// <summary>
    /// The SQL shapes the plug-in sends, run through ClassOLEDB against workbooks the tests make
    /// (the OLE DB stand-in off Windows: ClosedXML + in-memory SQLite).
    /// </summary>
    public class OleDbTests : IDisposable
    {
        /// <summary>
        /// A random eight-character suffix gives each run its own folder, so files from earlier or
        /// parallel runs are not shared.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "toolcaz-oledb-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
        /// <summary>
        /// xUnit makes a new instance for each test, so the Lazy in a static field writes the input
        /// workbook once for all of them.
        /// </summary>
        static readonly Lazy<string> Input = new Lazy<string>(MakeInput);

        public OleDbTests()
        {
            // Each test gets a fresh active document named oledb.json.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = new Document(new Database(), "oledb.json");
            System.Windows.Forms.Application.Idle += CloseMessages;
        }

        public void Dispose() => System.Windows.Forms.Application.Idle -= CloseMessages;

        // ClassOLEDB shows each error in a message box: the user closes it.
        static void CloseMessages(object sender, EventArgs e)
        {
            // OpenForms is copied before closing, because Close changes the collection being
            // enumerated.
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) form.Close();
        }

        /// <summary>
        /// Strings stay text and any other non-null value is stored as a double; null leaves the
        /// cell empty, and an empty row leaves a blank sheet row.
        /// </summary>
        static void Sheet(XLWorkbook wb, string name, string head, params object[][] rows)
        {
            var ws = wb.AddWorksheet(name);
            string[] cols = head.Split(',');
            for (int c = 0; c < cols.Length; c++) ws.Cell(1, c + 1).SetValue(cols[c]);
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] is string s) ws.Cell(r + 2, c + 1).SetValue(s);
                    else if (rows[r][c] != null) ws.Cell(r + 2, c + 1).SetValue(Convert.ToDouble(rows[r][c]));
        }

        static object[] R(params object[] v) => v;

        static string MakeInput()
        {
            string path = Path.Combine(Dir, "input.xlsx");
            using (var wb = new XLWorkbook())
            {
                // This sheet holds the edge cases: a blank third row, N4's text "x" in a number
                // column and its empty layer, and SWMM_TYPE in mixed case for UCASE.
                Sheet(wb, "BLOCKS", "ID,X_COORD,Y_COORD,ELEVATION,BCK_LAYER,SWMM_TYPE",
                    R("N1", 10, 20, 100.12345, "0;1;Continuous", "junction"), R("N2", 30, 40, 99.5, "EJE;2;DASHED", "OUTFALL"),
                    R(), R("N3", 50, 5, 98, "EJE;3;Continuous", "Junction"), R("N4", "x", 1, 97, null, "storage"));
                // P3 points at N9, which BLOCKS lacks, and P9 is the only link in plane 2.
                Sheet(wb, "WPROFILE", "ID,ID_FROM,ID_TO,PLANE,PROFILE,ELEV_FROM,ELEV_TO,GRADIENT_FROM,START_LINK",
                    R("P1", "N1", "N2", 1, 1, 100, 99.5, 101, 1), R("P2", "N2", "N3", 1, 2, 99.5, 98, 100.5, 1),
                    R("P3", "N2", "N9", 1, 2, 99, 97, 100, 1), R("P9", "N1", "N3", 2, 1, 50, 40, 60, 0));
                // P1's vertices are listed out of index order so that ORDER BY has something to
                // sort.
                Sheet(wb, "VERTICES", "ID,INDEX_V,X_COORD,GRADIENT", R("P1", 2, 15, 102), R("P1", 1, 12, 103), R("P9", 1, 1, 200));
                // S1 and S2 tie on INVERT_FROM 10.5, so the second sort key, diameter descending,
                // decides their order.
                Sheet(wb, "SEQ_POLYLINES", "ID,ID_FROM,ID_TO,INVERT_FROM,DIAMETER_MM",
                    R("S1", "A", "B", 10.5, 200), R("S2", "A", "C", 10.5, 300), R("S3", "A", "D", 11, 250), R("S4", "B", "C", 9.75, 200));
                // The blank first row means TOP 1 only gets A/C if the blank row is filtered out.
                Sheet(wb, "SEQ_PATH", "P_START,P_END", R(), R("A", "C"), R("B", "D"));
                wb.SaveAs(path);
            }
            return path;
        }

        /// <summary>
        /// Defaults to the shared input and fails the test at once if the file did not open.
        /// </summary>
        static ClassOLEDB Read(string path = null)
        {
            var ole = new ClassOLEDB(path ?? Input.Value, ClassOLEDB.ModeFile.fileRead);
            Assert.False(ole.IsError);
            return ole;
        }

        static DataRowCollection Q(ClassOLEDB ole, string sql)
        {
            ole.CreateDataSet(sql);
            // The SQL text is the failure message, so a failing query shows which one it was.
            Assert.True(ole.MyDataSet.Tables.Count == 1, sql); // a failed query leaves MyDataSet empty
            return ole.MyDataSet.Tables[0].Rows;
        }

        /// <summary>
        /// DBNull is shown as "NULL", so missing values stay visible in the joined string.
        /// </summary>
        static string Col(DataRowCollection rows, string col) => string.Join(",", rows.Cast<DataRow>().Select(r => r[col] is DBNull ? "NULL" : r[col].ToString()));

        [Fact]
        public void ValidationReportsMissingSheetColumnLayersAndMinorityTypedCells()
        {
            var ole = Read();
            Assert.True(ole.ValidateExistSheet("BLOCKS"));
            Assert.False(ole.ValidateExistSheet("EPA_NODE"));
            Assert.Equal("\nHoja [EPA_NODE] no existe en el archivo seleccionado", ole.FailGeneral);

            // ALL_COLUMNS comes back false because DIAMETER is missing, while the present columns
            // come back true.
            var cols = ole.ValidateColumns("BLOCKS", new Dictionary<string, bool> { { "ID", false }, { "X_COORD", false }, { "DIAMETER", false }, { "ALL_COLUMNS", true } });
            Assert.True(cols["ID"] && cols["X_COORD"]);
            Assert.False(cols["ALL_COLUMNS"]);
            Assert.Equal("\nHoja [BLOCKS]:\n *DIAMETER", ole.FailFieldsXLS);

            // SELECT DISTINCT col … WHERE col IS NOT NULL OR col <> '': the drawing has layer 0 and
            // linetype Continuous only
            ole.ValidateLayers("BLOCKS", "BCK_LAYER");
            // The first part of each BCK_LAYER value is checked as a layer and the third as a
            // linetype. EJE appears in two rows but is reported once, and 0 and Continuous pass.
            Assert.Equal("\nHoja [BLOCKS]:\n *EJE", ole.FailLayers);
            Assert.Equal("\nHoja [BLOCKS]:\n *DASHED", ole.FailLinetypes);

            // X_COORD is mostly numbers: its text cell "x" comes back NULL, as ACE returns it, and
            // the "double" check reports that row; the empty sheet row is filtered out
            var rows = Q(ole, "SELECT BCK.ID, BCK.X_COORD FROM [BLOCKS$] BCK WHERE BCK.ID IS NOT NULL OR BCK.ID <> '';");
            // After the blank row is dropped, the rows are N1 to N4, so N4's text cell gives the
            // final NULL.
            Assert.Equal("10,30,50,NULL", Col(rows, "X_COORD"));
            // The column comes back typed as double, not as text.
            Assert.Equal(typeof(double), rows[0]["X_COORD"].GetType());
            ole.ValidateDataSet("BLOCKS", rows, new Dictionary<string, string> { { "ID", "string" }, { "X_COORD", "double" } });
            // The reported number is the row's index among the returned rows plus two: N4 is the
            // fourth row returned (index 3), giving Fila 5, although the blank row places it on
            // sheet row 6.
            Assert.StartsWith("\nHoja [BLOCKS]:\nFila 5 -> X_COORD no es del tipo double", ole.FailValues);
            ole.CloseConnection();
        }

        [Fact]
        public void FiltersAliasesRoundUcaseOrderAndTop()
        {
            var ole = Read();
            var rows = Q(ole, @"SELECT
                    NODES.ID, NODES.X_COORD, ROUND(NODES.ELEVATION,3) AS ELEVATION
                 FROM [BLOCKS$] NODES
                    WHERE NODES.ID IS NOT NULL OR NODES.ID <> '';");
            // The blank sheet row is filtered out, leaving the four nodes in sheet order.
            Assert.Equal("N1,N2,N3,N4", Col(rows, "ID"));
            // ROUND(100.12345, 3) gives 100.123.
            Assert.Equal(100.123, rows[0]["ELEVATION"]);

            rows = Q(ole, @"SELECT JUNCT.ID FROM [BLOCKS$] JUNCT
                    WHERE (JUNCT.ID IS NOT NULL OR JUNCT.ID <> '') AND UCASE(JUNCT.SWMM_TYPE) = 'JUNCTION';");
            // "junction" and "Junction" match after UCASE; OUTFALL and storage do not.
            Assert.Equal("N1,N3", Col(rows, "ID"));

            // text compares without case, as Jet does
            rows = Q(ole, "SELECT ID, INDEX_V, X_COORD FROM [VERTICES$] WHERE ID = 'p1' ORDER BY INDEX_V ASC;");
            // 'p1' matches P1, and INDEX_V order gives 12 (index 1) before 15 (index 2).
            Assert.Equal("12,15", Col(rows, "X_COORD"));

            rows = Q(ole, "SELECT SEQ.ID AS ID, SEQ.INVERT_FROM AS INVERT_FROM, SEQ.DIAMETER_MM AS DIAMETER_MM FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_FROM = 'A' ORDER BY SEQ.INVERT_FROM ASC, SEQ.DIAMETER_MM DESC;");
            // S2 comes before S1 because, on the 10.5 tie, 300 sorts ahead of 200 descending; S3
            // at 11 comes last.
            Assert.Equal("S2,S1,S3", Col(rows, "ID"));

            rows = Q(ole, @"SELECT TOP 1 
                    PATH.P_START AS P_START,
                    PATH.P_END AS P_END  
                 FROM [SEQ_PATH$] PATH 
                    WHERE PATH.P_START IS NOT NULL OR PATH.P_START <> '' OR PATH.P_END IS NOT NULL OR PATH.P_END <> '';");
            // Single also checks that TOP 1 returned exactly one row.
            Assert.Equal("A/C", rows.Cast<DataRow>().Single()["P_START"] + "/" + rows[0]["P_END"]);
            ole.CloseConnection();
        }

        [Fact]
        public void AggregatesUnionsJoinsAndGroups()
        {
            var ole = Read();
            // {0} appears three times and is filled by string.Format; UNION removes duplicate
            // values before MAX.
            const string maxY = @"SELECT MAX(Result.Y) AS MaxY FROM (
                SELECT ELEV_FROM AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                UNION SELECT ELEV_TO AS Y FROM [WPROFILE$] WHERE PLANE = {0} 
                UNION SELECT GRADIENT_FROM AS Y FROM[WPROFILE$] WHERE PLANE = {0} ) Result;";
            // Plane 1 holds 100, 99.5, 101, 99.5, 98, 100.5, 99, 97 and 100, so the maximum is
            // 101.
            Assert.Equal(101.0, Q(ole, string.Format(maxY, 1))[0]["MaxY"]);
            // No link has plane 7, so MAX over no rows is NULL rather than an error.
            Assert.Equal(DBNull.Value, Q(ole, string.Format(maxY, 7))[0]["MaxY"]);

            var rows = Q(ole, @"SELECT MAX(Y) AS MaxGY FROM (
                SELECT GRADIENT_FROM AS Y FROM [WPROFILE$] WHERE PLANE = 2 UNION
                SELECT GRADIENT AS Y FROM [VERTICES$] WHERE ID IN ( SELECT ID FROM [WPROFILE$] WHERE PLANE = 2));");
            // For plane 2, P9's gradient of 60 and its vertex gradient of 200 give 200.
            Assert.Equal(200.0, rows[0]["MaxGY"]);

            // Plane 1 has profiles 1, 2 and 2, so DISTINCT returns 1 and 2.
            Assert.Equal("1,2", Col(Q(ole, "SELECT DISTINCT PROFILE AS Profile FROM [WPROFILE$] WHERE PLANE = 1"), "Profile"));

            // P3's ID_TO has no BLOCKS row: the inner join drops it
            rows = Q(ole, @"SELECT PROFILE.ID AS ID , NFROM.X_COORD AS X_COORD_FROM, NTO.X_COORD AS X_COORD_TO FROM (([WPROFILE$] PROFILE 
                        INNER JOIN [BLOCKS$] NFROM ON PROFILE.ID_FROM = NFROM.ID) 
                        INNER JOIN [BLOCKS$] NTO ON PROFILE.ID_TO = NTO.ID) WHERE (PROFILE.ID IS NOT NULL OR PROFILE.ID <> '') AND PROFILE.PLANE = 1 AND PROFILE.PROFILE = 2;");
            // Plane 1, profile 2 holds P2 and P3; only P2 survives the join, from N2 (x 30) to N3
            // (x 50).
            Assert.Equal("P2:30>50", string.Join(";", rows.Cast<DataRow>().Select(r => r["ID"] + ":" + r["X_COORD_FROM"] + ">" + r["X_COORD_TO"])));

            // S1, S2 and S3 start at A, giving a count of 3.
            Assert.Equal(3, Convert.ToInt16(Q(ole, "SELECT COUNT(*) AS NUM_LINKS FROM [SEQ_POLYLINES$] CONDUIT WHERE CONDUIT.ID_FROM = 'A';")[0]["NUM_LINKS"].ToString()));
            rows = Q(ole, "SELECT ARRANQUES.ID_FROM AS ID_FROM, COUNT(ARRANQUES.ID_FROM) AS NUM_ID_FROM FROM [WPROFILE$] ARRANQUES WHERE ARRANQUES.START_LINK = 1 GROUP BY ARRANQUES.ID_FROM;");
            // With START_LINK = 1, P1 starts at N1 and P2 and P3 start at N2, so N1 counts 1 and
            // N2 counts 2.
            Assert.Equal("N1=1,N2=2", string.Join(",", rows.Cast<DataRow>().Select(r => r["ID_FROM"] + "=" + Convert.ToInt16(r["NUM_ID_FROM"]))));

            rows = Q(ole, "SELECT MIN(NODES.X_COORD)  AS X_MIN, MAX(NODES.Y_COORD)  AS Y_MAX FROM [BLOCKS$] NODES;");
            // N4's NULL X is ignored, so the minimum X is 10; the maximum Y is 40.
            Assert.Equal("10/40", rows[0]["X_MIN"] + "/" + rows[0]["Y_MAX"]);

            // The minimum invert leaving A is 10.5, and feeding it back returns both tied links,
            // S1 and S2.
            var min = Convert.ToDouble(Q(ole, "SELECT MIN(SEQ.INVERT_FROM) AS MIN_VALUE FROM [SEQ_POLYLINES$] SEQ WHERE ID_FROM = 'A';")[0]["MIN_VALUE"]);
            Assert.Equal("S1,S2", Col(Q(ole, $"SELECT ID AS ID FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_FROM = 'A' AND SEQ.INVERT_FROM = {min};"), "ID"));
            ole.CloseConnection();
        }

        [Fact]
        public void CreateModeWritesSheetsThatReadBackTyped()
        {
            string path = Path.Combine(Dir, "created.xlsx");
            // Create mode starts a new workbook at this path, and each create table becomes a
            // sheet.
            var ole = new ClassOLEDB(path, ClassOLEDB.ModeFile.fileCreate);
            // The accented column name must come back unchanged as the sheet header.
            ole.ExecuteCommand("create table HELP (HOJA varchar, COLUMNA varchar, TIPO_VARIABLE varchar, DESCRIPCIÓN varchar)");
            ole.ExecuteCommand("insert into HELP values('BLOCKS','ID','Alfanumérico','ID del bloque')");
            ole.ExecuteCommand("create table TABLE_VALUES(PLANE varchar, COL_1 varchar, COL_2 varchar)");
            // The number-like text goes into a varchar column and must stay a text cell.
            ole.ExecuteCommand("insert into TABLE_VALUES values('1', 'C45', '919021.4185')");
            ole.ExecuteCommand("insert into TABLE_VALUES values('2', 'C46', '5')");
            ole.ExecuteCommand("create table SEQ_POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, INVERT_FROM number, INVERT_TO number, LENGTH number)");
            // Quoted numbers inserted into number columns become numeric cells, read back as
            // 37.68.
            ole.ExecuteCommand("insert into SEQ_POLYLINES values('P-190','MH182','MH183','37.68', '37.64', '14.68')");
            ole.ExecuteCommand("create table PROFILE_FULL (ID varchar, PROFILE number)");
            // The doubled quote stands for one quote inside the text, and "+ 2" with a space must
            // store the number 2.
            ole.ExecuteCommand("insert into PROFILE_FULL values('O''Brien', + 2)");
            // A tab between column definitions must parse like a space.
            ole.ExecuteCommand("create table BLOCKS (ID varchar, X_COORD number,\tBCK_NAME varchar, PROFILE_BKDIAM_M number, INDEX_V integer)");
            // The empty string and null both read back as DBNull, and the integer 3 reads back as
            // the double 3.0.
            ole.ExecuteCommand("insert into BLOCKS values('N1',919021.4185,'',null,3)");
            Assert.False(ole.IsError);
            ole.CloseConnection();

            using (var wb = new XLWorkbook(path))
            {
                Assert.Equal("DESCRIPCIÓN", wb.Worksheet("HELP").Cell(1, 4).GetString());
                Assert.Equal(XLDataType.Number, wb.Worksheet("SEQ_POLYLINES").Cell(2, 4).DataType);
                Assert.Equal(XLDataType.Text, wb.Worksheet("TABLE_VALUES").Cell(2, 3).DataType);
            }

            ole = Read(path);
            Assert.True(ole.ExistSheet("PROFILE_FULL"));
            // PLANE was written as text '1' but is compared with the number 1, and still one row
            // matches.
            var rows = Q(ole, "SELECT HCAZ_TABLE.PLANE , HCAZ_TABLE.COL_1, HCAZ_TABLE.COL_2 FROM [TABLE_VALUES$] HCAZ_TABLE WHERE HCAZ_TABLE.PLANE =1;");
            Assert.Equal("C45/919021.4185", rows.Cast<DataRow>().Single()["COL_1"] + "/" + rows[0]["COL_2"]);
            Assert.Equal(37.68, Q(ole, "SELECT * FROM [SEQ_POLYLINES$]")[0]["INVERT_FROM"]);
            Assert.Equal(2.0, Q(ole, "SELECT * FROM [PROFILE_FULL$] WHERE ID = 'O''Brien'")[0]["PROFILE"]);
            rows = Q(ole, "SELECT * FROM [BLOCKS$]");
            Assert.Equal(new object[] { "N1", 919021.4185, DBNull.Value, DBNull.Value, 3.0 }, rows[0].ItemArray);
            ole.CloseConnection();
        }

        [Fact]
        public void ErrorsAreFlaggedNotThrown()
        {
            var ole = Read();
            // An unknown column sets IsError and leaves no table instead of throwing.
            ole.CreateDataSet("SELECT NOPE FROM [BLOCKS$];");
            Assert.True(ole.IsError);
            Assert.Empty(ole.MyDataSet.Tables);
            ole.CloseConnection();
            string xls = Path.Combine(Dir, "old.xls");
            // An empty file with the .xls extension cannot be opened, and the constructor only
            // sets IsError.
            File.WriteAllText(xls, "");
            Assert.True(new ClassOLEDB(xls, ClassOLEDB.ModeFile.fileRead).IsError);
        }
    }
}
