/*
 * Two AutoCAD commands work with a workbook describing a sewer network: manholes on sheet
 * SEQ_BLOCKS and pipes on sheet SEQ_POLYLINES. The first command writes a template with one sample
 * pipe between two sample manholes. The second reads such a workbook through OLE DB from a
 * temporary copy and checks its sheets, columns and cell types. It then flags the pipes where a
 * sequence must start, follows each one downstream through a manhole connectivity matrix, and
 * writes the full and trimmed sequences to a new workbook. Failures are thrown with a numeric code
 * as the message, which catch turns into user text.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Caldaria.Toolcaz.UTILS;
using static Caldaria.Toolcaz.UTILS.ClassUtility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Caldaria.Toolcaz.SEWER
{
    public partial class ClassSewer
    {
        /// <summary>
        /// Writes the input template with both sheets the profile command expects, using the exact
        /// column names it validates. Returns early, with no message, when the account check fails.
        /// </summary>
        [CommandMethod("TCAZ_SSQPROF_TEMP")]
        public void SewerSequenceProfileTemplate()
        {
            //***** Validate the user is logged in *****
            ClassLicenseToolcaz.ToolcazIsLogin();
            //***** Validate user account type *****
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            // Set by catch, so finally shows the success message only when every step ran.
            bool _flagerror = false;
            // Created empty here so finally can call CloseConnection even when the dialog is
            // cancelled before any file connection exists.
            ClassOLEDB _myOleDb = new ClassOLEDB();//Excel connection
            try
            {
                SaveFileDialog _dialog = new SaveFileDialog
                {
                    FileName = "Sequence_ToolcazTemplate.xlsx",
                    Filter = "Excel File | *.xlsx"
                };
                if (_dialog.ShowDialog() == DialogResult.OK)
                {
                    // The file is removed first so the create-mode connection starts with no
                    // existing workbook at that path.
                    if (File.Exists(_dialog.FileName)) File.Delete(_dialog.FileName);
                    _myOleDb = new ClassOLEDB(_dialog.FileName, ClassOLEDB.ModeFile.fileCreate);
                    // Code "6" maps to the "file not generated" message in catch. Cancelling the
                    // dialog below raises the same code.
                    if (_myOleDb.IsError) throw new System.Exception("6");
                    // The profile command reads these tables back as the sheets [SEQ_BLOCKS$] and
                    // [SEQ_POLYLINES$].
                    _myOleDb.ExecuteCommand("create table SEQ_BLOCKS(ID varchar)");
                    _myOleDb.ExecuteCommand("insert into SEQ_BLOCKS values('MH182')");
                    _myOleDb.ExecuteCommand("insert into SEQ_BLOCKS values('MH183')");
                    // These column names must match the ones the profile command checks with
                    // ValidateColumns. DIAMETER_MM is divided by 1000 there before it is added to
                    // an invert.
                    _myOleDb.ExecuteCommand("create table SEQ_POLYLINES (ID varchar, ID_FROM varchar, ID_TO varchar, INVERT_FROM number, INVERT_TO number, LENGTH number, DIAMETER_MM number)");
                    // The sample pipe joins the two sample manholes, so the template passes the
                    // missing-manhole check as it stands.
                    _myOleDb.ExecuteCommand("insert into SEQ_POLYLINES values('P-190','MH182','MH183','37.68', '37.64', '14.68', '300')");
                }
                else
                {
                    throw new System.Exception("6");
                }
            }
            catch (System.Exception exception)
            {
                _flagerror = true;
                // Any message other than code "6" is shown as it is, so unexpected failures still
                // reach the user.
                switch (exception.Message)
                {
                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        MessageBox.Show(exception.Message);
                        break;
                }
            }
            finally
            {
                //***** Closing the Excel connection *****
                _myOleDb.CloseConnection();
                // This runs after a cancelled dialog too, but then _flagerror is set and only the
                // error message appears.
                if (!_flagerror) MessageBox.Show("Plantilla de excel creada sin problemas", "Plantilla alcantarillado", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Reads a network workbook, flags start pipes, traces sequences and saves them. The stages
        /// must run in this order because each fills what the next reads: _listBlocks gives each
        /// manhole a matrix index, _listLinks holds every pipe and its flags, the matrix holds only
        /// non-start pipes, and _tracks holds one pipe list per start pipe.
        /// </summary>
        [CommandMethod("TCAZ_SSEQPROFILE")]
        public void SewerSequenceProfileExcel()
        {
            //***** Validate the user is logged in *****
            ClassLicenseToolcaz.ToolcazIsLogin();
            //***** Validate user account type *****
            if (!ClassLicenseToolcaz.ToolcazAccountIsPremium()) return;

            //***** Open the Excel file *****
            var _excelFile = Utilities.GetPathFile("Archivo Excel secuencias de perfiles de ALCANTARILLADO");
            // A null path or copy ends the command before anything needs cleanup. Past this point,
            // finally deletes the copy.
            if (_excelFile == null) return;
            // All queries read this copy rather than the chosen file.
            var _tempFile = Utilities.CreateCopyFile(_excelFile);
            if (_tempFile == null) return;

            var _myOleDb = new ClassOLEDB(_tempFile, ClassOLEDB.ModeFile.fileRead);//Excel connection
            var _acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var _acDb = _acDoc.Database;
            var _editor = _acDoc.Editor;
            // This meter is replaced twice below by meters sized for each stage. Finally stops and
            // disposes whichever one is current.
            var _meter = new ProgressMeter();
            _meter.Start("Cargando archivo de Excel:");
            // The filter stays registered for the whole run and is removed in finally. The loops
            // poll its bCanceled flag and throw code "4", and the DoEvents calls let messages be
            // processed while the work runs.
            var _messageFilter = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(_messageFilter);

            // Maps each manhole ID to its position in the SEQ_BLOCKS results. That position is the
            // manhole's row and column index in the connectivity matrix.
            var _listBlocks = new Dictionary<string, int>();
            // Maps each pipe ID to its link object. The start-detection pass changes these objects
            // in place, and every later stage reads them through this dictionary.
            var _listLinks = new Dictionary<string, Class_SLINK>();
            Dictionary<string, bool> _validationFlags;
            DataRowCollection _rowsBLOCKS = null;
            DataRowCollection _rowsPOLYS = null;

            //***** Procesando la información *****
            try
            {
                //***** Validación estructura de Excel *****
                if (_myOleDb.IsError) throw new System.Exception("1");
                Dictionary<string, string> _validateDic;

                // Milliseconds paused after each progress tick, alongside DoEvents, so the meter
                // can redraw and input is handled.
                int _sleepTime = 5;
                bool _isValidate = false;
                bool _flagValidate = true;

                // The loading meter is swapped for one with two steps, one per sheet checked.
                _meter.Stop();
                _meter.Dispose();
                _meter = new ProgressMeter();
                _meter.SetLimit(2);
                _meter.Start("Validando Excel:");

                var _workSheet = "SEQ_BLOCKS";
                _flagValidate = _myOleDb.ValidateExistSheet(_workSheet);
                if (_flagValidate)
                {
                    _validationFlags = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ALL_COLUMNS", true }
                    };
                    // The ALL_COLUMNS entry of the returned flags decides whether rows are read.
                    // When it is false, or the sheet is missing, _rowsBLOCKS stays null.
                    _validationFlags = _myOleDb.ValidateColumns(_workSheet, _validationFlags);
                    _validationFlags.TryGetValue("ALL_COLUMNS", out _isValidate);
                    if (_isValidate)
                    {
                        // DISTINCT collapses repeated manhole IDs, so the _listBlocks.Add below
                        // cannot meet a duplicate key. Blank IDs are dropped.
                        var _commandString = @"SELECT DISTINCT
                                    BCK.ID 
                                 FROM [SEQ_BLOCKS$] BCK
                                    WHERE BCK.ID IS NOT NULL AND BCK.ID <> '';";
                        _myOleDb.CreateDataSet(_commandString);
                        _rowsBLOCKS = _myOleDb.MyDataSet.Tables[0].Rows;
                        _validateDic = new Dictionary<string, string>()
                        {
                            { "ID", "string"}
                        };
                        // Problems found here are not acted on at this point. IsError is checked
                        // once, after both sheets.
                        _myOleDb.ValidateDataSet(_workSheet, _rowsBLOCKS, _validateDic);
                    }
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                _workSheet = "SEQ_POLYLINES";
                _flagValidate = _myOleDb.ValidateExistSheet(_workSheet);
                if (_flagValidate)
                {
                    _validationFlags = new Dictionary<string, bool>()
                    {
                        { "ID", false },
                        { "ID_FROM", false },
                        { "ID_TO", false },
                        { "INVERT_FROM", false },
                        { "INVERT_TO", false },
                        { "LENGTH", false },
                        { "DIAMETER_MM", false },
                        { "ALL_COLUMNS", true }
                    };
                    _validationFlags = _myOleDb.ValidateColumns(_workSheet, _validationFlags);
                    _validationFlags.TryGetValue("ALL_COLUMNS", out _isValidate);
                    if (_isValidate)
                    {
                        // DISTINCT works on whole rows, so an exactly repeated row is read once.
                        // One pipe ID with differing values still gives two rows, though, and
                        // makes _listLinks.Add below throw, which catch reports through its
                        // default branch.
                        var _commandString = @"SELECT DISTINCT
                                    LINK.ID,
                                    LINK.ID_FROM AS ID_FROM,
                                    LINK.ID_TO AS ID_TO,
                                    LINK.INVERT_FROM AS INVERT_FROM,
                                    LINK.INVERT_TO AS INVERT_TO,
                                    LINK.LENGTH AS LENGTH,
                                    LINK.DIAMETER_MM AS DIAMETER_MM 
                                 FROM [SEQ_POLYLINES$] LINK 
                                    WHERE LINK.ID IS NOT NULL AND LINK.ID <> '';";
                        _myOleDb.CreateDataSet(_commandString);
                        _rowsPOLYS = _myOleDb.MyDataSet.Tables[0].Rows;
                        _validateDic = new Dictionary<string, string>()
                        {
                            { "ID", "string"},
                            { "ID_FROM", "string" },
                            { "ID_TO", "string" },
                            { "INVERT_FROM", "double" },
                            { "INVERT_TO", "double" },
                            { "LENGTH", "double" },
                            { "DIAMETER_MM", "double" },
                        };
                        _myOleDb.ValidateDataSet(_workSheet, _rowsPOLYS, _validateDic);
                    }
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                // A single check after both sheets, so code "3" and the saved report cover
                // problems from either sheet together.
                if (_myOleDb.IsError) throw new System.Exception("3");
                _meter.Stop();

                //***** Procesamiento de datos Excel *****
                _meter.Dispose();
                _meter = new ProgressMeter();
                // Allows two ticks per pipe, one in the link-building loop and one in the
                // start-detection loop, plus the single ticks after each later stage.
                _meter.SetLimit(8 + _rowsPOLYS.Count * 2);
                _meter.Start("Construyendo secuencia de perfiles");

                //***** Generando diccionario de bloques *****
                if (_rowsBLOCKS != null)
                {
                    // The index is the row's position in the DISTINCT result. With the template
                    // rows, the dictionary holds MH182→0 and MH183→1, which become matrix rows and
                    // columns.
                    var _index = 0;
                    foreach (DataRow _row in _rowsBLOCKS)
                    {
                        if (_messageFilter.bCanceled) throw new System.Exception("4");
                        _listBlocks.Add(_row["ID"].ToString(), _index);
                        _index++;
                    }
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Generando objetos PIPE_LINK *****
                if (_rowsPOLYS != null)
                {
                    //***** Generando objetos PIPE_LINK *****
                    foreach (DataRow _row in _rowsPOLYS)
                    {
                        if (_messageFilter.bCanceled) throw new System.Exception("4");
                        var _link = new Class_SLINK();
                        _link.ID = _row["ID"].ToString();
                        _link.ID_FROM = _row["ID_FROM"].ToString();
                        _link.ID_TO = _row["ID_TO"].ToString();
                        // START_LINK marks a pipe that opens its own sequence. VALIDATE_START_LINK
                        // marks a pipe already flagged as a branch at a junction, so a later pass
                        // does not reassess it.
                        _link.START_LINK = false;
                        _link.VALIDATE_START_LINK = false;
                        // Values are converted from their text form. Text that is not a number
                        // throws a FormatException, which catch reports through its default
                        // branch.
                        _link.InvertFrom = Convert.ToDouble(_row["INVERT_FROM"].ToString());
                        _link.InvertTo = Convert.ToDouble(_row["INVERT_TO"].ToString());
                        _link.Length = Convert.ToDouble(_row["LENGTH"].ToString());
                        _link.Diameter = Convert.ToDouble(_row["DIAMETER_MM"].ToString());
                        _listLinks.Add(_link.ID, _link);
                        _meter.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(_sleepTime);
                    }

                    //***** Validar INICIO DE SECUENCIA y asignar INVERT_CALCULATE *****
                    foreach (var _link in _listLinks)
                    {
                        if (_messageFilter.bCanceled) throw new System.Exception("4");
                        // Each pipe is checked against the sheet twice: upstream, to see whether
                        // anything feeds it, and downstream, to split the pipes that leave its
                        // lower manhole.
                        DataRowCollection _rows = null;
                        // A pipe is an upstream end when no pipe in the sheet ends at its ID_FROM
                        // manhole. Quotes in the ID are doubled so the SQL string literal stays
                        // intact.
                        _myOleDb.CreateDataSet("SELECT ID AS ID FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_TO = '" + _link.Value.ID_FROM.Replace("'", "''") + "';");
                        _rows = _myOleDb.MyDataSet.Tables[0].Rows;
                        if (_rows.Count == 0)
                        {
                            // Such a pipe starts a sequence with the note "Arranque obligado".
                            // Branch pipes below can also get START_LINK set, with other notes.
                            _link.Value.START_LINK = true;
                            _link.Value.Observation = "Arranque obligado";
                        }

                        var _localInvertFrom = new Dictionary<string, double>();
                        DataRowCollection _rows1 = null;

                        // Lists every pipe leaving this pipe's downstream manhole, lowest
                        // INVERT_FROM first and, among equal inverts, largest diameter first. Row
                        // 0 is therefore the outlet that continues the sequence.
                        _myOleDb.CreateDataSet("SELECT SEQ.ID AS ID, SEQ.INVERT_FROM AS INVERT_FROM, SEQ.DIAMETER_MM AS DIAMETER_MM FROM [SEQ_POLYLINES$] SEQ WHERE SEQ.ID_FROM = '" + _link.Value.ID_TO.Replace("'", "''") + "' ORDER BY SEQ.INVERT_FROM ASC, SEQ.DIAMETER_MM DESC;");
                        _rows1 = _myOleDb.MyDataSet.Tables[0].Rows;

                        // With no outgoing pipe, the manhole ends a line and nothing here is
                        // marked.
                        if (_rows1.Count > 0) //No es final de linea
                        {
                            var _key = "";
                            var _value = 0.0;
                            var _diameter = 0.0;
                            foreach (DataRow _row in _rows1)
                            {
                                // Each pass reads row 0, not the current row, so _key, _value and
                                // _diameter always describe the continuing outlet. The current row
                                // only fills _localInvertFrom.
                                _key = _rows1[0]["ID"].ToString();
                                _value = Convert.ToDouble(_rows1[0]["INVERT_FROM"]);
                                _diameter = Convert.ToDouble(_rows1[0]["DIAMETER_MM"]);

                                // The query is not DISTINCT, so a pipe ID may come back more than
                                // once; only its first invert is kept.
                                if (!_localInvertFrom.ContainsKey(_row["ID"].ToString()))
                                    _localInvertFrom.Add(_row["ID"].ToString(), Convert.ToDouble(_row["INVERT_FROM"].ToString()));
                            }
                            // The minimum of the collected inverts, which equals row 0's
                            // INVERT_FROM given the query's sort order.
                            _value = _localInvertFrom.Values.Min();

                            _localInvertFrom.OrderBy(key => key.Value);

                            // Every outgoing pipe other than the continuing one becomes a start.
                            // The first entry enumerated is skipped when its invert equals the
                            // minimum, as the continuing outlet's does.
                            var _index = 0;
                            foreach (var _dic in _localInvertFrom)
                            {
                                if (_index == 0 && _value == _dic.Value)
                                {
                                    _index++;
                                    continue; 
                                }
                                if(_listLinks.TryGetValue(_dic.Key, out Class_SLINK _segment))
                                {
                                    // A branch that leaves at the same lowest invert as the
                                    // continuing pipe gets the note "Arranque mal condicionado".
                                    // Its pseudo invert is the continuing pipe's INVERT_FROM plus
                                    // its diameter in metres: with 37.64 and 300 mm, that is 37.64
                                    // + 0.3 = 37.94.
                                    if (_value == _segment.InvertFrom && !_segment.VALIDATE_START_LINK)
                                    {
                                        _segment.START_LINK = true;
                                        _segment.VALIDATE_START_LINK = true;
                                        _segment.Observation = "Arranque mal condicionado";
                                        if (_listLinks.TryGetValue(_key, out Class_SLINK _pair))
                                        {
                                            _segment.InvertFromPseudo = _pair.InvertFrom + (_pair.Diameter / 1000);
                                        }
                                    }
                                    else
                                    {
                                        // A branch that leaves higher than the continuing pipe
                                        // also becomes a start with the same pseudo invert, but it
                                        // keeps whatever note it already has.
                                        if (!_segment.VALIDATE_START_LINK)
                                        {
                                            _segment.START_LINK = true;
                                            _segment.VALIDATE_START_LINK = true;
                                            if (_listLinks.TryGetValue(_key, out Class_SLINK _pair))
                                            {
                                                _segment.InvertFromPseudo = _pair.InvertFrom + (_pair.Diameter / 1000);
                                            }
                                        }
                                    }
                                }                      
                                _index++;
                            }
                        }
                        _meter.MeterProgress();
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(_sleepTime);;
                    }
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Recopilando los bloques faltantes *****
                var _missingDic = new Dictionary<string, string>();
                foreach (var _dic in _listLinks)
                {
                    // Every manhole named by a pipe must be listed in SEQ_BLOCKS, or the matrix
                    // lookups below would throw. Missing ones are collected once each and written
                    // to a text file.
                    if (!_listBlocks.TryGetValue(_dic.Value.ID_FROM, out int _index)) if (!_missingDic.ContainsKey(_dic.Value.ID_FROM)) _missingDic.Add(_dic.Value.ID_FROM, _dic.Value.ID_FROM);
                    if (!_listBlocks.TryGetValue(_dic.Value.ID_TO, out int _index2)) if (!_missingDic.ContainsKey(_dic.Value.ID_TO)) _missingDic.Add(_dic.Value.ID_TO, _dic.Value.ID_TO);
                }
                // Missing IDs are joined one per line before writing. Code "5" then stops the
                // command, because the matrix below needs an index for every manhole.
                if (_missingDic.Count > 0)
                {
                    var _missingStr = string.Empty;
                    foreach (var _missing in _missingDic)
                    {
                        _missingStr += _missing.Key + "\n";
                    }
                    ClassOLEDB.CreateTextFile("MHsFaltantes.txt", "Text File | *.txt", _missingStr);
                    throw new System.Exception("5");
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Armado de diagrama 2D de conectividad Pipe_Link-Blocks *****
                var _connectivity = new string[_rowsBLOCKS.Count, _rowsBLOCKS.Count];
                // Start pipes are left out of the matrix, so tracing from another start never
                // enters a pipe that begins a sequence of its own. Two pipes with the same from
                // and to manholes share one cell, and the later one in _listLinks overwrites the
                // earlier.
                foreach (var _link in _listLinks)
                {
                    var _keyFrom = _listBlocks[_link.Value.ID_FROM];
                    var _keyTo = _listBlocks[_link.Value.ID_TO];
                    if (!_link.Value.START_LINK) _connectivity[_keyFrom, _keyTo] = _link.Key;
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Identificación de secuencias completas *****
                var _tempList = new List<string>();
                var _tempLengths = new Dictionary<int, double>();
                var _index3 = 0;
                // One list of pipe IDs per start pipe, in downstream order. _tempLengths holds
                // each list's total length under the same index.
                var _tracks = new List<List<string>>();

                // For example, start P-1 (MH1 to MH2, length 10) with P-2 (MH2 to MH3, length 12)
                // in the matrix and no pipe leaving MH3 gives the track [P-1, P-2] with length 22.
                foreach (var _link in _listLinks)
                {
                    if (_link.Value.START_LINK)
                    {
                        _tempList = new List<string>();//***** limpiar la lista temporal *****
                        _tempList.Add(_link.Value.ID);//***** Agregando el segmento que inicializa la secuencia *****
                        var _lengthSum = _link.Value.Length;

                        var _keyFrom = -1;
                        // Tracing begins at the start pipe's downstream manhole, since the start
                        // pipe itself is never in the matrix.
                        _keyFrom = _listBlocks[_link.Value.ID_TO];

                        int _i;
                        // Follows the first column in the current manhole's row holding a pipe the
                        // sequence has not taken yet (a closed loop comes back to one) and moves
                        // to that manhole. The loop ends when a full row scan finds nothing, which
                        // leaves _i equal to the count. The matrix is square, so GetLength(0) and
                        // GetLength(1) are equal.
                        do
                        {
                            for (_i = 0; _i < _connectivity.GetLength(0); _i++)
                            {
                                if (_connectivity[_keyFrom, _i] != null && !_tempList.Contains(_connectivity[_keyFrom, _i]))
                                {
                                    _tempList.Add(_connectivity[_keyFrom, _i]);
                                    _lengthSum += _listLinks[_connectivity[_keyFrom, _i]].Length;
                                    _keyFrom = _i;
                                    break;
                                }
                            }
                        } while (_i < _connectivity.GetLength(1));

                        // The key equals the track's index in _tracks, which the ordering below
                        // relies on.
                        _tempLengths.Add(_index3, _lengthSum);
                        _index3++;
                        _tracks.Add(_tempList);//***** Agregando secuencia a lista de secuencias *****
                    }
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Estructuración de resultados *****
                var _listFull = new Dictionary<int, List<string>>();
                // Numbering starts at 1. The same numbers are reused for PROFILE_OPTIMIZED, so the
                // two output tables line up.
                var _index4 = 0;
                foreach (var _list in _tracks)
                {
                    _index4++;
                    _listFull.Add(_index4, new List<string>(_list)); // a copy: the trimming below changes the lists in _tracks
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                var _listFullOptimized = new Dictionary<int, List<string>>(); ;
                var _tempTracks = new List<List<string>>();
                var _tempLengthOrdered = new Dictionary<int, double>(); ;
                // Longest tracks come first, so in each pair compared below the first track is at
                // least as long as the second and keeps the shared tail.
                foreach (var _length in _tempLengths.OrderByDescending(key => key.Value))
                {
                    // Each track is the same list object held in _tracks, so trimming it below
                    // also changes the lists in _tracks (PROFILE_FULL keeps its own copies). The
                    // key is the track's position in _tracks, so ElementAt picks the right one.
                    _tempTracks.Add(_tracks.ElementAt(_length.Key));
                }
                // Each pair is compared after any trimming done by earlier pairs, so a track may
                // be shortened more than once.
                for (int _i = 0; _i < _tempTracks.Count; _i++)
                {
                    for (int _j = _i + 1; _j < _tempTracks.Count; _j++)
                    {
                        var _track1 = _tempTracks.ElementAt(_i);
                        var _track2 = _tempTracks.ElementAt(_j);

                        int _lastIndex1 = _track1.Count - 1;
                        int _length1 = _track1.Count - 1;
                        int _lastIndex2 = _track2.Count - 1;
                        int _length2 = _track2.Count - 1;
                        // Walks back from both ends while the pipe IDs match. It cannot pass
                        // either start, because start pipes are absent from the matrix and each
                        // track begins with a different one.
                        while (_track1[_lastIndex1] == _track2[_lastIndex2])
                        {
                            _lastIndex1--;
                            _lastIndex2--;
                        }
                        // The shorter track loses its tail only when at least one pipe at the end
                        // is shared. For example, with A = [P1, P2, P3, P4] and B = [P5, P3, P4],
                        // the walk stops at P2 and P5 with _lastIndex2 = 0, so B becomes [P5].
                        if (_lastIndex1 != _length1 && _lastIndex2 != _length2)
                        {
                            for (int _index = _track2.Count - 1; _index > _lastIndex2; _index--)
                            {
                                _track2.RemoveAt(_index);
                            }
                        }
                    }
                }

                // Built from _tracks, whose lists were trimmed in place through _tempTracks, and
                // numbered the same way as _listFull.
                _index4 = 0;
                foreach (var _list in _tracks)
                {
                    _index4++;
                    _listFullOptimized.Add(_index4, _list);
                }
                _meter.MeterProgress();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(_sleepTime);

                //***** Guardando tabla de resultados *****
                var _dialog = new SaveFileDialog
                {
                    FileName = "SequenceProfiles.xlsx",
                    Filter = "Excel File | *.xlsx"
                };
                // Cancelling this dialog skips the output without an error message; only the
                // closing note is printed.
                if (_dialog.ShowDialog() == DialogResult.OK)
                {
                    if (File.Exists(_dialog.FileName)) File.Delete(_dialog.FileName);
                    // A second connection in create mode. The first connection stays open on the
                    // temporary copy until finally.
                    var _myOleDb2 = new ClassOLEDB(_dialog.FileName, ClassOLEDB.ModeFile.fileCreate);//Excel connection
                    if (_myOleDb2.IsError) throw new System.Exception("6");

                    // One row per start pipe, holding its ID, InvertFromPseudo and note.
                    _myOleDb2.ExecuteCommand("create table START_LINK (ID varchar, INVERT_CALCULATE number, OBSERVATION varchar)");
                    foreach (var _link in _listLinks)
                    {
                        if (_link.Value.START_LINK) _myOleDb2.ExecuteCommand("insert into START_LINK values('" + _link.Value.ID.Replace("'", "''") + "','" + _link.Value.InvertFromPseudo.ToString() + "','" + _link.Value.Observation + "')");
                    }

                    // One row per pipe per sequence, so a pipe shared by several sequences appears
                    // once under each profile number.
                    _myOleDb2.ExecuteCommand("create table PROFILE_FULL (ID varchar, PROFILE number)");
                    foreach (var _profile in _listFull)
                    {
                        foreach (var _linkId in _profile.Value) { 
                            _myOleDb2.ExecuteCommand("insert into PROFILE_FULL values('" + _linkId.Replace("'", "''") + "', + " + _profile.Key + ")");
                        }
                    }

                    // Same layout, but each shared downstream tail is kept only in the longest
                    // sequence that holds it.
                    _myOleDb2.ExecuteCommand("create table PROFILE_OPTIMIZED (ID varchar, PROFILE number)");
                    foreach (var _profile in _listFullOptimized)
                    {
                        foreach (var _linkId in _profile.Value)
                        {
                            _myOleDb2.ExecuteCommand("insert into PROFILE_OPTIMIZED values('" + _linkId.Replace("'", "''") + "', + " + _profile.Key + ")");
                        }
                    }
                    _myOleDb2.CloseConnection();
                }
                //***** Fin de procesamiento de datos Excel *****
            }
            catch (System.Exception exception)
            {
                //***** Error *****
                switch (exception.Message)
                {
                    case "1":
                        MessageBox.Show("Error al leer el archivo de Excel", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "3":
                        // SaveReport is called before FilePathReport is shown and echoed to the
                        // command line.
                        _myOleDb.SaveReport();
                        MessageBox.Show("Error en la estructura del archivo de Excel, verifique el archivo reporte de la ruta: \n" + _myOleDb.FilePathReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _editor.WriteMessage("\nArchivo reporte: {0}", _myOleDb.FilePathReport);
                        break;
                    case "4":
                        MessageBox.Show("*****Cancelado por el usuario*****", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        _editor.WriteMessage("\n*****Cancelado por el usuario*****");
                        break;
                    case "5":
                        MessageBox.Show("Faltan bloques en la hoja SEQ_BLOCKS, verifique el archivo MHsFaltantes.txt", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case "6":
                        MessageBox.Show("Archivo de Excel no generado", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    default:
                        MessageBox.Show(exception.Message);
                        _editor.WriteMessage("\n" + exception.Message);
                        break;
                }
            }
            finally
            {
                //***** Closing the progressmeter dialog *****
                _meter.Stop();
                // These steps run after every outcome, including cancellation and errors. The
                // connection on the copy is closed before the copy is deleted.
                _meter.Dispose();
                //***** Closing the Excel connection *****
                _myOleDb.CloseConnection();
                //***** Deleting the temp file *****
                Utilities.DeleteCopyFile(_tempFile);
                System.Windows.Forms.Application.RemoveMessageFilter(_messageFilter);
                // Printed after every run, whether it succeeded or not.
                _editor.WriteMessage("\nReporte: {0}", "Proceso terminado!!!");
            }
        }
        //***** Errores de validación Excel: *****
        //1 --> Error en apertura de conexion Excel
        //3 --> Error en la estructura del documento
        //4 --> Proceso cancelado por usuario
        //5 --> Faltan bloques en la hoja SEQ_BLOCKS
        //6 --> Error en la generacion del archivo de plantilla
    }
}
